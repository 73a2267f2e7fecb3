/*
 * On each player contact, releases the ball that shares this switch's parent by making its
 * rigidbody non-kinematic. It then plays the switch animation and one sound, and a second sound
 * half a second later.
 */
using UnityEngine;

public class GimmickBallSwitch : GimmickBase
{
    private GameObject ballGO;
    private Rigidbody rigidbodyGO;
	
    void Awake()
    {
        base.Awake();

    }

    void Start()
    {
        // The ball is a sibling found by name under the parent during Start; contact handling
        // depends on this lookup having succeeded.
        ballGO = transform.parent.FindChild(GameDefines.GIMMICK_BALL_GO_NAME).gameObject;
        rigidbodyGO = ballGO.rigidbody;
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider.IsPlayer() == false)
        {
            return;
        }

        rigidbodyGO.isKinematic = false;
        this.PlayAnimation();
        AudioController.Play("se65");
        GameManager.Instance.ExecuteLater(0.5f, () =>
        {
            AudioController.Play("se31");
        });
    }

    //用調整
    void OnCollisionEnter(Collision collision)
    {
        if (collision.IsPlayer() == false)
        {
            return;
        }
        rigidbodyGO.isKinematic = false;
        this.PlayAnimation();
        AudioController.Play("se65");
        GameManager.Instance.ExecuteLater(0.5f, () =>
        {
            AudioController.Play("se31");
        });
    }
}
