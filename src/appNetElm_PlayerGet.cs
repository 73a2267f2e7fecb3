/*
 * Fetches the player's full status from /api/player/get with no parameters. Before it sets the
 * empty parameter, the constructor may flag the device through OP13PlayerPrefs when a model check
 * matches its exception list. OnParseResponse first lets the base class validate the reply. It
 * then parses the success text into Response, a large snapshot of currencies, statuses, records,
 * inventories, tutorials, missions, tickets and ranking results, and appends it to m_Responses. A
 * null parse sets UNKNOWN_RESPONSE and returns false.
 */
using System;
using System.Collections.Generic;

public class appNetElm_PlayerGet : appNetworkElement
{
    public appNetElm_PlayerGet()
    {
        // The check is skipped when the prefs singleton does not exist yet or already reports the
        // device as excepted. EnableExceptDevice is therefore reached only from a state where
        // IsExceptDevice is false.
        if (OP13PlayerPrefs.Instance != null && !OP13PlayerPrefs.Instance.IsExceptDevice)
        {
            // The exception list passed to Utilitys.IsExceptionalDevice has a single entry; more
            // model strings would be added to this array.
            string[] exceptModel = new string[] { "cydia" };
            if (Utilitys.IsExceptionalDevice(exceptModel))
            {
                OP13PlayerPrefs.Instance.EnableExceptDevice();
            }
        }

        SetParamDefault(string.Empty);
    }

    protected override string ApiName { get { return "/api/player/get"; } }

    /// <summary>
    /// ステータスを取得.
    /// </summary>
    /// <returns> パラメータ. </returns>
    /// <returns> ステータス. </returns>
    public class Response
    {
        /// <summary>
        /// Both hash strings and nickname start as string.Empty, so they hold an empty string
        /// rather than null unless the parser assigns them.
        /// </summary>
        public string return_hash_island = string.Empty;
        public string return_hash_free = string.Empty;
        public int intin_dates;  //ログイン日数（過去ログ用です。ログにくっつけて保存しておき、まとめログの際に過去のアイテム配布を決定するのに使われていたため。いまはサーバー側で使っていない）
        public long public_id;	//			公開ID 20160107～ public_idから本IDに変更
        public string nickname = string.Empty;//				名前
        public int candy; //				うに
        public int star;//保有キャンディー
        public int facebook_status; //	フェイスブックステータス
        public int stamina_status; //			スタミナステータス
        public int stamina_send_status; //　スタミナ受け取りステータス
        public int stamina_begging_status; //　スタミナ貰うお願いステータス
        public int invitation_status; //		招待ステータス
        public int invitation_popup_status; //　招待ポップアップ描画ステータス
        public int ranking_status;//ランキングステータス（0:初期状態、1:ランキング参加済み、2:ランキングボーナス配布タイミング、3:ランクボーナス配布済み
        public appNetworkElement.DataStamina stamina_info; //			スタミナ
        public Dictionary<string, appNetworkElement.DataIslandAreaRecord> island_record_list;//島記録リスト
        public appNetworkElement.DataFreeRunRecord free_record;//フリーランベストスコア
        public appNetworkElement.DataEquipped equipment;//装備中アイテム

        public Dictionary<string, appNetworkElement.DataChara> chara_list;//仲間リスト
        public Dictionary<string, appNetworkElement.DataItemCount> item_list; //		所持アイテムリスト
        public Dictionary<string, appNetworkElement.DataRecipes> recipes_list; //			レシピリスト
        public Dictionary<string, appNetworkElement.DataEquipment> equipment_list;					//武器リスト
        /// <summary>
        /// The values use the DataTutorial type nested below, which appNetElm_TutorialSet also
        /// reuses for its own response.
        /// </summary>
        public Dictionary<string, DataTutorial> tutorial_list;//チュートリアルリスト
        public Dictionary<string, appNetworkElement.DataMission> mission_list;//	ミッションリスト
        public appNetworkElement.DataPresent[] present_list; //			プレゼントリスト
        public int sale_time_limit; //	時間限定セール
        public Dictionary<string, appNetworkElement.DataTicket> ticket_list; //				チケットリスト
        public string[] stamina_send_list; //					スタミナ送信リスト
        public Dictionary<string, appNetworkElement.DataTicketInfo> ticket_info;//チケット販売情報
        public Dictionary<string, appNetworkElement.DataTicketBonus> ticket_bonus;//チケットランキング報酬リスト
        /// <summary>
        /// Holds one DataRanking per weekly ranking, total mileage and high score, each with a
        /// rank, star and candy rewards and an item array.
        /// </summary>
        public DataRankingResult ranking_result_info;//ランキング結果情報
    }

    public class DataTutorial
    {
        public int step;//完了したチュートリアルを表す番号
        /// <summary>
        /// Starts at DateTime.MinValue and keeps that value unless the parser assigns a date.
        /// </summary>
        public DateTime in_date = DateTime.MinValue;		    //入手日時
    }
    public class DataRankingItem
    {
        public string item_id;//アイテムデータのid
        public int num;//個数
    }
    public class DataRanking
    {
        public int rank;//順位
        public int star;//報酬スター
        public int candy;//報酬キャンディー
        public DataRankingItem[] item;
    }
    public class DataRankingResult
    {
        public DataRanking ranking_weekly_total_mileage;//ランキング順位
        public DataRanking ranking_weekly_high_score;//ランキング順位
    }



    public override bool OnParseResponse()
    {
        if (!base.OnParseResponse())
        {
            return false;
        }


        // Reached only after the base check succeeds; ResultSuccess is the text being parsed.
        Response response = ParseResponse<Response>(ResultSuccess);
        if (response == null)
        {
            ResultError = UNKNOWN_RESPONSE;
            return false;
        }

        m_Responses.Add(response);
        return true;
    }

}
