/*
 * Static helpers that return device, locale and app information, mostly by forwarding to
 * CallAndroidPlugins. The platform name is the fixed string "android". The starting value set
 * before each plugin call is overwritten, so callers get whatever the plugin returns.
 * GetPackageName and IsInstalled return fixed values without calling the plugin, and GetUUID reads
 * from OP13PlayerPrefs.
 */
using System;
using UnityEngine;

public class Utilitys
{
    public static string GetUUID()
    {
        return OP13PlayerPrefs.Instance.GetUUID();
    }

    public static string GetBackupID()
    {
        string id = string.Empty;

        id = CallAndroidPlugins.getBackupId();

        return id;
    }

    public static string GetPlatformUserID()
    {
        string id = string.Empty;

        id = CallAndroidPlugins.getAndroidId();

        return id;
    }

    public static string GetPlatform()
    {
        return "android";
    }

    public static string GetPlatformVersion()
    {
        string version = string.Empty;

        version = CallAndroidPlugins.getSdkVersion();

        return version;
    }

    public static string GetPackageName()
    {
        return string.Empty;
    }

    public static string GetDeviceModel()
    {
        string model = string.Empty;

        model = CallAndroidPlugins.getDeviceModel();

        return model;
    }

    public static string GetBundleVersion()
    {
		string version = "1.0.4";
		// The value returned is the plugin's; the literal above is always overwritten.
		version = CallAndroidPlugins.getBundleVersion ();

		return version;
    }

	public static DateTime ConvertLocaleDateTime(DateTime date)
	{
		DateTime localDate = date;
		// The plugin's result replaces the input date, so the conversion depends entirely on
		// CallAndroidPlugins.
		localDate = CallAndroidPlugins.getLocaleDateTime (date);

		return localDate;
	}

	public static DateTime ConvertJstDateTime(DateTime date)
	{
		DateTime jstDate = date;
		jstDate = CallAndroidPlugins.getJstDateTime (date);

		return jstDate;
	}

	public static string GetLocaleDateTimeFormat(DateTime date)
	{
		string format = string.Empty;

		format = CallAndroidPlugins.getLocaleDateTimeFomat (date);

		return format;
	}

	public static string GetLocaleCode()
	{
		string localeCode = string.Empty;

		localeCode = CallAndroidPlugins.getLocaleCode();

		return localeCode;
	}

	public static string GetLanguageCode()
	{
		string languageCode = string.Empty;

		languageCode = CallAndroidPlugins.getLanguageCode();

		return languageCode;
	}

	public static bool IsExceptionalDevice(string[] schemes)
	{
		bool isException = false;

		// The result comes only from the plugin's isRoot check; the schemes array is not read.
		isException = CallAndroidPlugins.isRoot();

		return isException;
	}

    public static bool IsInstalled(string[] values)
    {
        bool isInstalled = false;

        return isInstalled;
    }
}
