/*
 * Middle background layer, scaling scroll speed by the middle-layer sensitivity.
 */
using UnityEngine;

/// <summary>背景</summary>
public class BackgroundMiddle : Background
{
    public override float ScrollSensitive
    {
        get { return GameDefines.Instance.BACKGROUND_MIDDLE_SCROLL_SENSITIVE; }
    }
}
