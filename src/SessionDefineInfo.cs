using UnityEngine;


#region define

/// <summary>
/// レア度
/// </summary>
public enum Rank {
	/// <summary>
	/// Values rise with rarity, so numeric comparison orders the ranks; NONE is 0.
	/// </summary>
	NONE = 0,
	C    = 1,
	B    = 2,
	A    = 3,
	S    = 4,
}


/// <summary>
/// 確率を持つもの
/// </summary>
public interface IProbable
{
	/// <summary>
	/// Expected to be a percentage.
	/// </summary>
	int GetProbPercent();
}

#endregion 
