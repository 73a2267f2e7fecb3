/*
 * A platform that falls when the player touches it; the body is limited to vertical movement and
 * held kinematic until then. On contact, the collider becomes solid, physics is released 0.05
 * seconds later, and after AnimTime the collider becomes a trigger again, while the animation and
 * optional sound play at once.
 */
using UnityEngine;

public class GimmickDrop : GimmickBase
{
    public string PlaySEName = string.Empty;

    private float AnimTime = 0.3f;

    void OnEnable()
    {
        base.OnEnable();
        // The base Initialize run by OnEnable makes the body kinematic again; the trigger flag is
        // restored here alongside it.
        mCollider.isTrigger = true;
    }

    void Awake()
    {
        base.Awake();

       if (mRigidbody == null)
        {
            mRigidbody = gameObject.AddComponent<Rigidbody>();
        }

        // Freezing X and Z position and all rotation leaves only a straight vertical fall.
        mRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
        
        mRigidbody.isKinematic = true;
        mCollider.isTrigger = true;
        mRigidbody.drag = 0f;
    }
    
    void OnCollisionEnter(Collision col)
    {
        if (col.IsPlayer() == false)
        {
            return;
        }

        // 自由落下を始めるタイミングなので
        if (!mRigidbody.isKinematic)
        {
            return;
        }

        // Contacts from a player moving upward while invincible do not start the drop.
        if (col.rigidbody.velocity.y > 0f && Player.Instance.InvincibleTime > 0f)
        {
            return;
        }

        mCollider.isTrigger = false;

        //０．０５秒程度のウエイトで挙動が修正された
        GameManager.Instance.ExecuteLater(0.05f, () =>
        {
            if (mRigidbody != null)
            {
                mRigidbody.isKinematic = false;
            }
        });

        GameManager.Instance.ExecuteLater(this.AnimTime, () =>
        {
            if (mCollider != null)
            {
                mCollider.isTrigger = true;
            }
        });


        PlayAnimation();

        if( PlaySEName != string.Empty )
        {
            AudioController.Play( PlaySEName );
        }

    }

    void OnTriggerEnter(Collider col)
    {
        if (col.IsPlayer() == false)
        {
            return;
        }

        // 自由落下を始めるタイミングなので
        if (!mRigidbody.isKinematic)
        {
            return;
        }

        if (col.rigidbody.velocity.y > 0f && Player.Instance.InvincibleTime > 0f)
        {
            return;
        }

        mCollider.isTrigger = false;

        //０．０５秒程度のウエイトで挙動が修正された
        GameManager.Instance.ExecuteLater(0.05f, () =>
        {
            if (mRigidbody != null)
            {
                mRigidbody.isKinematic = false;
            }
        });

        GameManager.Instance.ExecuteLater(this.AnimTime, () =>
        {
            if (mCollider != null)
            {
                mCollider.isTrigger = true;
            }
        });


        PlayAnimation();

        if( PlaySEName != string.Empty )
        {
            AudioController.Play( PlaySEName );
        }
    }

}
