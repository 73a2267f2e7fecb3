using UnityEngine;

/// <summary>
/// The system dialogs ("retry", "check", "downloadconf", "infomation") on the root of the prefab
/// FilesBuiltin/Prefabs/UI/Panel_SystemWindow, which its callers instantiate. Destroy removes it
/// again.
/// </summary>
public class appSystemWindow : NGUIWindowList
{
	private static appSystemWindow m_Instance = null;

	public static appSystemWindow instance
	{
		get{ return m_Instance; }
	}

	public override void Initialize()
	{
		base.Initialize();
		m_Instance = this;
	}

	/// <summary>
	/// Callers put a window's texts in its valueList ("title", "text", "btn_ok", "btn_retry",
	/// "btn_back" ...) after Activate; they show in the window's labels named after them.
	/// </summary>
	private void Update()
	{
		foreach(NGUIWindowBase window in GetComponentsInChildren<NGUIWindowBase>())
		{
			foreach(UILabel label in window.GetComponentsInChildren<UILabel>())
			{
				if(window.valueList.HasField(label.name))
				{
					label.text = window.valueList.GetFieldString(label.name);
				}
			}
		}
	}

	public static void Destroy()
	{
		if(m_Instance != null)
		{
			GameObject.Destroy(m_Instance.gameObject);
			m_Instance = null;
		}
	}
}
