/*
 * Wraps Facebook Graph calls as coroutines for friend lists, scores, the publish permission, user
 * data, invitable friends and app requests. Each coroutine first clears the shared HasError and
 * HasPermissionError flags. Most then start an FB.API or FB.AppRequest call whose callback stores
 * the text and error and clears a wait flag, and they yield once per frame until that flag drops.
 * GetUserData instead polls a WWW request. Replies are parsed with LitJson, or MiniJSON for
 * permissions, and where the coroutine returns data, done receives the parsed object or null on
 * failure. Because the flags are static, a coroutine started later resets them, so they are best
 * read inside done.
 */
using UnityEngine;
using System.Collections.Generic;

public class FBUtilitys
{
    /// <summary>
    /// Both values are read from FBSettings when the class is first used; APP_ID forms the app-wide
    /// scores path in GetScores.
    /// </summary>
    public static readonly string APP_ID = FBSettings.AppId;
    public static readonly string APP_KEY = FBSettings.AppKey;

    public static bool HasError { get; private set; }
    public static bool HasPermissionError { get; private set; }

    public static System.Collections.IEnumerator GetFriendList(System.Action<FBStructures.FriendData> done){
		HasError = false;
		HasPermissionError = false;
		FBStructures.FriendData friendData = null;

		// When the user is not logged in, no request is made and done still receives null. This
		// coroutine never sets HasError, so its failures show only as a null friendData.
		if(FB.IsLoggedIn){
			bool waitFor = true;
			string fbResult = string.Empty;
			string fbError = string.Empty;

			// Asks /me for the friends field with each friend's name and picture in a single call.
			FB.API ("/me?fields=friends.fields(name,picture)", Facebook.HttpMethod.GET, (FBResult result) => {
				fbResult = result.Text;
				fbError = result.Error;
				waitFor = false;
			});

			// If the callback never runs, this loop never ends and done is never called.
			while(waitFor){
				yield return null;
			}

			// The reply is parsed only when done is set, since nothing else consumes it.
			if(done != null){
				if(string.IsNullOrEmpty(fbError)){
					Debug.Log(fbResult);

					try{
						friendData = LitJson.JsonMapper.ToObject<FBStructures.FriendData>(fbResult);
					}catch(System.Exception e){
						Debug.LogWarning(e.Message);
						friendData = null;
					}
				}else{
					Debug.LogError(fbError);
				}
			}
		}

		if(done != null){
			done(friendData);
		}
	}

	public static System.Collections.IEnumerator GetScores(bool own, System.Action<FBStructures.ScoreData> done){
		HasError = false;
		HasPermissionError = false;

		bool waitFor = true;
		string fbResult = string.Empty;
		string fbError = string.Empty;
		string requestUrl = string.Empty;
		FBStructures.ScoreData ret = null;

		// own selects the user's own scores; otherwise the app's scores are requested through
		// APP_ID.
		if(own){
			requestUrl = "/me/scores";
		}else{
			requestUrl = "/" + APP_ID + "/scores";
		}

		FB.API(requestUrl, Facebook.HttpMethod.GET, (FBResult result) => {
			waitFor = false;
			fbResult = result.Text;
			fbError = result.Error;
		});

		while(waitFor){
			yield return null;
		}

		if(string.IsNullOrEmpty(fbError)){
			Debug.Log(fbResult);

			try{
				ret = LitJson.JsonMapper.ToObject<FBStructures.ScoreData>(fbResult);
			}catch(System.Exception e){
				Debug.LogWarning(e.Message);
				ret = null;
				HasError = true;
			}
		}else{
			Debug.LogError(fbError);
			HasError = true;
		}

		if(done != null){
			done(ret);
		}
	}

	/// <summary>
	/// Sets the scores, リーダーボードの記録を投稿します。
	/// </summary>
	/// <param name="score">ユーザーのスコア</param>
	/// <param name="done">コルーチン終了時のコールバック</param>
	/// <returns>The scores.</returns>
	public static System.Collections.IEnumerator SetScores(int score, System.Action done){
		HasError = false;
		HasPermissionError = false;

		bool waitFor = true;
		string fbResult = string.Empty;
		string fbError = string.Empty;
		Dictionary<string, string> values = new Dictionary<string, string>();

		// The score is posted as its decimal string under the "score" form field.
		values.Add("score", score.ToString());

		FB.API("/me/scores", Facebook.HttpMethod.POST, (FBResult result) => {
			waitFor = false;
			fbResult = result.Text;
			fbError = result.Error;
		}, values);

		while(waitFor){
			yield return null;
		}

		if(string.IsNullOrEmpty(fbError)){
			Debug.Log(fbResult);
		}else{
			// On a failed post, the permission check is run inline by stepping its enumerator by
			// hand, one frame per step, so HasPermissionError reflects publish_actions by the time
			// done runs.
			Debug.Log(fbError);

			Debug.Log("投稿権限のチェックを行います");
			fbResult = string.Empty;
			fbError = string.Empty;
			var check = HasPublishPermission( () => { });
			while(check.MoveNext()){
				yield return null;
			}
			// HasError is set only after the check, because HasPublishPermission clears both flags
			// when it starts.
			HasError = true;
		}

		if(done != null){
			done();
		}
	}

	/// <summary>
	/// Determines if has the publish permission.
	/// スコアの投稿権限があるかどうかをチェックします。
	/// </summary>
	/// <returns>The publish permission.</returns>
	/// <param name="done">Done.</param>
	public static System.Collections.IEnumerator HasPublishPermission(System.Action done){
		HasError = false;
		HasPermissionError = false;

		bool waitFor = true;
		string fbResult = string.Empty;
		string fbError = string.Empty;

		FB.API("/me/permissions", Facebook.HttpMethod.GET, (FBResult result) => {
			waitFor = false;
			fbResult = result.Text;
			fbError = result.Error;
		});

		while(waitFor){
			yield return null;
		}

		if(string.IsNullOrEmpty(fbError)){
			var permissionDict = Facebook.MiniJSON.Json.Deserialize(fbResult) as Dictionary<string, object>;
			// Starts true and is cleared only by a "data" entry whose permission is
			// publish_actions with status granted. Entries lacking either key are skipped, and a
			// declined entry leaves the flag true. On a request error only HasError is set.
			HasPermissionError = true;
			foreach(System.Collections.IDictionary p in ((System.Collections.Generic.List<object>)permissionDict["data"])){
				if(!p.Contains("permission") || !p.Contains("status")){
					continue;
				}else if((string)p["permission"] == "publish_actions"){
					string status = (string)p["status"];
					if(status == "granted"){
						HasPermissionError = false;
					}
				}
			}
		}else{
			HasError = true;
		}

		if(done != null){
			done();
		}
	}

	/// <summary>
	/// ユーザーのデータを取得します。
	/// </summary>
	/// <param name="userId">ユーザーのID</param>
	/// <param name="accessToken">アクセストークン</param>
	/// <param name="done">コルーチン終了時のコールバック</param>
	/// <returns>The user data.</returns>
	public static System.Collections.IEnumerator GetUserData(string userId, string accessToken, System.Action<FBStructures.User> done){
		HasError = false;
		HasPermissionError = false;

		string url = "https://graph.facebook.com/{0}?access_token={1}&fields=id,name,picture,scores";
		// Builds a Graph API URL from the user id and access token with string.Format, then
		// fetches it through WWW, polling isDone once per frame.
		WWW www = new WWW(string.Format(url, userId, accessToken));

		while(!www.isDone){
			yield return null;
		}

		FBStructures.User user = null;
		if(string.IsNullOrEmpty(www.error)){
			try{
				user = LitJson.JsonMapper.ToObject<FBStructures.User>(www.text);
			}catch(System.Exception e){
				Debug.LogWarning(e.Message);
				user = null;
				HasError = true;
			}
		}else{
			Debug.LogError(www.error);
			HasError = true;
		}

		if(done != null){
			done(user);
		}
	}

	/// <summary>
	/// 招待可能なフレンドの情報を取得します。
	/// </summary>
	/// <returns>The friends.</returns>
	/// <param name="done">Done.</param>
	public static System.Collections.IEnumerator InvitableFriends(System.Action<FBStructures.UserData> done){
		HasError = false;
		HasPermissionError = false;
		
		bool waitFor = true;
		string fbResult = string.Empty;
		string fbError = string.Empty;
		FBStructures.UserData ret = null;
		
		FB.API("/me/invitable_friends", Facebook.HttpMethod.GET, (FBResult result) => {
			waitFor = false;
			fbResult = result.Text;
			fbError = result.Error;
		});
		
		while(waitFor){
			yield return null;
			
		}
		
		if(string.IsNullOrEmpty(fbError)){
			try{
				ret = LitJson.JsonMapper.ToObject<FBStructures.UserData>(fbResult);
			}catch(System.Exception e){
				// A parse failure is logged as an exception, while a request error sets HasError
				// without logging anything.
				Debug.LogException(e);
				HasError = true;
				ret = null;
			}
			
			Debug.Log(fbResult);
		}else{
			HasError = true;
		}
		
		if(done != null){
			done(ret);
		}
	}

	public enum RequestTarget
	{
		/// <summary>
		/// まだアプリを利用していない友達.
		/// </summary>
		AppNonUsers,
		/// <summary>
		/// アプリを使用中の友達.
		/// </summary>
		AppUsers,
		/// <summary>
		/// の友達すべて.
		/// </summary>
		AllUsers,
	}

	/// <summary>
	/// フレンド指定 or 対象を絞ってアプリリクエストを投げます
	/// </summary>
	/// <param name="target">対象絞り込みの指定</param>
	/// <param name="title">ダイアログのタイトル</param>
	/// <param name="desc">ダイアログの本文</param>
	/// <param name="to">フレンド指定をする場合、選択されたフレンドのID配列を指定。 フレンド指定は50人まで。</param>
	/// <param name="done">Done.</param>
	public static System.Collections.IEnumerator AppRequest(RequestTarget target, string title, string desc, string[] to, string[] excludeIds, System.Action<FBStructures.AppRequestResult> done){
		HasError = false;
		HasPermissionError = false;

		bool waitFor = true;
		string fbResult = string.Empty;
		string fbError = string.Empty;

		List<object> filters = new List<object>();
		switch(target){
			case RequestTarget.AllUsers:
				// AllUsers sends null filters so the dialog applies none; each other target sends
				// a one-element filter list.
				filters = null;
				break;
			case RequestTarget.AppNonUsers:
				filters.Add("app_non_users");
				break;
			case RequestTarget.AppUsers:
				filters.Add("app_users");
				break;
		}

		// maxRecipients caps the selection at 50, and the request carries an empty data string.
		FB.AppRequest(description: desc, to: to, filters: filters, excludeIds: excludeIds, maxRecipients: 50, data: string.Empty, title: title, callback: delegate(FBResult result) {
			fbResult = result.Text;
			fbError = result.Error;
			waitFor = false;
		});

		while (waitFor){
			yield return null;
		}

		FBStructures.AppRequestResult reqResult = null;
		if (string.IsNullOrEmpty(fbError)){
			// Like the other requests a parse failure sets HasError and done receives null.
			try{
				reqResult = LitJson.JsonMapper.ToObject<FBStructures.AppRequestResult>(fbResult);
			}catch(System.Exception e){
				Debug.LogWarning(e.Message);
				reqResult = null;
				HasError = true;
			}
			Debug.Log(fbResult);
		}else{
			Debug.LogError(fbError);
			HasError = true;
		}
		if(done != null){
			done(reqResult);
		}
	}
}
