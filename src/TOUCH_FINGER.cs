/// <summary>
/// Finger count a view names as the first SetProcess argument (sysEventController handles every
/// kind alike).
/// </summary>
public enum TOUCH_FINGER
{
	ONE,
}
