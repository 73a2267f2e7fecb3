namespace AnimationOrTween
{
	/// <summary>
	/// Animation / tween play direction.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// The sign encodes the direction; Toggle is zero.
		/// </summary>
		Reverse  = -1,
		Toggle   =  0,
		Forward  =  1,
	}

	/// <summary>
	/// Conditionals used with animation enable and disable functionality.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing                   = 0,
		EnableThenPlay              = 1,
		IgnoreDisabledState         = 2,
	}

	/// <summary>
	/// Conditionals used with animation disable functionality.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Shares sign with Direction, so -1 matches Reverse and 1 matches Forward.
		/// </summary>
		DisableAfterReverse         = -1,
		DoNotDisable                = 0,
		DisableAfterForward         = 1,
	}
}
