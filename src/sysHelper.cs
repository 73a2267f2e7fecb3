/*
 * Static helpers for a Unity project: finding objects and components, trimming and chunking
 * strings for log output, loading resources, creating folders, storing encrypted strings in
 * PlayerPrefs through sysCipher, computing MD5 and XOR checksums, and an immediate-mode GUI layer
 * that maps a fixed design resolution onto the real screen. GUIScreen_Begin must run before the
 * GUIScreen_ drawing helpers. It fills the two static size fields that GUIScreenToScreen and
 * GUIScreenToMainScreen read. Until then both sizes are zero and the coordinate divisions give
 * non-finite results. Each drawing helper converts its top-left and bottom-right corners
 * separately and builds the Rect from their difference.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// System helper.
/// </summary>
public static class sysHelper
{
    public static readonly int LOG_TEXT_MAX_LENGTH = 500;
    /// <summary>
    /// Fitted design size that GUIScreen_Begin stretches to the screen's aspect ratio; it is the
    /// divisor when design units become pixels.
    /// </summary>
    private static Vector2 m_GUIScreen = Vector2.zero;
    /// <summary>
    /// Design size exactly as passed to GUIScreen_Begin; the gap between it and m_GUIScreen centres
    /// the design area.
    /// </summary>
    private static Vector2 m_GUIScreenFix = Vector2.zero;

    /// <summary>
    /// Find the child.
    /// </summary>
    public static GameObject FindChild(GameObject obj, string name)
    {
        Transform child = obj.transform.FindChild(name);
        if (child != null)
        {
            return child.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Find the child by the parent's name.
    /// </summary>
    public static GameObject FindChild(string objName, string name)
    {
        // GameObject.Find only sees active objects, so an inactive or missing parent gives null
        // before any child lookup.
        GameObject obj = GameObject.Find(objName);
        if (obj != null)
        {
            Transform child = obj.transform.FindChild(name);
            if (child != null)
            {
                return child.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Find the component.
    /// </summary>
    public static T FindComponent<T>() where T : Component
    {
        // Returns the first loaded active instance of T Unity finds, or null when there is none.
        return Object.FindObjectOfType(typeof(T)) as T;
    }

    /// <summary>
    /// Find the component on the object.
    /// </summary>
    public static T FindComponent<T>(GameObject obj) where T : Component
    {
        return obj.GetComponent<T>();
    }

    /// <summary>
    /// Find the component in child.
    /// </summary>
    public static T FindComponentInChildren<T>(GameObject obj) where T : Component
    {
        return obj.GetComponentInChildren<T>();
    }

    /// <summary>
    /// Find the component in child by name.
    /// </summary>
    public static T FindComponentInChildren<T>(GameObject obj, string name) where T : Component
    {
        // GetComponentsInChildren also includes obj itself and, by default, skips inactive
        // children. The first component whose GameObject name equals name wins, in array order; no
        // match gives null.
        T[] components = obj.GetComponentsInChildren<T>();
        if (components != null)
        {
            for (int i = 0; i < components.Length; i++)
            {
                if (components[i].name == name)
                {
                    return components[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 文字列をrm以降削除.
    /// </summary>
    public static string GetStringRemove(string str, string rm)
    {
        // Cuts at the first match of rm, dropping rm and everything after it: "abc.def" with ".d"
        // gives "abc". If rm is absent the input comes back unchanged.
        int pos = str.IndexOf(rm);
        if (pos != -1)
        {
            return str.Remove(pos);
        }
        return str;
    }

    /// <summary>
    /// 文字列をstart_char以降、end_chrまで取得する.
    /// </summary>
    public static string GetStringPickup(string str, char st, char ed)
    {
        // Uses the first occurrence of each character, so "a[bc]d" with '[' and ']' gives
        // positions 1 and 4 and returns "bc". The end character must come after the start
        // character; otherwise the length is negative and Substring throws. If either character is
        // missing, the result is empty.
        int st_pos = str.IndexOf(st);
        int ed_pos = str.IndexOf(ed);

        if ((st_pos != -1) && (ed_pos != -1))
        {
            return str.Substring(st_pos + 1, (ed_pos - st_pos - 1));
        }
        return string.Empty;
    }

    /// <summary>
    /// リサイズして格納する.
    /// </summary>
    public static string[] ResizeForLogTextArray(string str)
    {
        bool end_flg = false;
        List<string> strList = new List<string>();
        // Splits the text into chunks of LOG_TEXT_MAX_LENGTH characters: 1200 characters give 500,
        // 500 and 200. A chunk is only marked last when the remainder is strictly shorter than the
        // limit. So an exact multiple, such as 1000 characters, gives 500, 500 and a trailing
        // empty string, and empty input gives one empty entry.
        do {
            // char数
            int length = LOG_TEXT_MAX_LENGTH;
            if (str.Length < LOG_TEXT_MAX_LENGTH)
            {
                length = str.Length;
                end_flg = true;
            }

            strList.Add(str.Substring(0, length));

            if (end_flg)
            {
                break;
            }

            str = str.Substring(length);

        } while (end_flg == false);

        return strList.ToArray();
    }


    /// <summary>
    /// 文字列のリサイズ.開始位置指定.
    /// </summary>
    public static string ResizeForLogText(string str, int startIndex)
    {
        // Only strings longer than the limit are cut, and startIndex plus the limit must stay
        // within the string or Substring throws.
        if (str.Length > LOG_TEXT_MAX_LENGTH)
        {
            return str.Substring(startIndex, LOG_TEXT_MAX_LENGTH);
        }
        return str;
    }

    /// <summary>
    /// 文字列のリサイズ.逆側から.
    /// </summary>
    public static string ResizeForLogTextInverse(string str)
    {
        // Starts the window so that it ends at the last character: 800 characters give index 300,
        // keeping the final 500. For shorter strings the index is negative, but ResizeForLogText
        // returns them whole before using it.
        var index = str.Length - LOG_TEXT_MAX_LENGTH;
        return ResizeForLogText(str, index);
    }

    /// <summary>
    /// 文字列のリサイズ.
    /// </summary>
    public static string ResizeForLogText(string str)
    {
        return ResizeForLogText(str, 0);
    }

    /// <summary>
    /// リソースの読み込み.
    /// </summary>
    public static Object LoadResource(string path, System.Type type)
    {
        // Resources.Load expects a path without an extension, so "Sprites/icon.png" becomes
        // "Sprites/icon".
        var resourcePath = System.IO.Path.GetDirectoryName(path) + "/" + System.IO.Path.GetFileNameWithoutExtension(path);
        return Resources.Load(resourcePath, type);
    }

    /// <summary>
    /// ディレクトリ作成.
    /// </summary>
    public static void MakeDirectory(string path)
    {
        path = System.IO.Path.GetDirectoryName(path);

        // Builds the folder chain one prefix at a time: "a/b/c/file.txt" gives folders "a/b/c",
        // split into a, b and c, and then "a/b" and "a/b/c" are checked and created. The first
        // segment is only used as a prefix and is never created. A leading '/' gives an empty
        // first segment, so the prefixes stay absolute.
        var splitDirectory = path.Split('/');
        var makeDirectory = string.Empty;

        for (var i = 1; i < splitDirectory.Length; i++)
        {
            makeDirectory += splitDirectory[i - 1];

            if (!System.IO.Directory.Exists(makeDirectory + "/" + splitDirectory[i]))
            {
                System.IO.Directory.CreateDirectory(makeDirectory + "/" + splitDirectory[i]);
            }
            makeDirectory += "/";
        }
    }

    /// <summary>
    /// 復号して読み込む.
    /// </summary>
    public static string PrefsCipherRead(sysCipher.SharedKey key, string prefKey)
    {
        // A missing key returns an empty string without building a cipher.
        if (PlayerPrefs.HasKey(prefKey) == false)
        {
            return string.Empty;
        }

        // Reads back the string that PrefsCipherWrite stores under prefKey, passing it through
        // sysCipher.DecryptRijndael with the given key. Reading therefore needs the same SharedKey
        // that was used to write.
        var cipher = new sysCipher();
        cipher.Key = key;

        var saveData = PlayerPrefs.GetString(prefKey);
        var readData = cipher.DecryptRijndael(saveData);
        return readData;
    }

    /// <summary>
    /// 暗号化して書き出す.
    /// </summary>
    public static void PrefsCipherWrite(sysCipher.SharedKey key, string prefKey, string data)
    {
        var cipher = new sysCipher();
        cipher.Key = key;

        var cipherData = cipher.EncryptRijndael(data);
        // PlayerPrefs holds the value in memory until PlayerPrefs.Save is called or the
        // application quits.
        PlayerPrefs.SetString(prefKey, cipherData);
    }



    /// <summary>
    /// 文字列を渡すと、MD5ハッシュを返す(文字列版).
    /// </summary>
    public static string CalcMd5(string srcStr, System.Text.Encoding enc)
    {
        var md5 = System.Security.Cryptography.MD5.Create();
        // The encoding decides which bytes are hashed, so the same text hashed as UTF-8 and as
        // UTF-16 gives different digests.
        var srcBytes = enc.GetBytes(srcStr);
        var md5Bytes = md5.ComputeHash(srcBytes);

        var result = new System.Text.StringBuilder();
        foreach (byte b in md5Bytes)
        {
            // "x2" writes each byte as two lowercase hex digits, so 0x0A becomes "0a" and the
            // 16-byte digest becomes 32 characters.
            result.Append(b.ToString("x2"));
        }
        return result.ToString();
    }

    /// <summary>
    /// バイト列を渡すと、MD5ハッシュを返す(バイト列版).
    /// </summary>
    public static string CalcMd5(byte[] srcBytes)
    {
        var md5 = System.Security.Cryptography.MD5.Create();
        var md5Bytes = md5.ComputeHash(srcBytes);

        var result = new System.Text.StringBuilder();
        foreach (byte b in md5Bytes)
        {
            result.Append(b.ToString("x2"));
        }
        return result.ToString();
    }

    /// <summary>
    /// チェックサムを計算する.
    /// </summary>
    public static byte CheckSum(string srcStr, System.Text.Encoding enc)
    {
        // XORs every byte, then XORs in the count of zero bytes, because zero bytes alone leave an
        // XOR unchanged. For bytes 0x41, 0x00 and 0x42 the XOR is 0x03 and the count is 1, giving
        // 0x02. In the default unchecked context the byte cast keeps only the low 8 bits of the
        // count, so 256 zeros add nothing.
        var strBytes = enc.GetBytes(srcStr);
        int fillCount = 0;
        byte checkSum = 0;
        for (int i = 0; i < strBytes.Length; i++)
        {
            if (strBytes[i] == 0)
            {
                fillCount++;
            }
            checkSum ^= strBytes[i];
        }
        checkSum ^= (byte)fillCount;
        return checkSum;
    }

    /// <summary>
    /// GUi.Skinの設定.
    /// </summary>
    public static void SetGUISkin(GUISkin guiskin)
    {
        GUI.skin = guiskin;
    }

    /// <summary>
    /// スクリーンサイズの横合わせ.
    /// </summary>
    public static Vector2 GUIScreen_SyncHorizontal(Vector2 screenSize)
    {
        // Keeps the height and widens the width to the screen aspect: a 960x640 design on a
        // 1920x1080 screen becomes about 1137.8x640.
        Vector2 fix = screenSize;
        float aspect = (float)Screen.width / (float)Screen.height;
        fix.x = screenSize.y * aspect;
        return fix;
    }

    /// <summary>
    /// スクリーンサイズの縦合わせ.
    /// </summary>
    public static Vector2 GUIScreen_SyncVertical(Vector2 screenSize)
    {
        // Keeps the width and sets the height from the screen aspect: 960 wide on 1920x1080 gives
        // 960x540.
        Vector2 fix = screenSize;
        float aspect = (float)Screen.height / (float)Screen.width;
        fix.y = screenSize.x * aspect;
        return fix;
    }

    /// <summary>
    /// GUI用スクリーンの開始
    /// </summary>
    public static void GUIScreen_Begin(float width, float height)
    {
        Vector2 screenSize = new Vector2(width, height);

        // 幅を基準に調整してみる
        Vector2 syncSize = GUIScreen_SyncVertical(screenSize);

        // 高さが合わないならば
        float heightDiff = (syncSize.y - height) * 0.5f;
        // Only the sign matters here. If fitting by width leaves less height than the design
        // needs, the size is fitted by height instead, so the fitted size always contains the
        // design area. In the 960x640 on 1920x1080 case, 540 is too short, so 1137.8x640 is used.
        if (heightDiff < 0)
        {
            // 高さを基準に調整
            syncSize = GUIScreen_SyncHorizontal(screenSize);
        }

        screenSize = syncSize;
        m_GUIScreenFix.x = width;
        m_GUIScreenFix.y = height;
        m_GUIScreen.x = screenSize.x;
        m_GUIScreen.y = screenSize.y;
    }

    /// <summary>
    /// GUI用スクリーンの終了
    /// </summary>
    public static void GUIScreen_End()
    {
    }


    /// <summary>
    /// GUI用スクリーン座標からスクリーン座標に変換する
    /// </summary>
    public static Vector2 GUIScreenToScreen(float x, float y)
    {
        // Half the surplus on each axis centres the design area: (1137.8 - 960) * 0.5 is about
        // 88.9 on x and 0 on y.
        float offsetX = (m_GUIScreen.x - m_GUIScreenFix.x) * 0.5f;
        float offsetY = (m_GUIScreen.y - m_GUIScreenFix.y) * 0.5f;

        return new Vector2(offsetX + x, offsetY + y);
    }

    /// <summary>
    /// GUI用スクリーン座標からメインスクリーン座標に変換する
    /// </summary>
    public static Vector2 GUIScreenToMainScreen(float x, float y)
    {
        Vector2 pos = GUIScreenToScreen(x, y);
        Vector2 mainScreenPos = Vector2.zero;
        // Scales the fitted size to pixels: 88.9 / 1137.8 * 1920 is 150, so design x 0 lands 150
        // pixels in, and on y 640 design units span all 1080 pixels.
        mainScreenPos.x = (pos.x / m_GUIScreen.x) * Screen.width;
        mainScreenPos.y = (pos.y / m_GUIScreen.y) * Screen.height;

        return mainScreenPos;
    }

    /// <summary>
    /// GUIのRectからボタンを作成する
    /// </summary>
    public static bool GUIScreen_Button(float x, float y, float w, float h, string label)
    {
        Vector2 leftUpPos = sysHelper.GUIScreenToMainScreen(x, y);
        Vector2 rightBottomPos = sysHelper.GUIScreenToMainScreen(x + w, y + h);

        // GUI.Button reports true only during the GUI event in which the button is clicked.
        if (GUI.Button(new Rect(leftUpPos.x, leftUpPos.y, rightBottomPos.x - leftUpPos.x, rightBottomPos.y - leftUpPos.y), label))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// GUIのRectからボックスを作成する
    /// </summary>
    public static void GUIScreen_Box(float x, float y, float w, float h, string label)
    {
        Vector2 leftUpPos = sysHelper.GUIScreenToMainScreen(x, y);
        Vector2 rightBottomPos = sysHelper.GUIScreenToMainScreen(x + w, y + h);

        GUI.Box(new Rect(leftUpPos.x, leftUpPos.y, rightBottomPos.x - leftUpPos.x, rightBottomPos.y - leftUpPos.y), label);
    }

    /// <summary>
    /// GUIのRectからボックスを作成する
    /// </summary>
    public static void GUIScreen_BoxRect(float left, float top, float right, float bottom, string label)
    {
        // Takes the edges directly instead of a position and size, so right and bottom are
        // converted as given.
        Vector2 leftUpPos = sysHelper.GUIScreenToMainScreen(left, top);
        Vector2 rightBottomPos = sysHelper.GUIScreenToMainScreen(right, bottom);

        GUI.Box(new Rect(leftUpPos.x, leftUpPos.y, rightBottomPos.x - leftUpPos.x, rightBottomPos.y - leftUpPos.y), label);
    }

    /// <summary>
    /// GUIのRectからラベルを作成する
    /// </summary>
    public static void GUIScreen_Label(float x, float y, float w, float h, string label)
    {
        Vector2 leftUpPos = sysHelper.GUIScreenToMainScreen(x, y);
        Vector2 rightBottomPos = sysHelper.GUIScreenToMainScreen(x + w, y + h);

        GUI.Label(new Rect(leftUpPos.x, leftUpPos.y, rightBottomPos.x - leftUpPos.x, rightBottomPos.y - leftUpPos.y), label);
    }

    /// <summary>
    /// GUIのRectからテキストフィールドを作成する
    /// </summary>
    public static void GUIScreen_TextField(float x, float y, float w, float h, string label)
    {
        Vector2 leftUpPos = sysHelper.GUIScreenToMainScreen(x, y);
        Vector2 rightBottomPos = sysHelper.GUIScreenToMainScreen(x + w, y + h);

        GUI.TextField(new Rect(leftUpPos.x, leftUpPos.y, rightBottomPos.x - leftUpPos.x, rightBottomPos.y - leftUpPos.y), label);
    }
    
    /// <summary>
    /// GUIのRectからテキストフィールドを作成する
    /// </summary>
    public static void GUIScreen_TextFieldRect(float left, float top, float right, float bottom, string label)
    {
        Vector2 leftUpPos = sysHelper.GUIScreenToMainScreen(left, top);
        Vector2 rightBottomPos = sysHelper.GUIScreenToMainScreen(right, bottom);

        GUI.TextField(new Rect(leftUpPos.x, leftUpPos.y, rightBottomPos.x - leftUpPos.x, rightBottomPos.y - leftUpPos.y), label);
    }
    
    /// <summary>
    /// GUIのRectからスクロールビュー作成する
    /// </summary>
    public static Vector2 GUIScreen_BeginScrollView(float x, float y, float w, float h, Vector2 v, float mx, float my, float mw, float mh)
    {
        Vector2 leftUpPos = sysHelper.GUIScreenToMainScreen(x, y);
        Vector2 rightBottomPos = sysHelper.GUIScreenToMainScreen(x + w, y + h);

        // The content rect goes through the same design-to-pixel mapping as the visible rect. The
        // scroll position v is passed and returned in pixels, so the caller keeps the returned
        // value for the next frame and closes the view with GUIScreen_EndScrollView.
        Vector2 innerStartPos = sysHelper.GUIScreenToMainScreen(mx, my);
        Vector2 innerEndPos = sysHelper.GUIScreenToMainScreen(mx + mw, my + mh);

        return GUI.BeginScrollView(new Rect(leftUpPos.x, leftUpPos.y, rightBottomPos.x - leftUpPos.x, rightBottomPos.y - leftUpPos.y), v, new Rect(innerStartPos.x, innerStartPos.y, innerEndPos.x - innerStartPos.x, innerEndPos.y - innerStartPos.y));
    }
    

    /// <summary>
    /// GUIのスクロールビューの終了を作成する
    /// </summary>
    public static void GUIScreen_EndScrollView()
    {
        GUI.EndScrollView();
    }
    

    /// <summary>
    /// GUIのSkinの文字色設定
    /// </summary>
    public static void GUIScreen_SkinColor(string style, Color col)
    {
        // The style belongs to the current skin, so every control drawn with it afterwards uses
        // the new text colour until it is changed again.
        GUIStyle skin = GUI.skin.GetStyle(style);
        skin.normal.textColor = col;
    }

    /// <summary>
    /// GUIのSkinの行の高さを取得する
    /// </summary>
    public static float GUIScreen_GetLineHeight(string style)
    {
        GUIStyle skin = GUI.skin.GetStyle(style);
        // Expresses the style's pixel line height as a fraction of the screen height, then
        // converts it to design units using the fitted height.
        float prop = skin.lineHeight / Screen.height;

        // A line height of 18 pixels on a 1080-pixel screen with a fitted height of 640 gives 18 /
        // 1080 * 640, about 10.7 design units.
        return m_GUIScreen.y * prop;
    }
}
