using UnityEngine;

/// <summary>
/// Root of a playable tutorial (the TutorialManager prefab, tagged "TutorialManager": while it
/// exists Common.IsTutorial holds). Initialize shows the tutorial panel (Panel_Tutorial: the
/// tutorial dialogs, the cut-in text and the pointing hands HandCommon, HandGauge and HandKungfo,
/// its direct children by those names, hidden at first). The steps themselves are run by the
/// TutorialFSM beside it, which also sets ChopperCanJump and PlayableTutorialEnd.
/// </summary>
public class TutorialManager : MonoBehaviour
{
	private static TutorialManager m_Instance;

	private GameObject m_PanelObj;
	// The game tutorial's own enemy and gimmick prefabs (Prefabs/Tutorial/), for its steps.
	private GameObject m_EnemyPrefab;
	private GameObject m_GimmickPrefab;

	private GameObject m_HandCommon;
	private GameObject m_HandGauge;
	private GameObject m_HandKungfo;

	private bool m_ChopperCanJump = false;
	private bool m_PlayableTutorialEnd = false;
	private bool m_IsPause = false;

	public static TutorialManager Instance
	{
		get { return m_Instance; }
	}

	public GameObject HandCommon { get { return m_HandCommon; } }
	public GameObject HandGauge { get { return m_HandGauge; } }
	public GameObject HandKungfo { get { return m_HandKungfo; } }
	public GameObject EnemyPrefab { get { return m_EnemyPrefab; } }
	public GameObject GimmickPrefab { get { return m_GimmickPrefab; } }

	/// <summary>
	/// In the game tutorial a touch makes the chopper jump only while this is set.
	/// </summary>
	public bool ChopperCanJump
	{
		get { return m_ChopperCanJump; }
		set { m_ChopperCanJump = value; }
	}

	/// <summary>
	/// Set once the playable part is over; hovering stops from then on.
	/// </summary>
	public bool PlayableTutorialEnd
	{
		get { return m_PlayableTutorialEnd; }
		set { m_PlayableTutorialEnd = value; }
	}

	/// <summary>
	/// True while the tutorial pause view is open; the tutorial's steps (its FSM) hold meanwhile.
	/// </summary>
	public bool IsPause
	{
		get { return m_IsPause; }
		set
		{
			m_IsPause = value;
			GetComponent<PlayMakerFSM>().enabled = !value;
		}
	}

	void Awake()
	{
		m_Instance = this;
	}

	/// <summary>
	/// Home tutorials: only the panel.
	/// </summary>
	public void Initialize(GameObject panelPrefab)
	{
		Initialize(panelPrefab, null, null);
	}

	public void Initialize(GameObject panelPrefab, GameObject enemyPrefab, GameObject gimmickPrefab)
	{
		m_EnemyPrefab = enemyPrefab;
		m_GimmickPrefab = gimmickPrefab;

		m_PanelObj = OP13Util.InstantiateUIObject(panelPrefab);
		if (m_PanelObj == null)
		{
			return;
		}
		m_PanelObj.transform.SetParentWithTag("MainAnchor");
		m_PanelObj.transform.ResetLocalScale();

		m_HandCommon = FindHand("HandCommon");
		m_HandGauge = FindHand("HandGauge");
		m_HandKungfo = FindHand("HandKungfo");
	}

	private GameObject FindHand(string handName)
	{
		Transform hand = m_PanelObj.transform.Find(handName);
		if (hand == null)
		{
			return null;
		}
		hand.gameObject.SetActive(false);
		return hand.gameObject;
	}

	public void SetActiveHand(GameObject hand, bool active)
	{
		hand.SetActive(active);
	}

	/// <summary>
	/// Shows line FIELD of the tutorial's main window messages (Panel_Tutorial01) as the cut-in
	/// text, through the tutorial message view.
	/// </summary>
	public void ShowMessage(string field)
	{
		appTutorialMessageView.InitParam param = new appTutorialMessageView.InitParam();
		param.arrayKey = "Panel_Tutorial01";
		param.setKey = "MainWindow";
		param.fields = new string[] { field };
		GameManager.Instance.viewController.Push("tutorialMessage", new appTutorialMessageView("tutorialMessage", param));
	}

	/// <summary>
	/// Skips the playable tutorials: each one not yet done is set done on the server
	/// (/api/tutorial/set) and here, one after the other, then Home is loaded. On an error Home is
	/// loaded as it is.
	/// </summary>
	public void TutorialSkipAll()
	{
		SkipFrom(appUserParam.TutotialStep.PLAYABLE_FIRST, appUserParam.TutotialStep.PLAYABLE_EQUIP);
	}

	/// <summary>
	/// The natural end of the game tutorial: the chopper stops hovering, only the first playable
	/// tutorial is set done (on the server and here), then Home is loaded.
	/// </summary>
	public void TutorialFirstEnd()
	{
		m_PlayableTutorialEnd = true;
		SkipFrom(appUserParam.TutotialStep.PLAYABLE_FIRST, appUserParam.TutotialStep.PLAYABLE_FIRST);
	}

	private void SkipFrom(appUserParam.TutotialStep step, appUserParam.TutotialStep last)
	{
		while (step <= last && appUserParam.current.IsDoneTutorial(step))
		{
			step++;
		}
		if (step > last)
		{
			AudioController.StopAll();
			ManagerBase.current.LoadLevelAsync("Home");
			return;
		}

		appNetElm_TutorialSet api = new appNetElm_TutorialSet((int)step);
		api.OnError = (appNetworkElement elm) =>
		{
			ManagerBase.current.LoadLevelAsync("Home");
		};
		api.OnSuccess = (appNetworkElement elm) =>
		{
			appNetElm_TutorialSet.Response res = api.GetResponse<appNetElm_TutorialSet.Response>();
			if (res != null)
			{
				appUserParam.current.UpdateTutorialList(res.tutorial_list);
			}
			appUserParam.current.SetTutorialStep(step);
			SkipFrom(step + 1, last);
		};
		appNetwork.instance.RequestAdd(api);
	}
}
