/*
 * Shared reset and animation logic for stage gimmicks. Awake caches the transform, rigidbody,
 * collider and starting local position, collects the Animation on this object and on one child,
 * and then calls Initialize. OnEnable repeats Initialize unless the game is paused, so a reused
 * gimmick returns to its starting pose.
 */
using UnityEngine;
using System.Collections.Generic;


public class GimmickBase : MonoBehaviour
{
	
    #region
    protected Vector3 initialLocalPosition;
    protected Collider mCollider;
    protected Transform mTransform;
    protected Rigidbody mRigidbody;

    // 00_Box と1_Box の両方にアニメーションを行う、という暫定的な処理
    private List<Animation> animationList;

    protected void Awake()
    {
        this.mTransform = transform;
        this.mRigidbody = this.rigidbody;
        this.initialLocalPosition = this.mTransform.localPosition;
        this.mCollider = this.GetComponent<Collider>();

        this.animationList = new List<Animation>();
        Animation animation = gameObject.GetComponent<Animation>();
        if (animation != null)
        {
            animationList.Add(animation);
        }
        // Only one child with an Animation is added, alongside any Animation on this object
        // itself.
        GameObject childObject = gameObject.FindChild<Animation>();
        if (childObject != null)
        {
            animationList.Add(childObject.GetComponent<Animation>());
        }

        this.Initialize();
    }

    protected void OnEnable()
    {
        if (!GameManager.Instance.isPause)
        {
            this.Initialize();
        }
    }

    protected void Initialize()
    {
        gameObject.SetActivateRecursively(true);
        if (this.mCollider != null)
        {
            this.mCollider.enabled = true;
        }
        this.mTransform.localPosition = this.initialLocalPosition;
        if (this.mRigidbody != null)
        {
            // Physics stays off until a subclass releases the body.
            this.mRigidbody.isKinematic = true;
        }
        this.PlayReverseAnimation();
    }

    protected void PlayAnimation()
    {
        foreach (Animation animation in animationList)
        {
            foreach (AnimationState state in animation)
            {
                state.speed = 1;
            }
            animation.Play();
        }
    }

    protected void PlayReverseAnimation()
    {
        foreach (Animation animation in animationList)
        {
            foreach (AnimationState state in animation)
            {
                // A speed of -10 plays the clips backwards at ten times speed, quickly rewinding
                // the gimmick to its starting pose.
                state.speed = -10;
            }
            animation.Play();
        }
    }
    #endregion
}
