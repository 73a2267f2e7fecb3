public static class TweenRaiseTools
{
	/// <summary>
	/// tweenGroup values of a panel's tweens; PAGE is the group replayed when a page opens (100, the
	/// number the other views test directly).
	/// </summary>
	public enum TweenGroup
	{
		PAGE = 100,
	}
}
