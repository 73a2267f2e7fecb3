/*
 * An empty component that can only sit alongside a UIPanel.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Internal/MySpring Panel")]
[RequireComponent(typeof(UIPanel))]
public class MySpringPanel : MonoBehaviour
{
}
