using UnityEngine;

/// <summary>
/// 全て大文字
/// </summary>
public static class Consts
{
    public static readonly string URL_FAQ = "http://faq.example/contact/faq_list/1667";
    public static readonly string URL_TERMS = "http://legal.example/terms/";
    public static readonly string URL_PRIVACY = "http://legal.example/privacy/";
    

    public const com.adjust.sdk.AdjustUtil.LogLevel ADJUST_LOG_LEVEL = com.adjust.sdk.AdjustUtil.LogLevel.Info;
    public const com.adjust.sdk.AdjustUtil.AdjustEnvironment ADJUST_ENVIROMENT = com.adjust.sdk.AdjustUtil.AdjustEnvironment.Production;

#if UNITY_IPHONE
        public static readonly byte[] PAYMENT_BYTES = new byte[]{ 0x00 };
#elif UNITY_ANDROID
    public static readonly byte[] PAYMENT_BYTES = new byte[]{ 0x00 };
#endif

    public static readonly string ADJUST_APP_TOKEN = "YOUR_ADJUST_APP_TOKEN";
    public static readonly string ADJUST_EV_TUTORIAL = "YOUR_TUTORIAL_EVENT_TOKEN";
    public static readonly string ADJUST_EV_BILLING = "YOUR_BILLING_EVENT_TOKEN";
}
