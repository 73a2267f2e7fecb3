/*
 * On-screen debug tool that downloads a file named in a text field and shows it as an image or
 * text, plus its byte array. Each download is a coroutine kept in mTasks and stepped by hand in
 * Update rather than by StartCoroutine. OnGUI shows the input row only while progress is 0 or 1
 * and no task is queued, so the UI queues one download at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LocalServerDownload : MonoBehaviour
{

	float progress = 0.0f;
	string mResultText;
	Texture mResultTexture;
	byte[] mResultBytes;

	List<IEnumerator>  mTasks = new List<IEnumerator>();
	string mInputFileName = string.Empty;
	IEnumerator download(string url)
	{
		// The first yield makes the request begin on the Update step after the task is queued from
		// OnGUI.
		yield return null;
		progress = 0.0f;
		WWW www = new WWW(url);
		while (!www.isDone)
		{
			progress = www.progress;
			yield return null;
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogWarning(www.error);
			// Resetting progress to 0 brings the input row back. Results from an earlier download
			// are not cleared.
			progress = 0.0f;
			yield break;
		}
		mResultText = www.text;
		Texture2D tex = new Texture2D(2, 2);
		// LoadImage returns false for bytes that are not an image, so the texture is kept only for
		// image data and OnGUI falls back to the text.
		mResultTexture = tex.LoadImage(www.bytes) ? tex : null;
		mResultBytes = www.bytes;
		progress = 1.0f;
	}

	void Update()
	{
		// 更新
		for (int i = 0; i < mTasks.Count; )
		{
			var task = mTasks[i];
			// 次に進まなければリストから削除
			if (!task.MoveNext())
			{
				// The index advances only when a task continues, so after a removal it already
				// points at the next task.
				mTasks.RemoveAt(i);
				continue;
			}
			i++;
		}
	}

	void OnGUI()
	{
		GUILayout.BeginVertical();

		if (progress == 0.0f || progress == 1.0f)
		{
			if (mTasks.Count == 0)
			{
				GUILayout.BeginHorizontal();

				mInputFileName = GUILayout.TextField(mInputFileName, GUILayout.Width(200.0f));
				if (GUILayout.Button("DONWLOAD"))
				{
					if (!string.IsNullOrEmpty(mInputFileName))
					{
						mTasks.Add(download("http://192.168.1.127/"+mInputFileName));
					}
				}

				GUILayout.EndHorizontal();
			}
		}

		if (progress == 1.0f)
		{
			if (mResultTexture != null)
			{
				GUILayout.Box(mResultTexture);
			}
			else if (!string.IsNullOrEmpty(mResultText))
			{
				GUILayout.TextArea(mResultText);
			}
			if (mResultBytes != null)
			{
				GUILayout.TextArea(mResultBytes.ToString());
			}
		}
		else if (mTasks.Count > 0)
		{
			GUILayout.Label("Now Downloading..." + Mathf.RoundToInt(progress * 100.0f));
		}


		GUILayout.EndVertical();
	}
}
