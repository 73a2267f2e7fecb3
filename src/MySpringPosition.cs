/*
 * An empty component listed in the NGUI tween menu, with no behaviour.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Tween/My Spring Position")]
public class MySpringPosition : MonoBehaviour
{
}
