using UnityEngine;

/// <summary>
/// Sits beside the UIInput of a name text box and hands out what was typed there.
/// </summary>
public class TextBoxInputString : MonoBehaviour
{
	public string InputName
	{
		get{
			UIInput input = GetComponent<UIInput>();
			return (input != null) ? input.value : string.Empty;
		}
	}
}
