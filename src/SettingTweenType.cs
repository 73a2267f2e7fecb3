/// <summary>
/// tweenGroup values of a panel's tweens; TWEEN_TYPE_UI_OPEN is the group played when a view opens
/// (100, as TweenRaiseTools.TweenGroup.PAGE).
/// </summary>
public enum SettingTweenType
{
	TWEEN_TYPE_UI_OPEN = 100,
}
