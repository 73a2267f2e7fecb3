/*
 * Relies only on the base gimmick's setup and reset.
 */
using UnityEngine;

public class GimmickBound : GimmickBase {
	void Awake () {
        base.Awake();
	}
}
