/// <summary>
/// Ids of the tutorial dialogs opened with GameManager.DoDialogTutorial: the value of the
/// appUserParam.TutotialStep the dialog explains (appTipsView reads it as that step).
/// </summary>
public static class DialogTutorialControl
{
	public static class TUTORIAL_P_ID
	{
		// The free-run continue dialog, shown when ShouldStart_DialogTutorial22 holds.
		public const int GameContinueUp_START = (int)appUserParam.TutotialStep.DIALOG_FREERUN_CONTINUE;
	}
}
