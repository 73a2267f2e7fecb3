/*
 * Far background layer, scaling scroll speed by the far-layer sensitivity.
 */
using UnityEngine;

/// <summary>背景（奥）</summary>
public class BackgroundFar : Background
{

    public override float ScrollSensitive
    {
        get
        {
            return GameDefines.Instance.BACKGROUND_FAR_SCROLL_SENSITIVE;
        }
    }

}
