/// <summary>
/// Declares a type deriving from ManagerBase that adds no members.
/// </summary>
public class appStageEditorManager : ManagerBase
{
}
