public static class appNetworkDefines
{
	/// <summary>
	/// Status codes the views test by name.
	/// </summary>
	public enum StatusCode
	{
		NOT_ENOUGH_CANDY = (int)appNetwork.Status.Short,	// 463: not enough candy for the request
	}
}
