public static class Define
{
	/// <summary>
	/// facebook_status of /api/player/facebookcheck.
	/// </summary>
	public enum FacebookLinkType
	{
		FACEBOOK_LINKED = 2,	// the Facebook id is already linked to a user
	}
}
