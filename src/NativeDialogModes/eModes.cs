/*
 * Two numbered modes: web-view dialog and fast app-switch sharing.
 */
namespace NativeDialogModes
{
	public enum eModes
	{
		WEBVIEW_DIALOG_MODE = 0,
		FAST_APP_SWITCH_SHARE_DIALOG = 1,		
	}
}
