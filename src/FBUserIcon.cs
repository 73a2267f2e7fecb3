/*
 * Loads a user's picture into the UITexture on the same object by stepping an IEnumerator by hand
 * from Update instead of starting a coroutine. A static counter shared by all icons limits how
 * many downloads run at once to MAX, and mSlotHeld records whether this icon has taken one of
 * those slots. The download first tries FaceBookData's texture cache by user id and stores new
 * textures there. Assigning User restarts the download, and the sibling "Indicator" under the
 * parent is hidden once the download ends.
 */
using System.Collections;
using UnityEngine;

public class FBUserIcon : MonoBehaviour
{
    public FBStructures.User User
    {
        set
        {
            // Compares references, so assigning the same User object again keeps the running
            // download.
            if (mUser != value)
            {
                mUser = value;

                // Gives back the slot held by the replaced download so the shared counter stays
                // balanced.
                if (mDownload != null && mSlotHeld)
                {
                    mCount--;
                }

                mSlotHeld = false;
                mDownload = download(User.id, User.picture.data.url);
                // Turns Update back on so the new enumerator gets stepped.
                enabled = true;

                var texture = GetComponent<UITexture>();

                if (texture != null)
                {
                    // Clears the old picture while the new one loads.
                    texture.mainTexture = null;
                }
            }
        }
        get
        {
            return mUser;
        }
    }

    void Start()
    {
        if (User != null && User.picture != null)
        {
            mDownload = download(User.id, User.picture.data.url);
        }
        else
        {
            disableIndicator();
            enabled = false;
        }
    }

    void OnDestroy()
    {
        if (mDownload != null)
        {
            mCount--;
        }
    }

    void Update()
    {
        // MoveNext returning false means the enumerator has run to its end, which it can only
        // reach after taking a slot, so the slot is released here.
        if (mDownload != null && !mDownload.MoveNext())
        {
            mCount--;
            mDownload = null;
            enabled = false;
        }
    }

    IEnumerator download(string userId, string url)
    {
        // With MAX at 3, a fourth icon waits here frame by frame until one of the other three
        // finishes.
        while (mCount >= MAX)
        {
            yield return null;
        }

        mCount++;
        mSlotHeld = true;

        yield return null;

        if (sysMonoSingleton<FaceBookData>.instance != null)
        {
            mTextureIcon = sysMonoSingleton<FaceBookData>.instance.GetUserIconTexture(userId) as Texture2D;
        }

        if (mTextureIcon == null)
        {
            // The loop below polls isDone once per frame until the request finishes.
            using (var www = new WWW(url))
            {
                while (www.isDone == false)
                {
                    yield return null;
                }
                
                if (string.IsNullOrEmpty(www.error))
                {
                    // The 64x64 size is only a starting size; LoadImageIntoTexture replaces it
                    // with the downloaded image's size.
                    mTextureIcon = new Texture2D(64, 64, TextureFormat.ARGB32, false);
                    www.LoadImageIntoTexture(mTextureIcon);

                    if (sysMonoSingleton<FaceBookData>.instance != null)
                    {
                        sysMonoSingleton<FaceBookData>.instance.AddUserIconTexture(userId, mTextureIcon);
                    }

                    yield return null;
                }
            }
        }

        // The indicator is hidden whether the picture loaded or the request failed.
        disableIndicator();

        if (mTextureIcon != null)
        {
            UITexture texture = GetComponent<UITexture>();

            if (texture != null)
            {
                texture.mainTexture = mTextureIcon;
            }
        }
    }

    private const int MAX = 3;

    private FBStructures.User mUser = null;
    private IEnumerator mDownload = null;
    private bool mSlotHeld = false;
    private Texture2D mTextureIcon = null;
    /// <summary>
    /// Static, so the count covers every FBUserIcon in the scene.
    /// </summary>
    private static int mCount = 0;

    private void disableIndicator()
    {
        // The indicator is looked up as a child of this object's parent.
        var target = transform.parent.gameObject;
        var indicator = target.transform.Find("Indicator");

        if (indicator != null)
        {
            indicator.gameObject.SetActive(false);
        }
    }
}
