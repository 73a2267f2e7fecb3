/// <summary>
/// Free run screen.
/// </summary>
public class appFreeMainView : appViewBase
{
	public appFreeMainView(string id) : base(id)
	{
	}
}
