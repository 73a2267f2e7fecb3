/*
 * Fetches the shop contents from /api/shop/list with no parameters. Response carries the shop and
 * first-billing flags, a sale deadline and three string-keyed dictionaries: billing products,
 * ticket info and star-shop products, the last built from DataItem lists. The public constants
 * give type codes to compare against parsed values. OnParseResponse appends the parsed Response
 * after the base check, or sets UNKNOWN_RESPONSE when parsing gives null.
 */
using System.Collections.Generic;

public class appNetElm_ShopList : appNetworkElement
{
    /// <summary>
    /// These codes start at 0, while the API codes below start at 1, so the two sets do not line
    /// up. An item is TypeItem 0 here but StarShopTypeItem 1 or TicketInfoTypeItem 1 in the API
    /// set.
    /// </summary>
    public const int TypeItem = 0;
    public const int TypeRecipe = 1;
    public const int TypeTicket = 2;
    public const int TypeStarShopItem = 3;
    public const int TypeStarShopRecipe = 4;
    //ここからAPI
    public const int TicketInfoTypeItem = 1;
    public const int TicketInfoTypeRecipe = 2;
    public const int StarShopTypeItem = 1;
    public const int StarShopTypeRecipe = 2;


    public class DataItem
    {
        public int type; //アイテムタイプ
        public string item_id; //アイテムID
        public int num;	//購入数
        public int gain_num;	//定価の個数
    }

    public class DataProduct
    {
        public DataItem[] item_list; //プロダクトアイテムリスト
        public string product_id;  //プロダクトID
        public int sale_flag;       //セール中かどうか
        public long time_limit; //時間限定かどうか
    }

    public class DataStarProduct
    {
        /// <summary>
        /// Identifies the offer; appNetElm_StarPurchase sends a field with the same name.
        /// </summary>
        public int star_sale_id; //スターショップのセールID
        public int need_star; //使用スター
        public DataItem[] item_list;  //アイテムリック
    }

    public class Response
    {
        public int shop_flag;	//ショップ開放フラグ
        public int first_billing_flag;	//初回課金割引フラグ
        public Dictionary<string, DataProduct> shop_list;		 //購入アイテムリスト
        public int sale_time_limit;	//セール終了日時
        public Dictionary<string, DataTicketInfo> ticket_list;		    //チケットリスト
        public Dictionary<string, DataStarProduct> star_shop_list;		    //スターショップリック
    }

    public appNetElm_ShopList()
    {
        SetParamDefault(string.Empty);
    }

    protected override string ApiName { get { return "/api/shop/list"; } }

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
