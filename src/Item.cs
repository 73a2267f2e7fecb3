/*
 * A pooled collectible item. Setup records its data and starting scale and rotation, Active
 * switches colliders, renderers, tweens and render watching together, and Reset restores that
 * state when the item leaves the pool. While active, rendered, unpaused and outside a transform,
 * Update spins candy, retires event items once the collection goal is met and upgrades rank-1
 * candy under item scope. FixedUpdate detects candy pickup and pulls items toward the player.
 * Gained plays the pickup tween and reports the item to GameManager, and the item returns to the
 * pool when the move ends.
 */
using UnityEngine;

public class Item : MonoBehaviour
{
    #region メンバー定義

    protected appItemParam.ItemData m_ItemData;
    protected bool m_Active;

    protected Transform m_Transform;

    protected bool m_IsGained;
    protected bool m_IsGravitate;

    /// <summary>
    /// 描画状態を監視するアクションクラス
    /// </summary>
    private RenderAction m_RenderAction;

    /// <summary>
    /// 描画状態を監視するメッシュ情報
    /// </summary>
    private MeshRenderer m_Mesh;

    /// <summary>
    /// アニメーションを行うコンポーネントを参照
    /// </summary>
    private UITweener[] m_Tweens;

    public iTween.EaseType gainedMoveEaseType;

    public float gainedMoveSpeed;
    public float gainedScaleSpeed;
    public Vector3 gainedScaleSize;
    #endregion

    /// <summary>
    /// 変更前状態の Local Transform
    /// scaleの初期値をずらす必要があるので scaleを上書きする
    /// </summary>
    protected Vector3 m_LocalScl = Vector3.one;

    protected Vector3 m_LocalRot = Vector3.zero;

    private float m_LerpRatio = 0.15f;


    #region プロパティ定義

    /// <summary>
    /// 有効状態の設定。
    /// Activeにした時のみ更新されます
    /// </summary>
    public bool Active
    {
        get { return m_Active; }
        // Applies the value to every collider and renderer in the children and to every cached
        // tween; m_Tweens is filled in Awake, so Awake must have run first.
        set
        {
            m_Active = value;

            Collider[] cols = base.GetComponentsInChildren<Collider>();
            if (cols != null)
            {
                for (int i = 0; i < cols.Length; ++i)
                {
                    cols[i].enabled = value;
                }
            }

            // アイテム登録時にRenderer検索できない状態になる
            Renderer[] rends = base.GetComponentsInChildren<Renderer>();
            if (rends != null)
            {
                for (int i = 0; i < rends.Length; ++i)
                {
                    rends[i].enabled = value;
                }
            }

            // アニメーションの有効化・無効化
            foreach (UITweener tween in this.m_Tweens)
            {
                tween.enabled = value;
            }

            // 描画状態監視の有効化
            if (m_RenderAction != null)
            {
                this.m_RenderAction.enabled = value;
            }
        }
    }

    public appItemParam.ItemData itemData
    {
        get { return m_ItemData; }
    }

    public bool isAppleCandy
    {
        // Rank 1 is the ordinary apple candy and rank 2 the special one, matching the cotton candy
        // properties below; null data gives false.
        get { return this.m_ItemData!=null && this.m_ItemData.isAppleCandy && this.m_ItemData.GetRank() == 1; }
    }

    public bool isSpecialAppleCandy
    {
        get { return this.m_ItemData != null && this.m_ItemData.isAppleCandy && this.m_ItemData.GetRank() == 2; }
    }

    public bool isCottonCandy
    {
        get { return this.m_ItemData != null && this.m_ItemData.isCottonCandy && this.m_ItemData.GetRank() == 1; }
    }

    public bool isSpecialCottonCandy
    {
        get { return this.m_ItemData != null && this.m_ItemData.isCottonCandy && this.m_ItemData.GetRank() == 2; }
    }
    #endregion

    #region メソッド定義

    // 生成時の初期設定
    public void Setup(appItemParam.ItemData itemData)
    {
        // The current scale and rotation become the values that Reset restores, so this runs
        // before any tween changes them.
        m_ItemData = itemData;
        this.m_Transform = base.transform;

        this.m_LocalScl = this.m_Transform.localScale;
        this.m_LocalRot = this.m_Transform.localEulerAngles;
    }

    // プールアウト時の処理
    public void Reset()
    {
        // Destroys any iTween components left from a pickup tween before the item is reused.
        foreach (iTween tween in base.GetComponents<iTween>())
        {
            Object.Destroy(tween);
        }

        foreach (UITweener tween in this.m_Tweens)
        {
            tween.enabled = false;
        }

        // Turning Active off also disables RenderAction; the transform then returns to the Setup
        // values with a zero local position.
        this.Active = false;
        base.transform.localScale = this.m_LocalScl;
        base.transform.localEulerAngles = this.m_LocalRot;
        base.transform.localPosition = Vector3.zero;
        m_IsGained = false;
        m_IsGravitate = false;
    }

    /// <summary>
    /// RenderAction's callback: while the item is not rendered, disabling this behaviour stops
    /// Update and FixedUpdate. Every tween is enabled whether value is true or false.
    /// </summary>
    private void OnRenderChanged(bool value)
    {
        // アニメーションの再生・停止
        // 1Fは通常の状態で描画される模様
        this.m_Rendering = value;
        base.enabled = value;
        foreach (UITweener tween in this.m_Tweens)
        {
            tween.enabled = true;
        }
    }

    void Awake()
    {
        this.m_Mesh = base.GetComponentInChildren<MeshRenderer>();
        if (this.m_Mesh != null)
        {
            // RenderAction sits on the mesh's object and starts disabled; setting Active to true
            // switches it on.
            this.m_RenderAction = this.m_Mesh.gameObject.AddComponent<RenderAction>();
            this.m_RenderAction.OnChanged = new System.Action<bool>(this.OnRenderChanged);
            this.m_RenderAction.enabled = false;
        }

        this.m_Tweens = base.GetComponentsInChildren<UITweener>();
    }

    // 描画タイミング
    void Update()
    {
        if (!m_Active)
        {
            return;
        }

        // 描画直後ではアイテムの剛体情報はデフォルト(Transform.position)になってしまう
        if (this.m_Rendering == false)
        {
            return;
        }

        // play中のみに制限したいので
        if (GameManager.Instance.isPaused)
        {
            return;
        }

        // 変身中は処理を止める
        if (PlayerFSM.Instance.IsTransform == true)
        {
            return;
        }

        // Candy turns around the downward axis at ITEM_ROTATE_SPEED degrees per second.
        if (this.itemData.isCandy)
        {
            m_Transform.Rotate(-Vector3.up, GameDefines.Instance.ITEM_ROTATE_SPEED * Time.deltaTime);
        }
        if (m_IsGained == false)
        {
            if (this.itemData.isEvent)
            {
                // An event item returns itself to the pool once the stage goal is item collection
                // and GetResetGoalItem reports 0 or less.
                appStageParam.GoalCondition goalCondition = Stage.Instance.GetGoalCondition();
                if (goalCondition.IsItemCollection && goalCondition.GetResetGoalItem() <= 0)
                {
                    // 自分を回収する
                    PoolManager.Instance.EnqueueItem(m_ItemData, gameObject);
                }
            }

            // 変身（ランサー）持ち時間延長
            if (Player.Instance != null && Player.Instance.IsItemScope)
            {
                // Under item scope, a rank-1 candy or cotton candy is swapped for the next rank: a
                // pooled object of that rank takes this item's parent and local transform and is
                // activated. This item goes back to the pool whenever a next rank exists, whether
                // or not a replacement was dequeued.
                if (this.m_ItemData.isCandy || this.m_ItemData.isCottonCandy)
                {
                    if (this.m_ItemData.GetRank() == 1)
                    {
                        appItemParam.ItemGenerator rankThis = appItemParam.GetItemGenerator(this.m_ItemData.GetId());
                        if (rankThis != null)
                        {
                            appItemParam.ItemGenerator rankNext = rankThis.RootGenerator.GetRankToData(rankThis.Rank + 1);
                            if (rankNext != null)
                            {
                                appItemParam.ItemData data = appItemParam.GetItemData(rankNext.GetId());
                                GameObject item = PoolManager.Instance.DequeueItem(data);
                                if (item != null)
                                {
                                    item.transform.parent = m_Transform.parent;
                                    item.transform.localPosition = m_Transform.localPosition;
                                    item.transform.localRotation = m_Transform.localRotation;
                                    item.transform.localScale = m_Transform.localScale;

                                    item.GetComponent<Item>().Active = true;
                                }
                                PoolManager.Instance.EnqueueItem(this.m_ItemData, gameObject);
                            }
                        }
                    }
                }
            }
        }
    }

    //落ちかねないから仕方ない
    //諸事情で描画直後はアイテムの剛体情報はデフォルト(Transform.position)になってしまう
    void FixedUpdate()
    {
        if (!m_Active)
        {
            return;
        }

        // 描画直後ではアイテムの剛体情報はデフォルト(Transform.position)になってしまう
        if (this.m_Rendering == false)
        {
            return;
        }

        // play中のみに制限したいので
        if (GameManager.Instance.isPaused)
        {
            return;
        }

        // 変身中は処理を止める
        if (PlayerFSM.Instance.IsTransform == true)
        {
            return;
        }

        Player player = Player.Instance;

        // キャンディーのり来る
        if (this.itemData.isCandy == true && m_IsGained == false)
        {
            if (player != null)
            {
                // 統一基準としている原点が変わるため
                Vector3 itemPosition = m_Transform.position;
                Vector3 heroPosition = player.CachedTransform.position;
                Vector3 offsetFromRoot = player.CachedCapseleCollider.center;
                float radius = player.CachedCapseleCollider.radius;
                float height = player.CachedCapseleCollider.height;
                // The capsule is widened by 0.25 in radius and half-height. With radius 0.5 and
                // height 2, the item is taken when it lies within 0.75 on Z and 1.25 on Y of the
                // capsule centre; X is not compared.
                radius += 0.25f;
                height = height * 0.5f + 0.25f;
                heroPosition += offsetFromRoot;

                float dY = Mathf.Abs(itemPosition.y - heroPosition.y);
                float dZ = Mathf.Abs(itemPosition.z - heroPosition.z);
                if (dZ < radius && dY < height)
                {
                    player.OnItemGet(this);
                }
            }
        }

        {
            if (m_IsGained == false && player != null)
            {
                // 統一基準としている原点が変わるため
                Vector3 itemPosition = m_Transform.position;
                Vector3 heroPosition = player.CachedTransform.position + new Vector3(0.0f, 0.25f, 0.0f);

                float distA = Vector3.Distance(itemPosition, heroPosition);

                // Once the item is within ItemGravitateDist while the player can attract items,
                // m_IsGravitate stays set, so the item keeps following even if the player moves
                // away.
                if (distA < player.ItemGravitateDist && player.IsItemGravitate)
                {
                    m_IsGravitate = true;
                }
                if (m_IsGravitate)
                {

                    if (m_Transform.parent != null)
                    {
                        // While being pulled, a parented item shrinks to 0.6 of unit scale.
                        m_Transform.localScale = Vector3.one * 0.6f;
                    }

                    //段々速くなっていく
                    itemPosition = Vector3.Lerp(itemPosition, heroPosition, m_LerpRatio);
                    m_Transform.position = itemPosition;
                    m_LerpRatio += 0.01f;

                    // Outside play, an attracted item returns to the pool instead of being
                    // collected.
                    if (GameManager.Instance.isPlay == false)
                    {
                        PoolManager.Instance.EnqueueItem(this.m_ItemData, gameObject);
                    }
                }
            }
        }
    }

    public void Gained()
    {
        // Outside play, nothing is collected and the item keeps its state.
        if (GameManager.Instance.isPlay == false)
        {
            return;
        }

        if (m_ItemData == null)
        {
        }
        else if (m_ItemData.isBox == true || m_ItemData.isPowerUp == true || m_ItemData.isEvent == true)
        {
            // Box, power-up and event items share one sound, other items use another, and null
            // data plays neither.
            AudioController.Play("se64");
        }
        else
        {
            AudioController.Play("se21");
        }

        // Setting m_IsGained stops the pickup and attraction checks in FixedUpdate and the
        // ungained-item logic in Update.
        m_IsGained = true;

        m_Transform.localScale = Vector3.one;

        if (base.collider != null)
        {
            base.collider.enabled = false;
        }

        // 回収処理追加
        Vector3 position = m_Transform.position + new Vector3(0, 2f, 0.5f) * 2f;
        // Moves to a point 4 up and 1 forward in world space (the offset (0, 2, 0.5) doubled);
        // OnCompleteReachGoalPosition returns the item to the pool when the move ends.
        iTween.MoveTo(
            gameObject,
            iTween.Hash(
                "speed", this.gainedMoveSpeed,
                "position", position,
                "oncomplete", "OnCompleteReachGoalPosition",
                "easetype", this.gainedMoveEaseType
            )
        );

        iTween.ScaleTo(
            gameObject,
            iTween.Hash(
                "speed", this.gainedScaleSpeed,
                "scale", this.gainedScaleSize
            )
        );

        if (m_ItemData != null)
        {
            // GameManager is told about the item while the move and scale tweens are still
            // running.
            GameManager.Instance.GainItem(m_ItemData);
        }
    }

    void OnCompleteReachGoalPosition()
    {
        PoolManager.Instance.EnqueueItem(this.m_ItemData, gameObject);
    }
    /// <summary>
    /// Starts true, so a freshly shown item is processed until RenderAction reports otherwise.
    /// </summary>
    private bool m_Rendering = true;
    void OnBecameVisible()
    {
        // Counted in OnBecameVisible, so the same item is counted again each time it becomes
        // visible.
        if (isCottonCandy)
        {
            GameManager.Instance.AppearCottonCandyCount++;
        }
        else if (isAppleCandy)
        {
            GameManager.Instance.AppearAppleCandyCount++;
        }
    }

    #endregion
}
