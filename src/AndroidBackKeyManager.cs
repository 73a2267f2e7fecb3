/*
 * Manager whose back-key handler only returns true and does nothing else.
 */
using UnityEngine;

/// <summary>
/// Androidの戻るキーを管理するスクリプト
/// </summary>
public class AndroidBackKeyManager : ManagerBase {

	void Start()
	{
	}

	protected override bool OnClickBackKey(){
		return true;
	}
}
