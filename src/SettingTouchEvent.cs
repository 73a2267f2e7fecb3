/// <summary>
/// Touch kind a view names as the first SetProcess argument (sysEventController handles every kind
/// alike).
/// </summary>
public enum SettingTouchEvent
{
	TOUCH_TYPE_CLICK,
}
