/*
 * Extension methods on sysViewBase that views share: reparenting under MainAnchor, tagging buttons
 * with view events, child lookup that warns on failure, stamina icons and timer, scroll-arrow
 * visibility, building a draggable character model, message-text lookup, and a dressing-level
 * gauge. Character models load in two phases that share static state. RequestChopperModelLoad
 * queues loads and stores the model names in static fields. After the loader finishes,
 * SetChopperModelPrefab fetches the prefabs under the same request names and clears the names, and
 * CreateChopperClosetModel then instantiates and assembles them. A second request made before
 * SetChopperModelPrefab runs overwrites the names of the first.
 */
using UnityEngine;


/// <summary>
/// sysViewBaseの拡張処理
/// </summary>
public static class sysViewBaseExtention
{
	/// <summary>
	/// Model names set at the end of RequestChopperModelLoad. SetChopperModelPrefab uses them to
	/// pick the prefab inside each loaded request and then resets them to empty.
	/// </summary>
	private static string m_bodyName = string.Empty;
	private static string m_handName1 = string.Empty;
	private static string m_handName2 = string.Empty;
	private static string m_faceName = string.Empty;
	/// <summary>
	/// Loader request names by slot: 0 body, 1 right hand, 2 left hand, 3 face.
	/// RequestChopperModelLoad and SetChopperModelPrefab must use the same indices.
	/// </summary>
	private static string[] ChopperModelReqName = new string[] { "bodyModel", "handModel_R", "handModel_L", "faceModel" };
	/// <summary>
	/// Bundle cache keys of the .bin files requested last time, in the same slot order. They are
	/// removed from the sysResources cache at the next request. A slot stays empty when it was
	/// skipped or loaded as a plain prefab.
	/// </summary>
	private static string[] ChopperModelKey = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };

    //--------------------------------------------------------------------------
	// AddMainAnchor
	// @brief: オブジェクトをMainAnchorの子にする
	// @param view: 呼び出し相手
	// @param obj: 対象のゲームオブジェクト
	//--------------------------------------------------------------------------
	public static void AddMainAnchor(this sysViewBase view , GameObject obj)
	{
		// Needs an object tagged MainAnchor in the scene.
		Transform parentTransform = GameObject.FindGameObjectWithTag("MainAnchor").transform;
		// Setting Transform.parent keeps the object's world position, rotation and scale.
		obj.transform.parent = parentTransform;
	}
		
		
    //--------------------------------------------------------------------------
    // SetViewButtonMessage
    // @brief: DialogViewに対してボタンのメッセージyp
    // @param obj: Viewのルートゲームオブジェクト
    // @param touchEvent: どのボタンが押されたのかが分かるやつ
    // @param target: 検索するオブジェクトのパス
    //--------------------------------------------------------------------------
    public static void SetViewButtonMessage(this sysViewBase view,  GameObject obj, string touchEvent, string target)
    {
        // The path is resolved relative to obj, not searched across the whole scene.
        Transform list = obj.transform.Find(target);
        if (list != null)
        {
            // Each UIButtonViewMessage found below target gets the event type "<view
            // id>@<touchEvent>" and has its order appended as a value: the first found gets 0, the
            // second 1, and so on.
            int n = 0;
            UIButtonViewMessage[] components = list.GetComponentsInChildren<UIButtonViewMessage>();
            foreach (UIButtonViewMessage message in components)
            {
                message.eventType = view.GetId() + "@" + touchEvent;
                message.values.AddField(null,n++);
            }
        }
    }

    //--------------------------------------------------------------------------
    // FindObject
    // @brief: 指定したパスでのオブジェクトを検索(失敗時はワーニングを出す)
    // @param view: 呼び出し相手
    // @param obj: 指定したオブジェクト
    // @param findPath: 指定したオブジェクトからの検索パス
    //--------------------------------------------------------------------------
    public static GameObject FindObject(this sysViewBase view, GameObject obj, string findPath)
    {
        // Both failure paths log a warning and return null, so callers must check the result.
        if (obj == null)
        {
            Debug.LogWarning("ルートオブジェクトがnullです。\nPath : " + findPath);
            return null;
        }
        Transform target = obj.transform.Find(findPath);
        if (target != null)
        {
            return target.gameObject;
        }
        else
        {
            Debug.LogWarning("オブジェクトが見つかりませんでした。\nPath : " + findPath);
            return null;
        }
    }

    //--------------------------------------------------------------------------
    // StaminaIconUpdate
    // @brief: スタミナのアイコン表示を更新する
    // @param view: 呼び出し相手
    // @param staminaWindow:
    //--------------------------------------------------------------------------
    public static void StaminaIconUpdate(this sysViewBase view, GameObject staminaWindow)
    {
        if (staminaWindow == null)
        {
            return;
        }

        // Only the displayed count is clamped. appUserParam itself is not changed.
        int stamina = appUserParam.current.Stamina;
        Transform StaminaRoot = staminaWindow.transform.Find("Contents");
        if (StaminaRoot == null)
        {
            Debug.Log("StaminaRootがみつかりませんでした");
            return;
        }
        int child = StaminaRoot.childCount;

        // For example, a stamina of 7 with 5 icon children shows 5, and a negative stamina shows
        // none.
        stamina = Mathf.Clamp(stamina, 0, child);
        // Hides every icon first so that icons left over from a higher earlier value are cleared.
        foreach (Transform trans in StaminaRoot)
        {
            trans.gameObject.SetActive(false);
        }
        for (int i = 0; i < stamina; i++)
        {
            // Icons must be named by 1-based number: a stamina of 3 activates the children named
            // "1", "2" and "3".
            StaminaRoot.Find((i + 1).ToString()).gameObject.SetActive(true);
        }
    }

	//--------------------------------------------------------------------------
	// SetStaminaTime
	// @brief: スタミナの時間をセットする
	// @param view: 呼び出し相手
	// @param staminaWindow:
	//--------------------------------------------------------------------------
	public static void SetStaminaTime(this sysViewBase view, GameObject staminaWindow,int second)
	{
		if (staminaWindow == null)
		{
			return;
		}
		
		Transform StaminaRoot = staminaWindow.transform.Find("Contents");
		if (StaminaRoot == null)
		{
			Debug.Log("StaminaRootがみつかりませんでした");
			return;
		}
		int child = StaminaRoot.childCount;
		// Max is judged from the icons, not from appUserParam: it is true only when every child of
		// Contents is active, so StaminaIconUpdate should run first. With no children it stays
		// true.
		bool isMaxStamina = true;

		for (int i = 0; i < child; i++)
		{
			if (StaminaRoot.transform.GetChild(i).gameObject.activeSelf == false)
			{
				isMaxStamina = false;
				break;
			}
		}
		
		Transform StaminaMaxRoot = staminaWindow.transform.Find("Max");
		Transform StaminaLabel = staminaWindow.transform.Find("Label");
		if ((StaminaMaxRoot == null) || (StaminaLabel == null))
		{
			Debug.Log("ラベルがnullでした");
			return;
		}
		
		
		// スタミナが最大ならMaxラベル、そうじゃなかったら時間が表示されたラベル
		if (isMaxStamina == true)
		{
			StaminaMaxRoot.gameObject.SetActive(true);
			StaminaLabel.gameObject.SetActive(false);
		}
		else
		{
			StaminaMaxRoot.gameObject.SetActive(false);
			StaminaLabel.gameObject.SetActive(true);
			Transform time = staminaWindow.transform.Find("Label");
			if (time == null)
			{
				Debug.Log("時間のラベルがnull");
				return;
			}
			UILabel label = time.GetComponent<UILabel>();

			// For example, 125 seconds gives m = 2 and s = 5, shown as "02:05". Minutes above 99
			// print with more digits.
			int m = second / 60;
			int s = second % 60;

			label.text =  m.ToString("00") + ":" +  s.ToString("00");
		}
	}

    //--------------------------------------------------------------------------
    // UpdateOnGridForArrow
    // @brief: グリッドの子の位置に合わせて矢印の表示を更新する
    // @param view: 呼び出し相手
    // @param grid: 各矢印がついているか左右に動くUIGrid
    // @param prevArrow: 左側の矢印ゲームオブジェクト
    // @param nextArrow: 右側の矢印ゲームオブジェクト
    // @param movement: 動く方向
    //--------------------------------------------------------------------------
    public static void UpdateOnGridForArrow(
        this sysViewBase view, UIGrid grid, 
        GameObject prevArrow, GameObject nextArrow,
        UIScrollView.Movement movement)
    {
        // Does nothing if either arrow is missing. Both arrows are hidden when there is no grid or
        // the grid has no children.
        if (prevArrow == null || nextArrow == null)
			return;
		
        if (grid == null || grid.transform.childCount <= 0)
        {
            prevArrow.SetActive(false);
            nextArrow.SetActive(false);
            return;
        }

        //左右の矢印がどこにあるか調べる
        Vector3 prevPos = prevArrow.transform.position;
        Vector3 nextPos = nextArrow.transform.position;

        //アクティブであるゲームオブジェクトを参照する
        GameObject child = null;
        Vector3 childPos = Vector3.zero;

        // Scans from the front for the first active child.
        for (int i = 0; i < grid.transform.childCount; i++)
        {
            child = grid.transform.GetChild(i).gameObject;
            if (child == null || !child.activeSelf)
                continue;

            break;
        }
        if(child != null){
            childPos = child.transform.position;
        }

        //一番右/上にあるオブジェクトの位置を調べる
        GameObject end = null;
        Vector3 endPos = Vector3.zero;

        // Scans from the back for the last active child, which is the far end of the list.
        for (int i = grid.transform.childCount-1 ; i >=0 ; i--) {
            end = grid.transform.GetChild(i).gameObject;
            if (end == null || !end.activeSelf)
                continue;
            
            break;
        }
        if(end != null){
            endPos = end.transform.position;
        }

        // && binds tighter than ||, so each movement has its own test. Horizontal shows the
        // previous arrow when the first child's x is at or left of the arrow, for example a child
        // at x -1.2 with the arrow at -1.0. Vertical shows it when the child is at or above the
        // arrow. Any other movement hides it.
        if (movement == UIScrollView.Movement.Horizontal && childPos.x <= prevPos.x
             || movement == UIScrollView.Movement.Vertical && childPos.y >= prevPos.y)
        {
            prevArrow.SetActive(true);
        }
        else
        {
            prevArrow.SetActive(false);
        }

        // Mirrors the previous-arrow test at the far end: the next arrow shows when the last
        // active child's x reaches or passes the arrow's x, or, when vertical, its y reaches or
        // goes below the arrow's y.
        if (movement == UIScrollView.Movement.Horizontal && endPos.x >= nextPos.x
            || movement == UIScrollView.Movement.Vertical && endPos.y <= nextPos.y)
        {
            nextArrow.SetActive(true);
        }
        else
        {
            nextArrow.SetActive(false);
        }
    }

    //--------------------------------------------------------------------------
    // UpdateOnGridForArrow
    // @brief: カメラの表示範囲に合わせて矢印の表示を更新する
    // @param view: 呼び出し相手
    // @param obj: UIGridや、UIGridが配置されているScrollView。
    // @param prevArrow: 左側の矢印ゲームオブジェクト
    // @param nextArrow: 右側の矢印ゲームオブジェクト
    // @param marginW: 幅方向の矢印の余白。
    // @param marginH: 高さ方向の矢印の余白。
    //--------------------------------------------------------------------------
    public static void UpdateOnGridForArrow(
		this sysViewBase view,
		GameObject obj,
		GameObject prevArrow, GameObject nextArrow,
		float marginW, float marginH)
    {
        // Uses the same margin for both arrows.
        Vector2 margin = new Vector2(marginW, marginH);

        UpdateOnGridForArrow(view, obj, prevArrow, nextArrow, margin, margin);
    }

    //--------------------------------------------------------------------------
    // UpdateOnGridForArrow
    // @brief: カメラの表示範囲に合わせて矢印の表示を更新する
    // @param view: 呼び出し相手
    // @param obj: UIGridや、UIGridが配置されているScrollView。
    // @param prevArrow: 左側の矢印ゲームオブジェクト
    // @param nextArrow: 右側の矢印ゲームオブジェクト
    // @param prevMargin: 左側、または上部の矢印の余白。
    // @param nextMargin: 右側、または下部の矢印の余白。
    // @attention
    // 最初または最後の子がCameraの映る範囲の外にあるときに、その側の矢印を表示する。
    //--------------------------------------------------------------------------
    public static void UpdateOnGridForArrow(
        this sysViewBase view,
        GameObject obj,
        GameObject prevArrow, GameObject nextArrow,
        Vector2 prevMargin,   Vector2 nextMargin)
    {
        if (obj == null || obj.transform.childCount <= 0)
            return;

        // Takes the first Camera found on obj or its ancestors. Without one, neither arrow is
        // changed.
        Camera camera = obj.GetComponentInParent<Camera>();
        if (camera == null)
            return;

        if (prevArrow != null)
        {
            // The previous arrow tests child 0 without checking whether it is active.
            GameObject child = obj.transform.GetChild(0).gameObject;
            Vector3 childPos = child.transform.position;
            Vector3 childViewPos = camera.WorldToViewportPoint(childPos);

            // The visible viewport range of 0 to 1 is widened by the margin on each side. With
            // margin.x 0.1, a child at x -0.05 counts as visible and hides the arrow, while a
            // child at x -0.2 shows it.
            if (childViewPos.x < 0.0f - prevMargin.x
                || childViewPos.x > 1.0f + prevMargin.x
                || childViewPos.y < 0.0f - prevMargin.y
                || childViewPos.y > 1.0f + prevMargin.y)
            {
                prevArrow.SetActive(true);
            }
            else
            {
                prevArrow.SetActive(false);
            }
        }

        if (nextArrow != null)
        {
            GameObject child = null;

            // The next arrow tests the last active child, scanning backwards.
            for (int i = obj.transform.childCount - 1; i >= 0; --i)
            {
                child = obj.transform.GetChild(i).gameObject;
                if (child.activeSelf == false)
                    continue;

                break;
            }

            Vector3 childPos = child.transform.position;
            Vector3 childViewPos = camera.WorldToViewportPoint(childPos);

            if (childViewPos.x < 0.0f - nextMargin.x
                || childViewPos.x > 1.0f + nextMargin.x
                || childViewPos.y < 0.0f - nextMargin.y
                || childViewPos.y > 1.0f + nextMargin.y)
            {
                nextArrow.SetActive(true);
            }
            else
            {
                nextArrow.SetActive(false);
            }
        }
    }

    //--------------------------------------------------------------------------
    public static GameObject GetTransformPrefab(
		this sysViewBase view,
		GameObject model,
		Transform parent,
		Vector3 pos
		)
    {
	    // 見本モデルを設定
	    GameObject prefab = null;
		// Returns null without creating anything when model is null. Otherwise the clone is placed
		// under a new "ObjRoot" at parent's origin and the clone itself is returned, not the root.
		if (model != null)
		{
			prefab = Object.Instantiate(model) as GameObject;
		}
		// 設置
	    if (prefab != null)
	    {
		    GameObject root = new GameObject();
		    root.name = "ObjRoot";
		    root.transform.parent = parent;
		    root.transform.localScale = Vector3.one;
		    root.transform.localPosition = Vector3.zero;
		    // Every new object takes parent's layer so that the same camera renders it.
		    root.layer = parent.gameObject.layer;

		    prefab.transform.parent = root.transform;
		    prefab.transform.localScale = Vector3.one;
		    prefab.transform.localPosition = pos;
			prefab.layer = parent.gameObject.layer;

		    // レイヤーも合わせる
		    foreach (Transform child in prefab.transform)
		    {
				// Only direct children are moved to local zero and put on the layer. Deeper
				// descendants keep their own values.
				child.gameObject.transform.localPosition = Vector3.zero;
			    child.gameObject.layer = prefab.layer;
		    }

		    // The clone must have an Animator with a "Neutral" state.
		    prefab.GetComponent<Animator>().Play("Neutral");
		    root.AddComponent<SpinWithDrag>();
            BoxCollider collider =  root.AddComponent<BoxCollider>();

			// With centre y 0.25 and height 0.5, the box runs from y 0 to y 0.5 in the root's
			// space, starting at its origin.
			collider.size = new Vector3(0.6f, 0.5f, 0.6f);
			collider.center =  new Vector3(0, 0.25f, 0);
	    }
	    return prefab;
    }

	public static void RequestChopperModelLoad(
		this sysViewBase view, 
		string path, 
		string bodyId, 
		string handId, 
		string faceId
	)
	{
		// The body defaults to the NORMAL model from the level table when bodyId has no equipment
		// entry.
		string bodyName = appLevelTable.GetModelName( Player.TransformType.NORMAL );
		string handName1 = string.Empty;
		string handName2 = string.Empty;
		string faceName = string.Empty;
		
		m_bodyName	= string.Empty;
		m_handName1	= string.Empty;
		m_handName2	= string.Empty;
		m_faceName	= string.Empty;
		
		// Releases the bundle caches from the previous request before new keys are recorded.
		for ( int i = 0; i < ChopperModelReqName.Length; i ++ ) {
			sysMonoSingleton<sysResources>.instance.RemoveBundleCache( ChopperModelKey[i] );
			ChopperModelKey[i] = string.Empty;			
		}
		
		// ボディのモデルを取得
		appEquipmentDB.EquipDefaultData eqData1 = appEquipmentDB.GetEquipData( bodyId );
		if ( eqData1 != null ) {
			bodyName = eqData1.Model_1;
		}
		
		if ( !string.IsNullOrEmpty( bodyName ) ) {
			// The default body is loaded as a plain prefab resource, so it has no cache key. Any
			// other body is loaded as a .bin file.
			if ( bodyName.Contains("cho_chopperDefault_mdl") ) {
				view.loader.RequestResource(
					ChopperModelReqName[0], 
					"Prefabs/3DModel/"+ bodyName +".prefab", 
					typeof(GameObject)
				);
				
			} else {
				ChopperModelKey[0] = "Prefabs/3DModel/"+ bodyName +".bin";
				view.loader.RequestFile(ChopperModelReqName[0], ChopperModelKey[0]);
			}
		}

		// アームのモデルを取得
		appEquipmentDB.EquipDefaultData eqData2 = appEquipmentDB.GetEquipData( handId );
		if ( eqData2 != null ) {
			handName1 = eqData2.Model_1;
			handName2 = eqData2.Model_2;
		}

		// Hands and face are always loaded as .bin files, and only when their equipment entry
		// names a model.
		if ( !string.IsNullOrEmpty( handName1 ) ) {
			ChopperModelKey[1] = "Prefabs/3DModel/"+ handName1 +".bin";
			view.loader.RequestFile(ChopperModelReqName[1], ChopperModelKey[ 1 ] );	
		}

		if ( !string.IsNullOrEmpty( handName2 ) ) {
			ChopperModelKey[2] = "Prefabs/3DModel/"+ handName2 +".bin";
			view.loader.RequestFile(ChopperModelReqName[2], ChopperModelKey[ 2 ] );	
		}

		// フェイスのモデルを取得
		appEquipmentDB.EquipDefaultData eqData3 = appEquipmentDB.GetEquipData( faceId );
		if ( eqData3 != null ) {
			faceName = eqData3.Model_1;
		}

		if ( !string.IsNullOrEmpty( faceName ) ) {
			ChopperModelKey[3] = "Prefabs/3DModel/"+ faceName + ".bin";
			view.loader.RequestFile(ChopperModelReqName[3], ChopperModelKey[ 3 ] );	
		}
		
		
		// Names are stored only after every request is queued, and SetChopperModelPrefab reads
		// them.
		m_bodyName = bodyName;
		m_handName1 = handName1;
		m_handName2 = handName2;
		m_faceName = faceName;
	}
	
	
	static public void SetChopperModelPrefab(
		this sysViewBase view, 
		ref GameObject BodyModel,
		ref GameObject HandModel_R,
		ref GameObject HandModel_L,
		ref GameObject FaceModel
	)
	{
		// Every output starts as null, so a slot that was not requested or did not load comes back
		// null.
		BodyModel = null;
		HandModel_R = null;
		HandModel_L = null;
		FaceModel = null;
		
		// ボディ
		sysLoader.RequestInfo reqInfo = view.loader.GetRequestInfo( ChopperModelReqName[0] );
		if ( reqInfo != null ) {
			// A stored body name that is the literal text "null" is replaced by "cho_" followed by
			// level-table key 0.
			if ( m_bodyName == "null" ) {
				m_bodyName = "cho_"+ appLevelTable.LevelTableKey( 0 );
			}
			// Picks the asset named "<model name>.prefab" from the request, then removes the
			// request whether or not it was found.
			GameObject pefab = reqInfo.LoadObject( m_bodyName + ".prefab" , typeof(GameObject)) as GameObject;
			if ( pefab != null ) {
				BodyModel = pefab;
			}
			view.loader.RemoveRequestInfo( reqInfo );
		}
		
		// ハンド右
		sysLoader.RequestInfo reqInfo2 = view.loader.GetRequestInfo( ChopperModelReqName[1] );
		if ( reqInfo2 != null ) {
			GameObject pefab = reqInfo2.LoadObject( m_handName1 + ".prefab" , typeof(GameObject)) as GameObject;
			if ( pefab != null ) {
				HandModel_R = pefab;
			}
			view.loader.RemoveRequestInfo( reqInfo2 );
		}		

		// ハンド左
		sysLoader.RequestInfo reqInfo3 = view.loader.GetRequestInfo( ChopperModelReqName[2] );
		if ( reqInfo3 != null ) {
			GameObject pefab = reqInfo3.LoadObject( m_handName2 + ".prefab" , typeof(GameObject)) as GameObject;
			if ( pefab != null ) {
				HandModel_L = pefab;
			}
			view.loader.RemoveRequestInfo( reqInfo3 );
		}

		// フェイス
		sysLoader.RequestInfo reqInfo4 = view.loader.GetRequestInfo( ChopperModelReqName[3] );
		if ( reqInfo4 != null ) {
			GameObject pefab = reqInfo4.LoadObject( m_faceName + ".prefab" , typeof(GameObject)) as GameObject;
			if ( pefab != null ) {
				FaceModel = pefab;
			}
			view.loader.RemoveRequestInfo( reqInfo4 );
		}		
		
		// Clears the names, so this method matches exactly one earlier RequestChopperModelLoad.
		m_bodyName	= string.Empty;
		m_handName1	= string.Empty;
		m_handName2	= string.Empty;
		m_faceName	= string.Empty;
	}
	
	
    //--------------------------------------------------------------------------
    public static GameObject CreateChopperClosetModel(
		this sysViewBase view,
		Transform parent,
		Vector3 pos,
		Vector3 scale,
		GameObject bodyPrefab, GameObject handPrefab_R, GameObject handPrefab_L, GameObject facePrefab
	)
	{
		GameObject prefab = null;
		GameObject handRPrefab = null;
		GameObject handLPrefab = null;
		GameObject facePrefabObj = null;
		
		// Each part that is given is instantiated first. They are only parented and set up when
		// the body exists.
		if ( bodyPrefab != null ) {
			prefab = Object.Instantiate( bodyPrefab ) as GameObject;
		}
		
		if ( handPrefab_R != null ) {
			handRPrefab = Object.Instantiate( handPrefab_R ) as GameObject;
		}
		
		if ( handPrefab_L != null ) {
			handLPrefab = Object.Instantiate( handPrefab_L ) as GameObject;
		}
		
		if ( facePrefab != null ) {
			facePrefabObj = Object.Instantiate( facePrefab ) as GameObject;
		}
		
		if ( prefab != null ) {
			prefab.transform.parent = parent;
			prefab.transform.localScale = scale;
		    prefab.transform.localPosition = pos;
			// Turned 180 degrees around Y and put on MainAnchor's layer.
			prefab.transform.localEulerAngles = new Vector3( 0, 180.0f, 0 );
			prefab.layer = GameObject.FindGameObjectWithTag("MainAnchor").layer;

		    // レイヤーも合わせる
		    foreach (Transform child in prefab.transform)
		    {
			    child.gameObject.layer = prefab.layer;
		    }
			
			if ( handRPrefab != null || handLPrefab != null ) {
				// "<dir>" becomes "r" or "l", for example "body/m_spine/r_arm/r_elbow/r_hand". The
				// body prefab must contain these bones.
				string handNode = "body/m_spine/<dir>_arm/<dir>_elbow/<dir>_hand";
				GameObject muneHandR = FindObject( view, prefab, handNode.Replace("<dir>", "r") );
				GameObject muneHandL = FindObject( view, prefab, handNode.Replace("<dir>", "l") );
				
				if ( handRPrefab != null ) {
					handRPrefab.transform.parent = muneHandR.transform;
					handRPrefab.transform.localPosition = Vector3.zero;
					handRPrefab.transform.localEulerAngles = Vector3.zero;
					handRPrefab.transform.localScale = Vector3.one;
					
					// Layers are copied down three levels below the part's root, so all of these
					// take the body's layer.
					foreach ( Transform child in handRPrefab.transform ) {
						child.gameObject.layer = prefab.layer;
						foreach ( Transform child2 in child.transform ) {
							child2.gameObject.layer = child.gameObject.layer;
							foreach ( Transform child3 in child2.transform ) {
								child3.gameObject.layer = child2.gameObject.layer;
							}
						}
					}
				}
				
				if ( handLPrefab != null ) {
					handLPrefab.transform.parent = muneHandL.transform;
					handLPrefab.transform.localPosition = Vector3.zero;
					handLPrefab.transform.localEulerAngles = Vector3.zero;
					handLPrefab.transform.localScale = Vector3.one;
					
					foreach ( Transform child in handLPrefab.transform ) {
						child.gameObject.layer = prefab.layer;
						foreach ( Transform child2 in child.transform ) {
							child2.gameObject.layer = child.gameObject.layer;
							foreach ( Transform child3 in child2.transform ) {
								child3.gameObject.layer = child2.gameObject.layer;
							}
						}
					}
				}
			}
			
			if ( facePrefabObj != null ) {
				// The face is attached under the body's head bone with zero position and rotation
				// and unit scale.
				string faceNode = "body/m_spine/head";
				GameObject muneHandR = FindObject( view, prefab, faceNode );
				facePrefabObj.transform.parent = muneHandR.transform;
				facePrefabObj.transform.localPosition = Vector3.zero;
				facePrefabObj.transform.localEulerAngles = Vector3.zero;
				facePrefabObj.transform.localScale = Vector3.one;					
				
				foreach ( Transform child in facePrefabObj.transform ) {
					child.gameObject.layer = prefab.layer;
					foreach ( Transform child2 in child.transform ) {
						child2.gameObject.layer = child.gameObject.layer;
						foreach ( Transform child3 in child2.transform ) {
							child3.gameObject.layer = child2.gameObject.layer;
						}
					}
				}
			}
			

		    // Unlike GetTransformPrefab, the spin and collider go on the body itself, and the
		    // collider uses the same size, spanning y 0 to 0.5.
		    prefab.GetComponent<Animator>().Play("Neutral");
		    prefab.AddComponent<SpinWithDrag>();
           	BoxCollider collider =  prefab.AddComponent<BoxCollider>();

			collider.size = new Vector3(0.6f, 0.5f, 0.6f);
			collider.center =  new Vector3(0, 0.25f, 0);
		}
		// Runs after instantiation, even when nothing was created.
		Resources.UnloadUnusedAssets();
	    return prefab;
		
	}

    //--------------------------------------------------------------------------
    // DeleteAllChild
    // @brief: すべての子供を削除する
    // @param view: 呼び出し相手
    //--------------------------------------------------------------------------
    public static void DeleteAllChild(this sysViewBase view, GameObject obj)
    {
        if (obj == null)
            return;

        // GameObject.Destroy takes effect at the end of the frame, so the children stay under obj
        // and countable until then.
        foreach (Transform child in obj.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
    }
	
    /// <summary>
    /// Returns the literal text "null" when the array key is not found. The TEXT and local-COMMON
    /// variants below follow the same rule with other sources.
    /// </summary>
    public static string GetUIMessageFromMessageParam(this sysViewBase view, string arraykey, string subId, string fieldId ) 
    {
		appMessageParam.MessageArray array = appMessageParam.GetMessageArray( appMessageParam.Category.UI, arraykey );
		string text = "null";
		if ( array != null ) {
			text = array.GetString( subId, fieldId );
		}
		return text;
	}
	
    public static string GetTextMessageFromMessageParam(this sysViewBase view, string arraykey, string subId, string fieldId ) 
    {
		appMessageParam.MessageArray array = appMessageParam.GetMessageArray( appMessageParam.Category.TEXT, arraykey );
		string text = "null";
		if ( array != null ) {
			text = array.GetString( subId, fieldId );
		}
		return text;
	}

	public static string GetUIMessageFromLocalParam(this sysViewBase view, string arraykey, string subId, string fieldId ) 
    {
		appMessageParam.MessageArray array = appLocalMessageParam.GetMessageArray( appLocalMessageParam.Category.COMMON, arraykey );
		string text = "null";
		if ( array != null ) {
			text = array.GetString( subId, fieldId );
		}
		return text;
	}
	
	/// <summary>
	/// A missing path only logs FindObject's warning. A missing UILabel is skipped silently.
	/// </summary>
	public static void FindAndSetMessageToLabel(
		this sysViewBase view, 
		GameObject	ObjRoot, 
		string 		path, 
		string 		str
	)
	{
		GameObject obj = FindObject( view, ObjRoot, path );
		if ( obj != null ) {
			UILabel label = obj.GetComponent<UILabel>();
			if( label != null){
				label.text = str;	
			}
		}
	}

	/// <summary>
	/// ドレスのレベルゲージを更新
	/// </summary>
	/// <param name="GaugeRoot">ゲージのルートオブジェクト</param>
	/// <param name="equip">所持している装備</param>
	public static void SetDressLevelSlider(
		this sysViewBase view,
		GameObject 	GaugeRoot,
		appUserParam.HaveEquipItem equip
	)
	{
		// The current level's and the next level's XP totals set the gauge span. For example, with
		// 100 and 250 and an item at 180, the gauge shows 80 of 150.
		appEquipmentDB.EquipLevelInfo info = appEquipmentDB.GetEquipDressingBonusLevelInfo( appUserParam.DRESSING_TABLE_KEY, equip.DressingLevel );		
		appEquipmentDB.EquipLevelInfo nextInfo = appEquipmentDB.GetEquipDressingBonusLevelInfo( appUserParam.DRESSING_TABLE_KEY, equip.DressingLevel + 1 );
		
		long monoTotal = equip.TotalXP - info.TotalXP;
		long nextTotal = nextInfo.TotalXP	- info.TotalXP;
		
		bool forceNumber = false;
		
		// Numbers are forced while DressingLevel is at or below Rank.
		if ( equip.DressingLevel < equip.Rank+1 ) {
			forceNumber = true;
		}
		
		view.SetDressLevelSlider(
			GaugeRoot,
			equip.DressingLevel,
			monoTotal,
			nextTotal,
			forceNumber
		);
	}
	
	public static void SetDressLevelSlider(
		this sysViewBase view,
		GameObject 	GaugeRoot,
		int			level,
		long 		now,
		long 		max,
		bool		forceNumber
	)
	{
		FindAndSetMessageToLabel(
			view,
			GaugeRoot,
			"DressingLv/label_DressingLv",
			level.ToString()
		);

		string nowStr = "MAX";
		string maxStr = "MAX";		

		// 現在のレベルのマックス値に達してないので数値で表示
		 if ( max - now > 0 || forceNumber == true ) {
			nowStr = now.ToString();
			maxStr = max.ToString();
		}
		
		// ゲージMAXなら表示を調整
		else {
			now = 1;
			max = 1;
		}
		
		FindAndSetMessageToLabel(
			view,
			GaugeRoot,
			"exp/now",
			nowStr
		);

		FindAndSetMessageToLabel(
			view,
			GaugeRoot,
			"exp/max",
			maxStr
		);
		
		GameObject Gauge = FindObject( view, GaugeRoot, "Gauge" );
		if( Gauge != null ){
			UISprite GaugeSprite = Gauge.GetComponent< UISprite >();
			if ( GaugeSprite != null ) {
				// 現状のゲージの幅を割り出す
				GaugeSprite.fillAmount = ((float)now)/((float)max);
			}
		}
	}
}
