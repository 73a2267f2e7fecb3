/*
 * Shows progress toward the current stage goal on an NGUI heads-up panel. AllInfoInitialize resets
 * every sub-panel and binds OnRefresh to one routine chosen by goal type. Refresh then updates the
 * field item icons and calls that routine. In free-run stages it tracks the next friend score to
 * beat through m_HigherFriendIndex, walking the friend list downward and playing tweens and a top
 * effect as friends are passed. Boost and field item icons are cloned from template children that
 * initialization detaches from their roots, and Update repositions the field item grid every
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DistanceLabel : MonoBehaviour
{
	/// <summary>
	/// One panel per goal type; each refresh routine activates exactly one of these four, except
	/// _Refresh_Other, which hides them all.
	/// </summary>
	public GameObject conditionDistance = null;
	public GameObject conditionScore    = null;
	public GameObject conditionItem     = null;
	public GameObject conditionEnemy    = null;
	public GameObject goalLabelGO       = null;
	public GameObject recordLabelGO     = null;
	/// <summary>
	/// Not fixed by the inspector: every refresh routine rebinds it to the child label whose name
	/// contains "num".
	/// </summary>
	public UILabel    valueLabel        = null;

	/// <summary>
	/// Shown only in FREERUN. Its TweenPosition children are used by index: [0] plays when the top
	/// spot is reached or a friend is passed, and [1] plays on reset or after [0] finishes.
	/// </summary>
	public GameObject friendInfoGO      = null;
	public GameObject freeruntopGO      = null;
	public GameObject freeruntopEffect  = null;

	// defines for friendInfo
	private UISprite m_SpriteFriendIcon = null;
	/// <summary>
	/// These friend widgets are looked up once in Start from the friendInfoGO children named
	/// "icon", "cursor" and "name", and stay null if those children are missing.
	/// </summary>
	private UISprite m_SpriteFriendCursor = null;
	private UILabel  m_LabelFriendName  = null;

	public GameObject comboRoot         = null;
	public GameObject bonusRoot         = null;
	public GameObject boostitemRoot     = null;
	public GameObject fieldItemRoot     = null;

	/// <summary>
	/// -1 means not yet set, and the next search starts from the last friend index. -10 means no
	/// friend scores higher, so the downward loop never runs. Any other value is the index of the
	/// next friend to beat, and later searches only move below it.
	/// </summary>
	private int m_HigherFriendIndex = -1;

	/// <summary>
	/// Bound in AllInfoInitialize to exactly one _Refresh_* routine; stays null until then, so
	/// Refresh only updates field items before that call.
	/// </summary>
	System.Action OnRefresh = null;

	/// <summary>
	/// Set in Awake, so Instance is null until this component has awoken, and it points at the most
	/// recently awoken DistanceLabel.
	/// </summary>
	static DistanceLabel _instance = null;

	public static DistanceLabel Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Running FieldItemInitialize here caches m_fieldItemRootTrs before the first Update, which
	/// needs it to reposition the grid.
	/// </summary>
	void Awake()
	{
		_instance = this;

		FieldItemInitialize();
	}

	/// <summary>
	/// Runs every frame; FieldItemPositionUpdate returns at once while fieldItemRoot is unassigned.
	/// </summary>
	void Update()
	{
		FieldItemPositionUpdate();
	}

	/// <summary>
	/// Requires Stage.Instance with a goal condition. Sub-panels are reset first so the final
	/// Refresh draws the chosen goal panel from a clean state.
	/// </summary>
	public void AllInfoInitialize()
	{
		BoostItemInitialize();
		FieldItemInitialize();
		ComboInitialize();
		BonusInitialize();
		TopEffectInitialize();
		ResetFriendInfo();

		// Goal types not listed here fall through to _Refresh_Other, which hides every goal panel
		// and the field item root.
		if(Stage.Instance.GetGoalCondition().GoalType == appStageParam.GoalCondition.Type.DISTANCE)
		{
			OnRefresh = _Refresh_Distance;
		}
		else if(Stage.Instance.GetGoalCondition().GoalType == appStageParam.GoalCondition.Type.FREERUN)
		{
			OnRefresh = _Refresh_FriendRanking;
		}
		else if(Stage.Instance.GetGoalCondition().GoalType == appStageParam.GoalCondition.Type.ITEM_COLLECTION)
		{
			OnRefresh = _Refresh_ItemCollect;
		}
		else if(Stage.Instance.GetGoalCondition().GoalType == appStageParam.GoalCondition.Type.ENEMY_KILL)
		{
			OnRefresh = _Refresh_EnemyKill;
		}
		else
		{
			OnRefresh = _Refresh_Other;
		}

		Refresh();
	}

	/// <summary>
	/// Held true while the passed-friend message sequence plays, so passing several friends in one
	/// search starts only one sequence; the delayed callback in GetNearestFriend clears it.
	/// </summary>
	private bool m_FriendOutFlg = false;

	/// <summary>
	/// Outside FREERUN it only hides the friend panel. Otherwise it clears the friend index and
	/// message flag before RankingInitialize, so the search restarts from the last friend.
	/// </summary>
	public void ResetFriendInfo()
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			friendInfoGO.SetActive(false);
			return;
		}

		m_HigherFriendIndex = -1;
		m_FriendOutFlg = false;
		// Ranks against the score stored in the user's friend data, not the live game score that
		// GetNearestFriend uses.
		RankingInitialize();

		// TopMessageを呼び出す
		TweenPosition[] tps = friendInfoGO.GetComponentsInChildren<TweenPosition>(true);
		// With fewer than two tweens the message is skipped silently; the same guard appears
		// wherever tps is used.
		if( tps.Length >= 2)
		{
			tps[1].ResetToBeginning();
			tps[1].PlayForward();
		}
	}

	/// <summary>
	/// A coroutine that yields one frame at a time until Stage exists, then caches the friend
	/// widgets and hides them along with the combo, boost, bonus and field item roots.
	/// FieldItemInitialize in Awake leaves fieldItemRoot active, so the field item root stays
	/// hidden from here until FieldItemInitialize reactivates it.
	/// </summary>
	private IEnumerator Start()
	{
		while(Stage.Instance == null)
		{
			yield return 0;
		}

		if(friendInfoGO != null)
		{
			if(m_SpriteFriendIcon == null)
			{
				GameObject friendIcon = friendInfoGO.FindChild("icon");
				if(friendIcon != null)
				{
					m_SpriteFriendIcon = friendIcon.GetComponent<UISprite>();
				}
			}

			if(m_SpriteFriendCursor == null)
			{
				GameObject friendCursor = friendInfoGO.FindChild("cursor");
				if(friendCursor != null)
				{
					m_SpriteFriendCursor = friendCursor.GetComponent<UISprite>();
				}
			}

			if(m_LabelFriendName == null)
			{
				GameObject friendName = friendInfoGO.FindChild("name");
				if(friendName != null)
				{
					m_LabelFriendName = friendName.GetComponent<UILabel>();
				}
			}
		}

		if(m_SpriteFriendIcon != null)
		{
			m_SpriteFriendIcon.gameObject.SetActive(false);
		}

		if(m_SpriteFriendCursor != null)
		{
			m_SpriteFriendCursor.gameObject.SetActive(false);
		}

		if(m_LabelFriendName != null)
		{
			m_LabelFriendName.gameObject.SetActive(false);
		}

		if(comboRoot != null)
		{
			comboRoot.SetActive(false);
		}

		if(boostitemRoot != null)
		{
			boostitemRoot.SetActive(false);
		}

		if(bonusRoot != null)
		{
			bonusRoot.SetActive(false);
		}

		if(fieldItemRoot != null)
		{
			fieldItemRoot.SetActive(false);
		}
	}

	/// <summary>
	/// In a tutorial, every direct child is deactivated and no goal routine runs. Nothing in this
	/// method turns those children back on.
	/// </summary>
	public void Refresh()
	{
		if(Common.Instance.IsTutorial())
		{
			foreach(Transform child in this.transform)
			{
				child.gameObject.SetActive(false);
			}
			return;
		}

		// Field item icons are refreshed for every goal type, before the goal-specific routine
		// runs.
		FieldItemRefresh();

		if(OnRefresh != null)
		{
			OnRefresh();
		}
	}

	///<summary>
	///目標：距離
	///</summary>
	private void _Refresh_Distance()
	{
		conditionDistance.SetActive(true);
		conditionScore.SetActive(false);
		conditionItem.SetActive(false);
		conditionEnemy.SetActive(false);
		friendInfoGO.SetActive(false);

		// The loop has no break, so every label named "num" gets the text and valueLabel ends up
		// as the last one found.
		UILabel[] texts = conditionDistance.GetComponentsInChildren<UILabel>();
		for(int i = 0; i < texts.Length; i++)
		{
			if(texts[i].gameObject.name.Contains("num"))
			{
				valueLabel =texts[i];
				// The remaining distance is truncated toward zero. For example, a goal of 500 with
				// 123.7 run gives 376.3, shown as "376m". The value turns negative once the goal
				// is passed.
				valueLabel.text = (int)(Stage.Instance.stageData.goalCondition.Value - GameManager.Instance.GetDistance()) + "m";
			}
		}
	}

	///<summary>
	///目標：得点
	///</summary>
	private void _Refresh_FriendRanking()
	{
		conditionDistance.SetActive(false);
		conditionScore.SetActive(true);
		conditionItem.SetActive(false);
		conditionEnemy.SetActive(false);
		friendInfoGO.SetActive(true);

		// Unlike the distance routine, this one stops at the first "num" label.
		UILabel[] texts = conditionScore.GetComponentsInChildren<UILabel>();
		for(int i = 0; i < texts.Length; i++)
		{
			if(texts[i].gameObject.name.Contains("num"))
			{
				valueLabel =texts[i];
				valueLabel.text = GameManager.Instance.GetScore().ToString();
				break;
			}
		}

		// フレンドとの得点比較
		FreeRunFriendRefresh();
	}

	///<summary>
	///目標：アイテム収集
	///</summary>
	private void _Refresh_ItemCollect()
	{
		conditionDistance.SetActive(false);
		conditionScore.SetActive(false);
		conditionItem.SetActive(true);
		conditionEnemy.SetActive(false);
		friendInfoGO.SetActive(false);
		
		// Looked up by the goal's string value; when no item matches, the "target" label keeps
		// whatever text it had.
		appItemParam.ItemData goalItemData = appItemParam.GetItemData(Stage.Instance.GetGoalCondition().ValueStr);

		UILabel[] texts = conditionItem.GetComponentsInChildren<UILabel>();
		for(int i = 0; i < texts.Length; i++)
		{
			if(texts[i].gameObject.name.Contains("target"))
			{
				UILabel tmp = texts[i];
				if(goalItemData != null)
				{
					// The "item" message template takes the item name at "<name>" and the required
					// count at "{0}". For example, Value 10 with an item named Apple fills both
					// placeholders with Apple and "10".
					string message = GetUIMessageFromParam("Common", "GoalCondition", "item");
					message = message.Replace("<name>", goalItemData.GetName());
					message = message.Replace("{0}", ((int)(Stage.Instance.stageData.goalCondition.Value)).ToString());
					tmp.text = message;
				}
			}
			else if(texts[i].gameObject.name.Contains("num"))
			{
				valueLabel =texts[i];
				valueLabel.text = Stage.Instance.stageData.goalCondition.GetGoalItem().ToString();
			}
			else if(texts[i].gameObject.name.Contains("tval"))
			{
				UILabel tmp = texts[i];
				// Prints Value as is, without the int truncation used for the target message.
				tmp.text = Stage.Instance.stageData.goalCondition.Value.ToString();
			}
		}
	}

	///<summary>
	///目標：敵を倒す
	///</summary>
	private void _Refresh_EnemyKill()
	{
		conditionDistance.SetActive(false);
		conditionScore.SetActive(false);
		conditionItem.SetActive(false);
		conditionEnemy.SetActive(true);
		friendInfoGO.SetActive(false);
		
		UILabel[] texts = conditionEnemy.GetComponentsInChildren<UILabel>();
		for(int i = 0; i < texts.Length; i++)
		{
			if(texts[i].gameObject.name.Contains("target"))
			{
				UILabel tmp = texts[i];
				string message = GetUIMessageFromParam("Common", "GoalCondition", "enemy");
				// The required kill count is truncated to int before it replaces "{0}" in the
				// "enemy" template.
				tmp.text = message.Replace("{0}", ((int)(Stage.Instance.stageData.goalCondition.Value)).ToString());
			}
			else if(texts[i].gameObject.name.Contains("num"))
			{
				valueLabel =texts[i];
				valueLabel.text = Stage.Instance.stageData.goalCondition.GetGoalEnemy().ToString();
			}
			else if(texts[i].gameObject.name.Contains("tval"))
			{
				UILabel tmp = texts[i];
				tmp.text = ((int)(Stage.Instance.stageData.goalCondition.Value)).ToString();
			}
		}
	}

	/// <summary>
	/// Also hides the field item root, which no other goal routine touches.
	/// </summary>
	private void _Refresh_Other()
	{
		conditionDistance.SetActive(false);
		conditionScore.SetActive(false);
		conditionItem.SetActive(false);
		conditionEnemy.SetActive(false);
		friendInfoGO.SetActive(false);

		fieldItemRoot.SetActive(false);
	}

	//===============================================
	//
	//  Ranking
	//
	private void RankingInitialize()
	{
		if(sysMonoSingleton<FaceBookData>.instance.IsEnabled == false)
		{
			return;
		}

		if(FB.IsInitialized == false)
		{
			return;
		}

		FBStructures.User user = sysMonoSingleton<FaceBookData>.instance.GetUserData();
		if(user == null)
		{
			return;
		}

		int friendNum = sysMonoSingleton<FaceBookData>.instance.GetFriendNum();
		if(friendNum == 0)
		{
			return;
		}

		if(m_HigherFriendIndex == -1)
		{
			m_HigherFriendIndex = friendNum - 1;
		}

		int userScore = user.Score;
		FBStructures.User tgtUser = null;

		// For example, with 5 friends and an index of -1 the search starts at 4 and picks the
		// first friend, going downward, whose score beats the user's. If friend 2 is the first
		// such friend, the index becomes 2.
		int s = m_HigherFriendIndex;
		for(int i = s ; i >=0 ; --i)
		{
			FBStructures.User tmpUser = sysMonoSingleton<FaceBookData>.instance.GetFriendData(i);
			if(tmpUser.Score > userScore)
			{
				tgtUser = tmpUser;
				if(m_HigherFriendIndex != i)
				{
					m_HigherFriendIndex = i;
				}
				break;
			}
		}

		// tgtUser is also null when the index is already -10, because the loop never runs from
		// -10. The != -10 check keeps the top effect and message from replaying on every call.
		if(tgtUser == null && m_HigherFriendIndex != -10)
		{
			// 一位到達
			m_HigherFriendIndex = -10;

			// エフェクト
			PlayTopEffect();

			// TopMessageを呼び出す
			TweenPosition[] tps = friendInfoGO.GetComponentsInChildren<TweenPosition>(true);
			if( tps.Length >= 2)
			{
				tps[0].ResetToBeginning();
				tps[0].PlayForward();
			}
		}
	}

	/// <summary>
	/// Fills the friend widgets with the next friend to beat, adding an FBUserIcon to the icon
	/// texture when it lacks one.
	/// </summary>
	private void FreeRunFriendRefresh()
	{
		// 次に抜くトモダチをリフレッシュ
		FBStructures.User tgtFriendData = GetNearestFriend();

		// アイコンと名前変更
		if(tgtFriendData != null)
		{
			if(m_SpriteFriendIcon != null)
			{
				m_SpriteFriendIcon.gameObject.SetActive(true);

				UITexture tex = m_SpriteFriendIcon.transform.GetComponentInChildren<UITexture>();	// ここで取れなくても良いことにする
				if(tex != null)
				{
					FBUserIcon fb = tex.GetComponent<FBUserIcon>();
					if(fb == null)
					{
						// FBUserIconが割り当てられていない場合、ここで強制的に割り当てる
						fb = tex.gameObject.AddComponent<FBUserIcon>();
					}
					
					if(fb != null)
					{
						fb.User = tgtFriendData;
					}
				}
			}

			if(m_SpriteFriendCursor != null)
			{
				m_SpriteFriendCursor.gameObject.SetActive(true);
			}

			if(m_LabelFriendName != null)
			{
				string nickname = sysMonoSingleton<FaceBookData>.instance.GetUserNickname(tgtFriendData.id);
				m_LabelFriendName.gameObject.SetActive(true);
				// Nickname and that friend's score go on two lines.
				m_LabelFriendName.text = nickname + "\n" + tgtFriendData.Score;
			}
		}
		else
		{
			// Widgets are hidden only when the top spot is reached (-10) or ranking never started
			// (-1). With any other index, the previous friend's widgets are left showing.
			if(m_HigherFriendIndex == -10 || m_HigherFriendIndex == -1)
			{
				// NO_1の場合、アイコンなど隠す
				if(m_SpriteFriendIcon != null)
				{
					m_SpriteFriendIcon.gameObject.SetActive(false);

					UITexture tex = m_SpriteFriendIcon.transform.GetComponentInChildren<UITexture>();
					if(tex != null)
					{
						tex.gameObject.SetActive(false);
					}
				}

				if(m_SpriteFriendCursor != null)
				{
					m_SpriteFriendCursor.gameObject.SetActive(false);
				}

				if(m_LabelFriendName != null)
				{
					m_LabelFriendName.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// まだ抜いていない直近の友達をさがす
	/// </summary>
	private FBStructures.User GetNearestFriend()
	{
		if(sysMonoSingleton<FaceBookData>.instance.IsEnabled == false)
		{
			return null;
		}

		if(FB.IsInitialized == false)
		{
			return null;
		}

		int friendNum = sysMonoSingleton<FaceBookData>.instance.GetFriendNum();
		if(friendNum == 0)
		{
			return null;
		}

		if(m_HigherFriendIndex == -1)
		{
			m_HigherFriendIndex = friendNum - 1;
		}

		int userScore = GameManager.Instance.GetScore();
		FBStructures.User tgtUser = null;

		int s = m_HigherFriendIndex;
		for(int i = s ; i >=0 ; --i)
		{
			FBStructures.User tmpUser = sysMonoSingleton<FaceBookData>.instance.GetFriendData(i);
			if(tmpUser.Score > userScore)
			{
				tgtUser = tmpUser;
				if(m_HigherFriendIndex != i)
				{
					m_HigherFriendIndex = i;
				}
				break;
			}
			
			// Reached only for friends whose score no longer beats the live score, because a
			// higher score breaks out above.
			if(tmpUser.Score <= userScore)
			{
				FBStructures.User trgUser = tmpUser;
				GameManager.Instance.AddOvertakingFbUserId( trgUser.id );
				// Tween [0] plays now and tween [1] after [0]'s duration; the flag is cleared only
				// in that delayed callback.
				if(m_FriendOutFlg == false)
				{
					m_FriendOutFlg = true;

					// TopMessageを呼び出す
					TweenPosition[] tps = friendInfoGO.GetComponentsInChildren<TweenPosition>(true);
					if( tps.Length >= 2)
					{
						tps[0].ResetToBeginning();
						tps[0].PlayForward();
						// ちょっと時間おいてから "なんとか様を抜いた！"メッセージ再生
						TweenPosition back = tps[1];
						GameManager.Instance.ExecuteLater(tps[0].duration, () => {
							back.ResetToBeginning();
							back.PlayForward();
							m_FriendOutFlg = false;
						});
					}
				}

			}
		}

		// Same top-reached handling as RankingInitialize; -10 prevents repeats until
		// ResetFriendInfo resets the index.
		if(tgtUser == null && m_HigherFriendIndex != -10)
		{
			// 一位到達
			m_HigherFriendIndex = -10;

			// エフェクト
			PlayTopEffect();

			// TopMessageを呼び出す
			TweenPosition[] tps = friendInfoGO.GetComponentsInChildren<TweenPosition>(true);
			if( tps.Length >= 2)
			{
				tps[0].ResetToBeginning();
				tps[0].PlayForward();
			}
		}
				
		return tgtUser;
	}

	///<summary>
	///GoalCondition用
	///</summary>
	private string GetUIMessageFromParam(string arraykey, string subId, string fieldId)
	{
		appMessageParam.MessageArray messageArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, arraykey);

		string returnString = "Null Message!!!";

		if(messageArray != null)
		{
			returnString = messageArray.GetString(subId, fieldId);

			if(returnString == string.Empty)
			{
				Debug.Log("ラベル未登録");
			}
		}

		return returnString;
	}

	//--------------------------------------------
	// トップエフェクト（１位になったよ！)
	//--------------------------------------------

	void TopEffectInitialize()
	{
		if(freeruntopEffect != null)
		{
			freeruntopEffect.SetActive(false);
		}

		if(freeruntopGO != null)
		{
			freeruntopGO.SetActive(false);
		}
	}

	/// <summary>
	/// Activates the top effect and plays every particle system under it, including systems on
	/// inactive children.
	/// </summary>
	void PlayTopEffect()
	{
		if(freeruntopEffect == null)
		{
			return;
		}

		freeruntopEffect.SetActive(true);
		ParticleSystem[] particles = freeruntopEffect.GetComponentsInChildren<ParticleSystem>(true);
		foreach(ParticleSystem go in particles)
		{
			go.Play();
		}

		freeruntopGO.SetActive(true);
	}

	//--------------------------------------------
	// bonus
	//--------------------------------------------
	public void BonusInitialize()
	{
		if(bonusRoot == null)
		{
			return;
		}

		bonusRoot.SetActive(false);

		TweenPosition tplc = bonusRoot.GetComponent<TweenPosition>();
		if(tplc != null)
		{
			tplc.ResetToBeginning();
		}
	}

	public void VisualizeBonus()
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}

		if(bonusRoot == null)
		{
			return;
		}

		if(bonusRoot.activeSelf == false)
		{
			bonusRoot.SetActive(true);
		}

		TweenPosition tplc = bonusRoot.GetComponent<TweenPosition>();
		if(tplc != null)
		{
			tplc.PlayForward();
		}
	}

	/// <summary>
	/// Plays the slide backward but leaves bonusRoot active.
	/// </summary>
	public void InvisualizeBonus()
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}

		if(bonusRoot == null)
		{
			return;
		}
		
		TweenPosition tplc = bonusRoot.GetComponent<TweenPosition>();
		if(tplc != null)
		{
			tplc.PlayReverse();
		}
	}

	/// <summary>
	/// The magnification is (form's normal magnification + boost add + transform combo add) × final
	/// score magnification. It is shown as the percent above 100%. For example, 1.0 + 0.2 + 0.1 =
	/// 1.3, × 1.0 = 1.3, then 130 − 100 = 30 gives "30%". "#0.##" keeps up to two decimals, so 12.5
	/// shows as "12.5%".
	/// </summary>
	public void SetBonus()
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}

		if(bonusRoot == null)
		{
			return;
		}

		// 倍率の計算
		// フィーバー、ブースト、コンボ
		float finalBoostMag = GameSetting.Instance.GetNormalScoreMagnification(Player.Instance.CurrentForm.TransformType);
		finalBoostMag += GameSetting.Instance.ScoreBonusAdd;									// ブーストによる加算
		finalBoostMag += GameSetting.Instance.GetTransformComboBonusAdd( Player.Instance.TransformComboNum);			// 変身コンボによる加算		
		finalBoostMag *= GameSetting.Instance.GetFinalScoreMag();								// 暫定的に掛ける

		Transform boost = bonusRoot.transform.Find("Num");
		if(boost != null)
		{
			UILabel text = boost.GetComponent<UILabel>();
			if(text != null)
			{
				finalBoostMag *= 100;
				finalBoostMag -= 100;
				text.text = finalBoostMag.ToString("#0.##") + "%";
			}
		}
	}

	//--------------------------------------------
	// combo
	//--------------------------------------------
	Vector3 DefaultComboPos = Vector3.zero;
	public void ComboInitialize()
	{
		if(comboRoot == null)
		{
			return;
		}

		DefaultComboPos = comboRoot.transform.localPosition;
		comboRoot.SetActive(false);
	}

	/// <summary>
	/// Restarts the scale pop, then disables the position tween so it can't pull the combo away
	/// from DefaultComboPos.
	/// </summary>
	public void VisualizeCombo()
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}

		if(comboRoot == null)
		{
			return;
		}

		if(comboRoot.activeSelf == false)
		{
			comboRoot.SetActive(true);
		}

		TweenScale tcc = comboRoot.GetComponent<TweenScale>();
		if(tcc != null)
		{
			tcc.ResetToBeginning();
			tcc.PlayForward();
		}

		TweenPosition tpc = comboRoot.GetComponent<TweenPosition>();
		if(tpc != null)
		{
			tpc.enabled = false;
		}
		comboRoot.transform.localPosition = DefaultComboPos;
	}
	
	/// <summary>
	/// Rewinds before playing in reverse, so the slide always starts from the tween's beginning
	/// state.
	/// </summary>
	public void InvisualizeCombo()
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}

		if(comboRoot == null)
		{
			return;
		}
		
		TweenPosition tpc = comboRoot.GetComponent<TweenPosition>();
		if(tpc != null)
		{
			tpc.ResetToBeginning();
			tpc.PlayReverse();
		}
	}

	/// <summary>
	/// Shows the transform combo count with digit sprites: under Num_r the child named after value
	/// % 10, and under Num_l the child named after value / 10. For example, 27 shows "7" and "2". A
	/// missing Num_r returns before the left digit is touched.
	/// </summary>
	public void SetCombo()
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}

		if(comboRoot == null)
		{
			return;
		}

		int value = 0;
		value = Player.Instance.TransformComboNum;	// 変身コンボ

		int digit = value % 10;

		Transform num_r = comboRoot.transform.Find("Num_r");
		if(num_r == null)
		{
			Debug.LogWarning("Num_r がありません");
			return;
		}
		foreach(Transform child in num_r)
		{
			if(child.name == digit.ToString())
			{
				child.gameObject.SetActive(true);
			}
			else
			{
				child.gameObject.SetActive(false);
			}
		}

		digit = value / 10;

		Transform num_l = comboRoot.transform.Find("Num_l");
		if(num_l == null)
		{
			Debug.LogWarning("Num_l がありません");
			return;
		}
		foreach(Transform child in num_l)
		{
			if(child.name == digit.ToString())
			{
				child.gameObject.SetActive(true);
				// A tens digit of 0 is hidden, so 5 shows as a single "5". A count of 123 would
				// look for a child named "12".
				if(digit == 0)
				{
					child.gameObject.SetActive(false);
				}
			}
			else
			{
				child.gameObject.SetActive(false);
			}
		}
	}

	//--------------------------------------------
	// BoostItem
	//--------------------------------------------

	public void BoostItemInitialize()
	{
		if(boostitemRoot == null)
		{
			return;
		}
		
		boostitemRoot.SetActive(false);

		if(m_DummyBoostItem == null)
		{
			Transform dummyTrs = boostitemRoot.transform.Find("BoostItem01");
			if(dummyTrs != null)
			{
				dummyTrs.transform.parent = boostitemRoot.transform.parent;

                TweenPosition dummytp = dummyTrs.GetComponent<TweenPosition>();
				if(dummytp != null)
				{
					dummytp.enabled = false;
				}
				m_DummyBoostItem = dummyTrs.gameObject;
				m_DummyBoostItem.SetActive(false);
			}
		}

		TweenPosition tpi = boostitemRoot.GetComponent<TweenPosition>();
		if(tpi != null)
		{
			tpi.ResetToBeginning();
		}
	}

	/// <summary>
	/// Templates and the cached root transform are shared with the FieldItem section.
	/// </summary>
	GameObject m_DummyBoostItem = null;
	Transform m_fieldItemRootTrs = null;
	GameObject m_DummyFieldItem = null;
	
	public void VisualizeBoostItem()
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}

		if(boostitemRoot == null)
		{
			return;
		}

		if(boostitemRoot.activeSelf == false)
		{
			boostitemRoot.SetActive(true);
		}

		TweenPosition tpi = boostitemRoot.GetComponent<TweenPosition>();
		if(tpi != null)
		{
			tpi.PlayForward();
		}
	}
	
	public void InvisualizeBoostItem()
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}

		if(boostitemRoot == null)
		{
			return;
		}

		TweenPosition tpi = boostitemRoot.GetComponent<TweenPosition>();
		if(tpi != null)
		{
			tpi.PlayReverse();
		}
	}
	
	/// <summary>
	/// Rebuilds the boost icons: it destroys the existing children, clones one icon for each boost
	/// item marked used, and lays out the grid without animation.
	/// </summary>
	public void SetBoostItem()
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}

		if(boostitemRoot == null)
		{
			return;
		}

		foreach(Transform child in boostitemRoot.transform)
		{
			GameObject.Destroy(child.gameObject);
		}

		int boostcnt = appItemParam.GetItemBoostNum();
		for(int i = 0; i < boostcnt; i++)
		{
			appItemParam.ItemData param = appItemParam.GetItemBoostData(i);
			if(param == null)
			{
				Debug.LogWarning("アイテムが見つかりませんでした。");
				continue;
			}

			bool isUse = GameSetting.Instance.IsUsedBoostItem(param.GetId());
			if(isUse == false)
			{
				continue;
			}

			// The index in the boost item list becomes the clone's name suffix, which
			// RemoveBoostItem relies on to find it.
			_AddBoostItem(i, param.GetId());
		}

		// ここで座標決めた方がいい場合は、以下の処理する(ex.エディタで表示の崩れる場合)
		UIGrid grid = boostitemRoot.GetComponent<UIGrid>();
		if(grid != null)
		{
			grid.enabled = true;
			grid.animateSmoothly = false;
			
			grid.Reposition();
		}
	}

	/// <summary>
	/// arg の ID のブースタを探してアイテムを削除する.
	/// </summary>
	/// <param name="itemID">Item I.</param>
	public void RemoveBoostItem(string itemID)
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}
		
		int itemIndex = -1;
		int boostcnt = appItemParam.GetItemBoostNum();
		for(int i = 0; i < boostcnt; i++)
		{
			appItemParam.ItemData param = appItemParam.GetItemBoostData(i);
			if(param == null)
			{
				Debug.LogWarning("アイテムが見つかりませんでした。");
				continue;
			}
			
			if(itemID == param.GetId())
			{
				itemIndex = i;
				break;
			}
		}

		if(itemIndex == -1)
		{
			return;
		}

		UIGrid grid = boostitemRoot.GetComponent<UIGrid>();
		if(grid != null)
		{
			grid.enabled = false;
		}

		// Index 3 gives "BoostItem003", matching the name set in _AddBoostItem.
		Transform itemTrs = boostitemRoot.transform.Find("BoostItem" + itemIndex.ToString("000"));
		if(itemTrs != null)
		{
			TweenPosition tp = itemTrs.GetComponent<TweenPosition>();
			if(tp != null)
			{
				tp.enabled = true;
				tp.ResetToBeginning();
				tp.PlayForward();
			}
		
			GameManager.Instance.ExecuteLater(0.5f, () => {
					GameObject.Destroy(itemTrs.gameObject);
					grid.enabled = true;
					grid.animateSmoothly = true;
				} );
		}
	}

	private void _AddBoostItem(int id, string itemID)
	{
		if(Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN)
		{
			return;
		}

		if(m_DummyBoostItem == null)
		{
			return;
		}

		// Clones the template under boostitemRoot with position and scale reset, named by the
		// three-digit index, e.g. id 7 → "BoostItem007", with its "Texture" child set to the
		// item's boost icon.
		GameObject obj = OP13Util.InstantiateUIObject(m_DummyBoostItem);
		obj.transform.parent = boostitemRoot.transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.name = "BoostItem" + id.ToString("000");
		obj.SetActive(true);

		Transform texTrs = obj.transform.Find("Texture");
		if(texTrs != null)
		{
			UITexture tex = texTrs.GetComponent<UITexture>();
			if(tex != null)
			{
				tex.mainTexture = GameManager.Instance.GetBoostIconTexture(itemID);
			}
		}
	}

	//--------------------------------------------
	// FieldItem
	//--------------------------------------------

	public void FieldItemInitialize()
	{
		if(fieldItemRoot == null)
		{
			return;
		}

		m_fieldItemRootTrs = fieldItemRoot.transform;
		
		fieldItemRoot.SetActive(false);

		if(m_DummyFieldItem == null)
		{
			Transform dummyTrs = m_fieldItemRootTrs.Find("breath");
			if(dummyTrs != null)
			{
				dummyTrs.transform.parent = m_fieldItemRootTrs.parent;
				m_DummyFieldItem = dummyTrs.gameObject;
				m_DummyFieldItem.SetActive(false);
			}
		}

		foreach(Transform child in m_fieldItemRootTrs)
		{
			GameObject.Destroy(child.gameObject);
		}

		if(fieldItemRoot.activeSelf == false)
		{
			fieldItemRoot.SetActive(true);
		}
	}

	/// <summary>
	/// A non-null m_fieldItemRootTrs implies fieldItemRoot was assigned in FieldItemInitialize.
	/// Each frame, every icon's SpringPosition is re-enabled and the grid is repositioned with
	/// smooth animation.
	/// </summary>
	void FieldItemPositionUpdate()
	{
		if(m_fieldItemRootTrs == null)
		{
			return;
		}

		foreach(Transform child in m_fieldItemRootTrs)
		{
			SpringPosition sp = child.GetComponent<SpringPosition>();
			if(sp != null)
			{
				sp.enabled = true;
			}
		}

		UIGrid grid = fieldItemRoot.GetComponent<UIGrid>();
		if(grid != null)
		{
			grid.enabled = true;
			grid.animateSmoothly = true;
			grid.repositionNow = true;
			grid.Reposition();
		}
	}

	/// <summary>
	/// Lets each icon update itself through Ctrl, then relays out the grid in case icons changed.
	/// </summary>
	public void FieldItemRefresh()
	{
		if(m_fieldItemRootTrs == null)
		{
			return;
		}
		
		foreach(Transform child in m_fieldItemRootTrs)
		{
			FieldItemIcon ctrl = child.GetComponent<FieldItemIcon>();
			if(ctrl != null)
			{
				ctrl.Ctrl();
			}
		}
		
		UIGrid grid = fieldItemRoot.GetComponent<UIGrid>();
		if(grid != null)
		{
			grid.enabled = true;
			grid.animateSmoothly = true;
			grid.repositionNow = true;
			grid.Reposition();
		}
	}

	/// <summary>
	/// Keeps at most one icon per type: if any child already has this ItemType, it returns without
	/// adding. Children checked before the match still get their SpringPosition re-enabled.
	/// </summary>
	public void AddFieldItemIcon(FieldItemIcon.Type type)
	{
		if(m_DummyFieldItem == null)
		{
			return;
		}

		if(m_fieldItemRootTrs == null)
		{
			return;
		}

		UIGrid grid = fieldItemRoot.GetComponent<UIGrid>();
		if(grid == null)
		{
			return;
		}

		int cnt = m_fieldItemRootTrs.childCount;
		for(int i = 0; i < cnt; ++i)
		{
			Transform child = m_fieldItemRootTrs.GetChild(i);
			if(child != null)
			{
				SpringPosition sp = child.GetComponent<SpringPosition>();
				if(sp != null)
				{
					sp.enabled = true;
				}

				FieldItemIcon ctrl = child.GetComponent<FieldItemIcon>();
				if(ctrl != null)
				{
					if(ctrl.ItemType == type)
					{
						return;
					}
				}
			}
		}

		GameObject obj = OP13Util.InstantiateUIObject(m_DummyFieldItem);
		// Parented through the grid so the new icon joins its layout before the final reposition.
		grid.AddChild(obj.transform);
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.SetActive(true);

		FieldItemIcon ctrlItem = obj.AddComponent<FieldItemIcon>();
		ctrlItem.Initialize(type);

		if(grid != null)
		{
			grid.enabled = true;
			grid.animateSmoothly = true;
			grid.repositionNow = true;
			grid.Reposition();
		}
	}
}
