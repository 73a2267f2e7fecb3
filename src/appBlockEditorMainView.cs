/// <summary>
/// Declares a view type deriving from sysViewBase with no members.
/// </summary>
public class appBlockEditorMainView : sysViewBase
{
}
