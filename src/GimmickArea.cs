/*
 * Plays a gimmick's animation and optional sound effect the first time the player touches it,
 * whether through a trigger or a solid collision. PlayedSE makes this one-shot until the object is
 * enabled again or Initialize runs.
 */
using UnityEngine;

public class GimmickArea : GimmickBase
{
    // インスペクタで設定したSEを再生済みかどうか
    bool PlayedSE;

    public string PlaySEName = string.Empty;

    void OnEnable()
    {
        base.OnEnable();
        PlayedSE = false;
    }

    protected void Initialize()
    {
        PlayedSE = false;
        base.Initialize();
    }

    void OnTriggerEnter(Collider collider)
    {
        // The trigger and collision paths share this flag, so only the first contact of either
        // kind counts.
        if (this.PlayedSE) { return; }

        if (collider.IsPlayer() == false)
        {
            return;
        }

        PlayAnimation();

        PlayedSE = true;

        if (!string.IsNullOrEmpty(PlaySEName))
        {
            AudioController.Play(PlaySEName);
        }

    }

    //用調整
    void OnCollisionEnter(Collision collision)
    {
        if (this.PlayedSE) { return; }

        if (collision.IsPlayer()==false)
        {
            return;
        }
        PlayAnimation();

        PlayedSE = true;

        if (!string.IsNullOrEmpty(PlaySEName))
        {
            AudioController.Play(PlaySEName);
        }

    }

    
}
