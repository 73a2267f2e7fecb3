// Stand-in for the game's Android native bridge CallAndroidPlugins (device facts, date conversion,
// the inline web view). Plain: answers come from this machine; the Android and backup ids come from
// one GUID made on first use and saved in PlayerPrefs; the web view is only logged.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using UnityEngine;

public static class CallAndroidPlugins
{
	const string DEVICE_GUID_KEY = "CallAndroidPlugins.DeviceGuid";
	// Server times are Japan Standard Time.
	static readonly TimeSpan JST_OFFSET = TimeSpan.FromHours(9);

	static string DeviceGuid()
	{
		string guid = PlayerPrefs.GetString(DEVICE_GUID_KEY, string.Empty);
		if (string.IsNullOrEmpty(guid))
		{
			guid = Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString(DEVICE_GUID_KEY, guid);
			PlayerPrefs.Save();
		}
		return guid;
	}

	public static string getAndroidId()
	{
		return DeviceGuid().Substring(0, 16);
	}

	public static string getBackupId()
	{
		return DeviceGuid();
	}

	public static string getSdkVersion()
	{
		return Environment.OSVersion.Version.ToString();
	}

	public static string getDeviceModel()
	{
		return RuntimeInformation.OSDescription.Trim();
	}

	// The version Utilitys.GetBundleVersion names as the game's own.
	public static string getBundleVersion()
	{
		return "1.0.4";
	}

	// e.g. "en_US" (Android's form); "en_US" when this machine names no culture.
	public static string getLocaleCode()
	{
		string name = CultureInfo.CurrentCulture.Name;
		return string.IsNullOrEmpty(name) ? "en_US" : name.Replace('-', '_');
	}

	public static string getLanguageCode()
	{
		string code = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
		return code == "iv" ? "en" : code;
	}

	// From Japan Standard Time to this machine's time.
	public static DateTime getLocaleDateTime(DateTime date)
	{
		DateTime utc = Shift(date, -JST_OFFSET);
		return Shift(utc, TimeZoneInfo.Local.GetUtcOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)));
	}

	// From this machine's time to Japan Standard Time.
	public static DateTime getJstDateTime(DateTime date)
	{
		return Shift(Shift(date, -TimeZoneInfo.Local.GetUtcOffset(date)), JST_OFFSET);
	}

	// A date at the ends of the calendar (MinValue, MaxValue) stays as it is.
	static DateTime Shift(DateTime date, TimeSpan by)
	{
		try
		{
			return date.Add(by);
		}
		catch (ArgumentOutOfRangeException)
		{
			return date;
		}
	}

	// The date as text in this machine's short date and time form.
	public static string getLocaleDateTimeFomat(DateTime date)
	{
		return date.ToString("g", CultureInfo.CurrentCulture);
	}

	public static bool isRoot()
	{
		return false;
	}

	public static void inlineWebViewShow(string url, int left, int top, int right, int bottom)
	{
		Debug.Log("WebView show: " + url + " (" + left + ", " + top + ", " + right + ", " + bottom + ")");
	}

	public static void closeWebView()
	{
		Debug.Log("WebView close");
	}
}
