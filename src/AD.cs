/*
 * Rotates a banner through a list of ads, showing each ad whose op_date to ed_date window contains
 * the current JST time, and opens its link_url when the banner is touched. SetAdList fills the
 * array and turns the component on. Update steps the changeAd coroutine by hand once per frame and
 * starts a new one whenever it finishes. Each pass finds the next live ad after mCurrentIndex,
 * downloads its banner, shows it and holds it for about five seconds. mCurrentIndex is shared by
 * both paths, and -1 means no banner is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ad : MonoBehaviour
{
    appNetElm_Management.Ad[] mAdList = new appNetElm_Management.Ad[0];
    IEnumerator mRoutine = null;
    UITexture mTexBaanner = null;
    /// <summary>
    /// -1 means nothing is displayed. The search in changeAd starts at mCurrentIndex + 1, so -1
    /// makes it begin at index 0.
    /// </summary>
    int mCurrentIndex = -1;
    /// <summary>
    /// Keeps the texture currently shown so it can be destroyed when a newer banner replaces it.
    /// </summary>
    Texture2D mBannerTexture = null;

    public bool OnTouch(sysEventController.Message msg)
    {
        // Only a successful banner load sets the index, so touching a hidden banner returns false
        // and leaves the message to other handlers.
        if (mCurrentIndex >= 0)
        {
            Application.OpenURL(mAdList[mCurrentIndex].link_url);
            return true;
        }
        return false;
    }

    public void SetAdList(Dictionary<string, appNetElm_Management.Ad> ads)
    {
        mAdList = new appNetElm_Management.Ad[ads.Count];
        int i = 0;
        foreach (KeyValuePair<string, appNetElm_Management.Ad> pair in ads)
        {
            mAdList[i] = pair.Value;
            i++;
        }
        // Reverses the order the entries came out of the dictionary, so rotation starts from the
        // last-enumerated ad.
        Array.Reverse(mAdList);
        // With no ads the component is disabled and Update stops running.
        this.enabled = mAdList.Length > 0;
    }

	void Start ()
    {
        mTexBaanner = GetComponentInChildren<UITexture>();
        if (mTexBaanner != null)
        {
            mTexBaanner.enabled = false;
        }
        mRoutine = null;
	}

    void Update()
    {
        if (mRoutine == null)
        {
            mRoutine = changeAd();
        }

        if (mRoutine != null)
        {
            // When the routine ends, after the display time or with nothing to show, a fresh one
            // starts at once. This keeps the rotation going indefinitely.
            if (!mRoutine.MoveNext())
            {
                mRoutine = changeAd();
            }
        }
    }

    IEnumerator changeAd()
    {
        if (mTexBaanner == null)
        {
            yield break;
        }

        if (mAdList.Length <= 0)
        {
            mCurrentIndex = -1;
            mTexBaanner.enabled = false;
            yield break;
        }

        int nextAdIndex = -1;
        int tempIndex = mCurrentIndex;
        for (int i = 0; i < mAdList.Length; i++)
        {
            // Example with 3 ads and mCurrentIndex 1: indices 2, 0 and 1 are checked in that
            // order, so the current ad is tried last.
            int index = (tempIndex + 1 + i) % mAdList.Length;
            DateTime now = Utilitys.ConvertJstDateTime(System.DateTime.Now);
            if (now >= mAdList[index].op_date && now < mAdList[index].ed_date)
            {
                nextAdIndex = index;
                break;
            }
            // Only one candidate is checked per frame.
            yield return null;
        }

        if(nextAdIndex == -1)
        {
            mTexBaanner.enabled = false;
            mCurrentIndex = -1;
            yield break;
        }

        if (nextAdIndex != -1)
        {
            appNetElm_Management.Ad nextAd = mAdList[nextAdIndex];
            using (WWW www = new WWW(nextAd.banner_url))
            {
                while (!www.isDone)
                {
                    yield return null;
                }

                // On a download error the previous texture and index stay as they were.
                if (string.IsNullOrEmpty(www.error))
                {
                    // LoadImageIntoTexture resizes the texture to the downloaded image, so 512x128
                    // is only a starting size.
                    Texture2D texture = new Texture2D(512, 128, TextureFormat.ARGB32, false);
                    www.LoadImageIntoTexture(texture);
                    mTexBaanner.mainTexture = texture;
                    if (mBannerTexture != null)
                    {
                        Destroy(mBannerTexture);
                    }
                    mBannerTexture = texture;
                    mCurrentIndex = nextAdIndex;
                }
            }
        }

        if (mCurrentIndex != -1)
        {
            mTexBaanner.enabled = true;
        }

        float elapsed = 0.0f;
        // Holds the banner for just over 5 seconds of frame time before the routine ends and
        // Update starts the next one.
        while (elapsed <= 5.0f)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }
    }
}
