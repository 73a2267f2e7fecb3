using UnityEngine;

/// <summary>
/// The form buttons of the game scene, one per form slot (Common.UseTransNum): children named
/// Button01 to Button04, each with a UIButton. During play a tap on a ready button changes the
/// chopper into that slot's form (GameManager.OnTransformHeavy and the rest). The form lasts its
/// transform time, then it is reset (GameManager.OnTransformReset) and its button cools down for
/// its cool time. Taps work between On and Off (the play state); Ctrl runs the timers during play.
/// </summary>
public class appTransformButtonController : MonoBehaviour
{
	private static appTransformButtonController m_Instance;

	private GameObject[] m_Buttons = new GameObject[Common.UseTransNum];
	private Player.TransformType[] m_SlotTypes = new Player.TransformType[Common.UseTransNum];
	// Cool time left per slot, in seconds.
	private float[] m_CoolTimes = new float[Common.UseTransNum];
	// The slot whose form is on (-1: none), and the time that form has left.
	private int m_ActiveSlot = -1;
	private float m_TransTime = 0f;
	private bool m_IsOn = false;
	private Player.TransformType m_NowType = Player.TransformType.NORMAL;

	public static appTransformButtonController Instance
	{
		get { return m_Instance; }
	}

	/// <summary>
	/// The chopper's form as this controller knows it: set on a tap, by the monster form, and by
	/// the player when it falls back to NORMAL.
	/// </summary>
	public Player.TransformType NowType
	{
		get { return m_NowType; }
		set { m_NowType = value; }
	}

	void Awake()
	{
		m_Instance = this;

		for (int i = 0; i < m_Buttons.Length; i++)
		{
			m_SlotTypes[i] = Player.TransformType.NULL;
			Transform button = transform.Find("Button" + (i + 1).ToString("00"));
			if (button == null)
			{
				continue;
			}
			m_Buttons[i] = button.gameObject;
			UIButton uiButton = button.GetComponent<UIButton>();
			if (uiButton != null)
			{
				int slot = i;
				uiButton.onClick.Add(new EventDelegate(() => { OnClickButton(slot); }));
			}
		}
	}

	/// <summary>
	/// Before a run: the slots take the forms set for this run (GameSetting), all ready, no form on.
	/// </summary>
	public void Reset()
	{
		for (int i = 0; i < m_SlotTypes.Length; i++)
		{
			m_SlotTypes[i] = Player.TransformType.NULL;
			if (GameSetting.Instance != null && i < GameSetting.Instance.m_UseTransData.Count)
			{
				m_SlotTypes[i] = GameSetting.Instance.GetTransData(i).transformType;
			}
			m_CoolTimes[i] = 0f;
		}
		m_ActiveSlot = -1;
		m_TransTime = 0f;
		m_IsOn = false;
		m_NowType = Player.TransformType.NORMAL;
		Refresh();
	}

	public void On()
	{
		m_IsOn = true;
		Refresh();
	}

	public void Off()
	{
		m_IsOn = false;
		Refresh();
	}

	/// <summary>
	/// Every frame of play: cool times run down, and so does the time of the form that is on
	/// (not while the monster form is over it). When that time is up the reset is asked for every
	/// frame until the form has ended, as the monster form does with its own time.
	/// </summary>
	public void Ctrl()
	{
		float deltaTime = sysTimerManager.DeltaTime;
		for (int i = 0; i < m_CoolTimes.Length; i++)
		{
			if (i != m_ActiveSlot && m_CoolTimes[i] > 0f)
			{
				m_CoolTimes[i] = Mathf.Max(0f, m_CoolTimes[i] - deltaTime);
			}
		}

		if (m_ActiveSlot >= 0)
		{
			if (m_NowType == Player.TransformType.NORMAL)
			{
				// The form was left without a reset of its button (the chopper died).
				EndActiveSlot();
			}
			else if (m_NowType == m_SlotTypes[m_ActiveSlot])
			{
				m_TransTime -= deltaTime;
				if (m_TransTime <= 0f)
				{
					GameManager.Instance.OnTransformReset();
				}
			}
		}
		Refresh();
	}

	/// <summary>
	/// Item effect: every cool time left is shortened by the given seconds.
	/// </summary>
	public void CoolTimeReduce(float seconds)
	{
		for (int i = 0; i < m_CoolTimes.Length; i++)
		{
			m_CoolTimes[i] = Mathf.Max(0f, m_CoolTimes[i] - seconds);
		}
		Refresh();
	}

	/// <summary>
	/// The player has left the form of this type: its button starts cooling down. Leaving the
	/// monster form goes back to the form under it.
	/// </summary>
	public void ResetButton(Player.TransformType type)
	{
		if (m_ActiveSlot >= 0 && m_SlotTypes[m_ActiveSlot] == type)
		{
			EndActiveSlot();
		}
		m_NowType = (m_ActiveSlot >= 0) ? m_SlotTypes[m_ActiveSlot] : Player.TransformType.NORMAL;
		Refresh();
	}

	/// <summary>
	/// The reset of this form came during an item cut-in and was put off: the form's time is
	/// treated as up, so Ctrl asks for the reset again once play goes on.
	/// </summary>
	public void SetBeforeTransEnd(Player.TransformType type)
	{
		if (m_ActiveSlot >= 0 && m_SlotTypes[m_ActiveSlot] == type)
		{
			m_TransTime = 0f;
		}
	}

	private void OnClickButton(int slot)
	{
		if (!m_IsOn || !CanUse(slot))
		{
			return;
		}
		Player.TransformType type = m_SlotTypes[slot];

		// A form already on ends here, and the new one goes over it (a transform combo).
		if (m_ActiveSlot >= 0)
		{
			EndActiveSlot();
		}
		m_ActiveSlot = slot;
		m_TransTime = GameSetting.Instance.GetTransData(slot).TransTime
			+ GameSetting.Instance.GetEquipEffect(type).GetValue(appEquipmentDB.EffectType.TransTimeAdd);
		m_NowType = type;

		GameManager.Instance.RequestState("transform");
		switch (type)
		{
			case Player.TransformType.HEAVY:
				GameManager.Instance.OnTransformHeavy();
				break;
			case Player.TransformType.WALK:
				GameManager.Instance.OnTransformWalk();
				break;
			case Player.TransformType.GUARD:
				GameManager.Instance.OnTransformGuard();
				break;
			case Player.TransformType.HORN:
				GameManager.Instance.OnTransformHorn();
				break;
			case Player.TransformType.KUNGFU:
				GameManager.Instance.OnTransformKungfu();
				break;
		}
		Refresh();
	}

	private bool CanUse(int slot)
	{
		return m_SlotTypes[slot] != Player.TransformType.NULL
			&& m_CoolTimes[slot] <= 0f
			&& slot != m_ActiveSlot
			&& m_NowType != Player.TransformType.MONSTER;
	}

	private void EndActiveSlot()
	{
		int slot = m_ActiveSlot;
		Player.TransformType type = m_SlotTypes[slot];
		m_CoolTimes[slot] = Mathf.Max(0f, GameSetting.Instance.GetTransData(slot).CoolTime
			- GameSetting.Instance.GetEquipEffect(type).GetValue(appEquipmentDB.EffectType.CoolTimeSub));
		m_ActiveSlot = -1;
		m_TransTime = 0f;
	}

	/// <summary>
	/// Empty slots hide their button; the others can be tapped only while ready.
	/// </summary>
	private void Refresh()
	{
		for (int i = 0; i < m_Buttons.Length; i++)
		{
			if (m_Buttons[i] == null)
			{
				continue;
			}
			m_Buttons[i].SetActive(m_SlotTypes[i] != Player.TransformType.NULL);
			UIButton uiButton = m_Buttons[i].GetComponent<UIButton>();
			if (uiButton != null)
			{
				uiButton.isEnabled = m_IsOn && CanUse(i);
			}
		}
	}
}
