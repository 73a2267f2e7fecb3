using UnityEngine;

/// <summary>
/// The pause menu window ("menu") on the root of the game menu panel that appGameMenuView loads.
/// Destroy removes the panel.
/// </summary>
public class appGameMenuWindow : NGUIWindowList
{
	private static appGameMenuWindow m_Instance = null;

	public static appGameMenuWindow instance
	{
		get{ return m_Instance; }
	}

	public override void Initialize()
	{
		base.Initialize();
		m_Instance = this;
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
