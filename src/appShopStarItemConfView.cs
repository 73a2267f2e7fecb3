/*
 * Shows the confirmation popup for buying a shop product with stars. The load-begin step requests
 * the popup prefab and sorts each entry of the product's item list into an icon request for either
 * an item pack or an equip pack. The load-main step waits until the loader and both packs are
 * done. The load-end step builds the panel and picks one of three layouts: item already held at
 * the limit, purchasable, or marked as not buyable. The first and last layouts show a message with
 * a single close button. The purchasable layout shows the name, price, star balance, icon and
 * rarity frame, with buy and cancel buttons; buying replaces this view with appShopPurchaseView
 * for the same product.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// スター押し出品物購入確認ビュー.
/// </summary>
public class appShopStarItemConfView : sysViewBase {
  
  /// <summary>
  /// タッチイベント.
  /// </summary>
  private enum TouchEvent {
    /// <summary>
    /// RETURN and NEXT are linked to the "RETURN" and "NEXT" button messages set in StateLoad_End.
    /// MAX sizes the event table, so any new event must come before it.
    /// </summary>
    RETURN = 0,
    NEXT,

    MAX,
  }

  /// <summary>
  /// UIオブジェクト.
  /// </summary>
  private GameObject m_ObjPanel;

  /// <summary>
  /// 商品情報.
  /// </summary>
  private appShopMainView.ProductData m_Product;

  /// <summary>
  /// Set by the caller. When true, the popup shows the "canNotBuy" message and only the close
  /// button, unless the held-at-limit check applies; that check is tested first and takes
  /// precedence.
  /// </summary>
  private bool m_CanNotBuy;

  /// <summary>
  /// These stay null when no icon of that kind is needed. StateLoad_Main treats a null request as
  /// finished, and the icon lookup in StateLoad_End only uses a request that is not null.
  /// </summary>
  private sysResources.RequestInfo m_RequestPackItem;
  private sysResources.RequestInfo m_RequestPackEquip;

  /// <summary>
  /// コンストラクタ.
  /// </summary>
  /// <param name="id">ビューID.</param>
  /// <param name="data">商品情報.</param>
  public appShopStarItemConfView(string id, appShopMainView.ProductData data, bool canNotBuy)
    : base(id) {
    // The product is handed on unchanged to appShopPurchaseView when the buy button is touched.
    m_Product = data;
    m_CanNotBuy = canNotBuy;
  }

  /// <summary>
  /// 初期化.
  /// </summary>
  public override void Initialize(sysViewController controller) {
    base.Initialize(controller);

    // タッチイベント設定.
    touchEvent.Initialize((uint)TouchEvent.MAX);
    touchEvent.SetProcess(TouchEvent.RETURN, OnTouchReturn);
    // NEXT goes to OnTouchNext. RETURN uses the same OnTouchReturn handler as the other views.
    touchEvent.SetProcess(TouchEvent.NEXT, OnTouchNext);
  }

  /// <summary>
  /// 解放.
  /// </summary>
  public override void Release() {

    // リソースの解放.
    if (m_ObjPanel != null) {
      // The field is cleared after Destroy, so a second Release does not touch the destroyed
      // panel.
      UnityEngine.Object.Destroy(m_ObjPanel);
      m_ObjPanel = null;
    }

    base.Release();
  }

  /// <summary>
  /// 更新.
  /// </summary>
  public override void Update() {
    base.Update();
  }

  /// <summary>
  /// 背面処理.
  /// </summary>
  public override void UpdateBackground() {
    base.UpdateBackground();
  }

  /// <summary>
  /// 表示した時の処理.
  /// </summary>
  public override void OnActiveEnable() {
    base.OnActiveEnable();
    // 下画面のボタンを無効.
    if (HomeManager.Instance != null) {
      // The home screen's four buttons are disabled while the popup is shown, and OnActiveDisable
      // enables them again.
      HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
    }
  }

  /// <summary>
  /// 表示しない時の処理.
  /// </summary>
  public override void OnActiveDisable() {
    base.OnActiveDisable();
    // 下画面のボタンを有効.
    if (HomeManager.Instance != null) {
      HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
    }
  }

  /// <summary>
  /// 購入タッチアクション.
  /// </summary>
  /// <param name="msg">メッセージ.</param>
  /// <returns>タッチイベントを透過させるならtrue.</returns>
  protected bool OnTouchNext( sysEventController.Message msg ) {

    // 購入確認
    AudioController.Play(GameDefines.SE_OK);
    // Pop runs before Push, so the purchase view replaces this popup instead of stacking on top of
    // it. Returning false keeps the touch from passing through to other handlers.
    viewController.Pop();
    viewController.Push(
      "shopPurchase",
      new appShopPurchaseView("shopPurchase", m_Product)
    );
    return false;
  }

  /// <summary>
  /// 状態変更.
  /// </summary>
  /// <param name="state">状態ステート.</param>
  protected override void StateChange( sysStateMachine state ) {
  }

  /// <summary>
  /// 読み込みステートの開始時処理.
  /// </summary>
  /// <param name="state">親ステート.</param>
  protected override void StateLoad_Begin( sysStateMachine state ) {

    // When there is no product, nothing is requested at all, including the window prefab.
    if(m_Product != null) {
      loader.RequestResource(
        "Window",
        "Prefabs/UI/Panel_StarShopPopupWindow.prefab",
        typeof(GameObject)
      );

      // テクスチャー取得
      List<string> lstResourceItem = new List<string>();
      List<string> lstResourceEquip = new List<string>();
      List<appNetElm_ShopList.DataItem> lstItemData
        = new List<appNetElm_ShopList.DataItem>();
      // The product's item list is copied into a new list, and the loop walks that copy.
      lstItemData.AddRange(m_Product.data.item_list);
      foreach(appNetElm_ShopList.DataItem itemData in lstItemData) {
          
        // Entries with type 4 are looked up as recipes, and their GainItem name goes to the equip
        // pack; all other types are looked up as items, and their icon name goes to the item pack.
        // An id found in neither table adds no name. The ".png" suffix forms the file name inside
        // the pack.
        if (itemData.type == 4)
        {
          appRecipeParam.RecipeData Recipe
            = appRecipeParam.GetRecipeData(itemData.item_id);
          if (Recipe != null)
          {
            lstResourceEquip.Add(Recipe.GainItem + ".png");
          }
        }
        else
        {
          appItemParam.ItemData Item
            = appItemParam.GetItemData(itemData.item_id);
          if(Item != null) {
            lstResourceItem.Add(Item.GetIconName() + ".png");
          }
        }
      }

      // A pack is requested only when at least one name was collected for it, so its request field
      // otherwise stays null.
      if(lstResourceItem.Count > 0) {
        m_RequestPackItem = appResources.instance.LoadCommonPack(
          "Common2/GUI/Item.pack",
          lstResourceItem.ToArray(),
          null,
          false);
      }

      if(lstResourceEquip.Count > 0)
      {
        m_RequestPackEquip = appResources.instance.LoadCommonPack(
          "Common2/GUI/Equip.pack",
          lstResourceEquip.ToArray(),
          null,
          false);
      }
    }
  }

  /// <summary>
  /// 読み込みステート実行中処理.
  /// </summary>
  /// <param name="state">親ステート.</param>
  protected override void StateLoad_Main( sysStateMachine state ) {

    // Loading ends only when the loader is done and each pack is either not requested or no longer
    // busy. For example, if only the item pack was requested and it is still busy, the state
    // waits.
    if(loader.IsLoaded()) {
      if(m_RequestPackItem == null || !m_RequestPackItem.isBusy) {
        if(m_RequestPackEquip == null || !m_RequestPackEquip.isBusy) {
          state.RequestState("idle");
        }
      }
    }
  }

  /// <summary>
  /// 読み込みステート終了時処理.
  /// </summary>
  /// <param name="state">親ステート.</param>
  protected override void StateLoad_End( sysStateMachine state ) {

    sysLoader.RequestInfo info;
    UnityEngine.Object resource;
    // The "Window" key must match the key used in StateLoad_Begin.
    info = loader.GetRequestInfo("Window");
    if(info != null) {
      resource = info.asset as UnityEngine.Object;
      if(resource != null) {
        // プレハブレスポンス取得.
        m_ObjPanel = OP13Util.InstantiateUIObject(resource);
        if (m_ObjPanel != null) {
          // The scale is saved before AddMainAnchor and restored afterward, so the panel keeps its
          // instantiated scale whatever the attach step does to it.
          Vector3 vecResize = m_ObjPanel.transform.localScale;
          this.AddMainAnchor(m_ObjPanel);
          m_ObjPanel.transform.localScale = vecResize;
        }
        loader.RemoveRequestInfo(info);
      }
    }

    // 持っている個数が上限に達しているかどうか
    bool bHaveMax = false;
    int nHaveCount = appUserParam.current.GetItemNum(m_Product.item_id);
    // A held count equal to HAVE_MAX_ITEM already counts as the limit. Because this flag is tested
    // before m_CanNotBuy, it decides the layout whenever it is set.
    if(nHaveCount >= appUserParam.HAVE_MAX_ITEM) {
      bHaveMax = true;
    }
    
    if (m_ObjPanel != null) {
      string strPath = string.Empty;
      GameObject objInfo = null;

      // 確認文    
      if(bHaveMax) {
        // 上限に達していたら

        // 上限に達していた
        strPath = "Anchor_Center/window/text_Confirmation";
        // In the held-at-limit layout, the confirmation block is hidden and the shortage label is
        // reused to show the "max" message.
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if(objInfo != null && objInfo.activeSelf) {
          objInfo.SetActive(false);
        }

        // 足りません
        strPath = "Anchor_Center/window/text_Shortage/Label";
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if (objInfo != null) {
          UILabel uiLabel = objInfo.GetComponent<UILabel>();
          if (uiLabel != null) {
            uiLabel.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Star", "max");
          }
        }

      } else if(!m_CanNotBuy) {

        appItemParam.ItemData Item = null;
        appRecipeParam.RecipeData Recipe = null;
        // The product id is tried as an item first, and as a recipe only when no item matches. An
        // id present in both tables is therefore shown as an item.
        Item = appItemParam.GetItemData(m_Product.item_id);
        if (Item == null)
        {
          Recipe = appRecipeParam.GetRecipeData(m_Product.item_id);
        }

        // アイテム名
        strPath = "Anchor_Center/window/text_Confirmation/Label_ItemName";
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if (objInfo != null)
        {
          UILabel uiLabel = objInfo.GetComponent<UILabel>();
          if (uiLabel != null)
          {
            if (Item != null)
            {
              uiLabel.text = Item.GetName();
            }
            else if (Recipe != null)
            {
              uiLabel.text = Recipe.GetName();
            }
          }
        }

        // スター Xマイ
        strPath = "Anchor_Center/window/text_Confirmation/Label_StarNum1";
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if (objInfo != null) {
          UILabel uiLabel = objInfo.GetComponent<UILabel>();
          if (uiLabel != null) {
            // The label reads the "need" message, a space, then the price. With a price of 50 it
            // becomes "<need text> 50".
            uiLabel.text =
              this.GetUIMessageFromMessageParam("Panel_Shop", "Star", "need") +
              " " + m_Product.price;
          }
        }
        
        // なけなし Xマイ
        strPath = "Anchor_Center/window/text_Confirmation/Label_StarNum2";
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if (objInfo != null) {
          UILabel uiLabel = objInfo.GetComponent<UILabel>();
          if (uiLabel != null) {
            // The star balance is read once, when loading ends, and is not refreshed while the
            // popup stays open.
            uiLabel.text =
              this.GetUIMessageFromMessageParam("Panel_Shop", "Star", "have") +
              " " + appUserParam.current.Star;
          }
        }

        // 文章
        strPath = "Anchor_Center/window/text_Confirmation/Label_Notice";
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if (objInfo != null) {
          UILabel uiLabel = objInfo.GetComponent<UILabel>();
          if (uiLabel != null) {
            uiLabel.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Star", "conf");
          }
        }

        // アイテム画像
        strPath = "Anchor_Center/window/text_Confirmation/Icon";
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if (objInfo != null) {
          UITexture uiTexture = objInfo.GetComponent<UITexture>();
          if (uiTexture != null) {
            sysResources.PackObject packObject = null;

            // An item icon comes from the item pack and a recipe icon from the equip pack. If the
            // matching pack was not requested or holds no such texture, the prefab's texture
            // stays.
            if (Item != null && m_RequestPackItem != null)
            {
              packObject = m_RequestPackItem.LoadPackObject(
                 Item.GetIconName() + ".png",
                  typeof(Texture2D),
                  false);
              if (packObject != null)
              {
                uiTexture.mainTexture = packObject.texture;
              }
            }
            else if (Recipe != null && m_RequestPackEquip != null)
            {
              packObject = m_RequestPackEquip.LoadPackObject(
                  Recipe.GainItem + ".png",
                 typeof(Texture2D),
                  false);
              if (packObject != null)
              {
                uiTexture.mainTexture = packObject.texture;
              }
            }
          }
        }

        // レアリティ枠
        strPath = "Anchor_Center/window/text_Confirmation/Item_frame";
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if (objInfo != null) {
          // チップがあれば枠表示
          if (Item != null && Item.isMaterial) {
            if(!objInfo.activeSelf) {
              objInfo.SetActive(true);
            }

            // 枠スプライト
            UISprite uiSprite = objInfo.GetComponent<UISprite>();
            if (uiSprite != null) {
              switch (Item.GetRarity()) {
              case appItemParam.ItemData.Rarity.NORMAL:
                uiSprite.spriteName = "Item_Frame_N";
                break;
              case appItemParam.ItemData.Rarity.RARE:
                uiSprite.spriteName = "Item_Frame_R";
                break;
              case appItemParam.ItemData.Rarity.SUPERRARE:
                uiSprite.spriteName = "Item_Frame_SR";
                break;
              }
            }

          } else {
            if (objInfo.activeSelf) {
              objInfo.SetActive(false);
            }
          }
        }

        // 不足
        strPath = "Anchor_Center/window/text_Shortage";
        // The purchasable layout hides the shortage block, so only the confirmation block is
        // visible.
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if (objInfo != null && objInfo.activeSelf) {
          objInfo.SetActive(false);
        }

      } else {
        // 購入できない

        // 確認文非表示
        strPath = "Anchor_Center/window/text_Confirmation";
        // In the not-buyable layout, the confirmation block is hidden and the shortage label shows
        // the "canNotBuy" message.
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if (objInfo != null && objInfo.activeSelf) {
          objInfo.SetActive(false);
        }

        // 足りません
        strPath = "Anchor_Center/window/text_Shortage/Label";
        objInfo = this.FindObject(m_ObjPanel, strPath);
        if (objInfo != null) {
          UILabel uiLabel = objInfo.GetComponent<UILabel>();
          if (uiLabel != null) {
            uiLabel.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Star", "canNotBuy");
          }
        }
      }

      // 閉じるボタン
      strPath = "Anchor_Center/window/ButtonOne";
      objInfo = this.FindObject(m_ObjPanel, strPath);
      if (objInfo != null) {
        // The single close button appears only in the held-at-limit and not-buyable layouts; its
        // btn_close child is linked to RETURN.
        if(bHaveMax || m_CanNotBuy) {
          if(!objInfo.activeSelf) {
            objInfo.SetActive(true);
          }

          strPath = "Anchor_Center/window/ButtonOne/btn_close";
          this.SetViewButtonMessage(m_ObjPanel, "RETURN", strPath);
        } else {
          if (objInfo.activeSelf) {
            objInfo.SetActive(false);
          }
        }
      }

      // 購入ボタン
      strPath = "Anchor_Center/window/ButtonDouble";
      objInfo = this.FindObject(m_ObjPanel, strPath);
      if (objInfo != null) {
        // The two-button group appears only in the purchasable layout, so exactly one of the two
        // button groups is visible. btn_Buy is linked to NEXT and btn_Stop to RETURN.
        if(bHaveMax || m_CanNotBuy) {
          if (objInfo.activeSelf) {
            objInfo.SetActive(false);
          }
        } else {
          if(!objInfo.activeSelf) {
            objInfo.SetActive(true);
          }
          
          // 購入ボタン
          strPath = "Anchor_Center/window/ButtonDouble/btn_Buy";
          this.SetViewButtonMessage(m_ObjPanel, "NEXT", strPath);
          // とりやめボタン
          strPath = "Anchor_Center/window/ButtonDouble/btn_Stop";
          this.SetViewButtonMessage(m_ObjPanel, "RETURN", strPath);
        }
      }
    }
  }

  /// <summary>
  /// オープンステートの開始時処理.
  /// </summary>
  /// <param name="state">親ステート.</param>
  protected override void StateOpen_Begin( sysStateMachine state ) {
    // The panel is shown immediately, without a fade, and StateOpen_Main moves straight on to the
    // main state.
    m_ObjPanel.SetActive(true);
  }

  /// <summary>
  /// オープンステートのメイン処理.
  /// </summary>
  /// <param name="state">親ステート.</param>
  protected override void StateOpen_Main( sysStateMachine state ) {
    state.RequestState("main");
  }

  /// <summary>
  /// オープンステートの終了時処理.
  /// </summary>
  /// <param name="state">親ステート.</param>
  protected override void StateOpen_End( sysStateMachine state ) {
    // m_OpenEnd tells the base view that opening has finished.
    m_OpenEnd = true;
  }

  /// <summary>
  /// クローズステートの開始時処理.
  /// </summary>
  /// <param name="state">親ステート.</param>
  protected override void StateClose_Begin( sysStateMachine state ) {
  }

  /// <summary>
  /// クローズステートの実行中処理.
  /// </summary>
  /// <param name="state">親ステート.</param>
  protected override void StateClose_Main( sysStateMachine state ) {

    // 待機ステートへ移行.
    state.RequestState("idle");
  }

  /// <summary>
  /// クローズステートの終了時処理.
  /// </summary>
  /// <param name="state">親ステート.</param>
  protected override void StateClose_End( sysStateMachine state ) {
    // Closing completes at once, because StateClose_Main requests idle on its first step. The
    // panel is then deactivated.
    m_CloseEnd = true;

    // パネル非表示.
    if (m_ObjPanel != null && m_ObjPanel.activeSelf) {
      m_ObjPanel.SetActive(false);
    }
  }
}
