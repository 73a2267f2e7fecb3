/*
 * Wakes the ball's rigidbody every frame so physics never leaves it asleep.
 */
using UnityEngine;

public class GimmickBall : GimmickBase
{
    void Awake()
    {
        base.Awake();
    }

    void Update()
    {
        // ストーリーモード専用ギミック
        // Rigidbody.Sleepによるレイヤー切り替え(localToWorldMatrixのバッファ切り替え)問題の対策
        if (mRigidbody != null)
        {
            mRigidbody.WakeUp();
        }
    }
}
