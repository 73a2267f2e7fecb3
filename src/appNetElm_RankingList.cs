/*
 * Fetches weekly ranking data from /api/ranking/list with no parameters. OnParseResponse parses
 * the reply into Response, which holds an optional container ID, an end date and two DataRanking
 * blocks, one for total mileage and one for high score. Each block combines the player's own rank,
 * a higher_order list, the neighbouring ranks and the reward tiers. RankingList returns the stored
 * Response or null.
 */
using System;

public class appNetElm_RankingList : appNetworkElement
{

    public appNetElm_RankingList()
    {
        SetParamDefault(string.Empty);
    }

    protected override string ApiName { get { return "/api/ranking/list"; } }

    /// <summary>
    /// Returns exactly what GetResponse yields, so a null from it passes through unchanged.
    /// </summary>
    public Response RankingList
    {
        get
        {
            Response response = GetResponse<Response>();
            if (response != null)
            {
                return response;
            }

            return null;
        }
    }

    public class Response
    {
        /// <summary>
        /// Nullable, so it starts as null rather than 0 when no value is assigned.
        /// </summary>
        public int? container_id;//コンテナID
        public DataRanking ranking_weekly_total_mileage;
        public DataRanking ranking_weekly_high_score;
        /// <summary>
        /// Starts at DateTime.MinValue unless the parser assigns a date.
        /// </summary>
        public DateTime end_date = DateTime.MinValue;		    //ランキング終了日時
    }

    public class DataRanker
    {
        public int rank;//順位
        public string nickname;//ニックネーム
        public int total_mileage;//総走行距離
        public int high_score;//最高記録
        public string facebook_id;//フェイスブックIDを64bitにしたもの
    }

    public class DataItem
    {
        public int type;
        public string item_id;
        public int num;
    }

    public class DataReward
    {
        /// <summary>
        /// A reward tier spans ranks from start_rank to end_rank; end_rank is nullable and starts
        /// as null.
        /// </summary>
        public int start_rank;//対象順位から
        public int? end_rank;//対象順位まで
        public int get_star;//獲得スター数
        public int candy;//キャンディー
        public DataItem[] item_list; //アイテムリスト
    }

    public class DataMyRank
    {
        public int rank;//順位
        public int high_score;//最高記録
        public int total_mileage;//総走行距離
    }
    public class DataRanking
    {
        public DataMyRank my_rank;//自分ランク
        public DataRanker[] higher_order;//上位3位
        public DataRanker[] near_rank;//自分の前後
        public DataReward[] reward;//ランキング報酬
    }




    public override bool OnParseResponse()
    {
        if (!base.OnParseResponse())
        {
            return false;
        }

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
