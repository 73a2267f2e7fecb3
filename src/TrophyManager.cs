public static class TrophyManager
{
	/// <summary>
	/// The highest trophy number; the code names trophies up to 11 (GameDefines.GetTrophy11Distance).
	/// </summary>
	public const int MAX_PUZZLE_PIECE_ID = 11;
}
