// Stand-in for the Facebook SDK for Unity: FB, FBResult, FBSettings, Facebook.HttpMethod and
// Facebook.MiniJSON.Json. Plain, with no network: Init completes at once, IsLoggedIn is false until
// Login, and Login / API / AppRequest answer through their callbacks with an FBResult built locally
// from what was asked; AnswerUrl answers the Graph web address the game reads through WWW. Json
// hands its parsing on to System.Text.Json.
// The signed-in user has a small fixed circle of friends: three who play the game (they have
// scores, FRIENDS) and one who does not (INVITABLE).
// FB, FBResult and FBSettings are in the global namespace because the game calls them without
// "using Facebook".
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}
}

namespace Facebook.MiniJSON
{
	public static class Json
	{
		// Objects become Dictionary<string, object>, arrays List<object>, whole numbers long, other
		// numbers double; null for empty or malformed text.
		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				var dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					dict[p.Name] = ToObject(p.Value);
				}
				return dict;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
				{
					list.Add(ToObject(item));
				}
				return list;
			case JsonValueKind.Number:
				long l;
				if (e.TryGetInt64(out l))
				{
					return l;
				}
				return e.GetDouble();
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
	}
}

public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FBSettings
{
	public static string AppId { get { return "0"; } }
	public static string AppKey { get { return string.Empty; } }
}

public static class FB
{
	static string s_UserId;
	static string s_Scope = string.Empty;
	// The user's own score on the app's leaderboard until a score is posted.
	static int s_Score = 28400;

	// Friends who play the game: id, name, score.
	static readonly (string id, string name, int score)[] FRIENDS =
	{
		("100000000000002", "Mika", 52000),
		("100000000000003", "Ken", 41000),
		("100000000000004", "Yui", 12000),
	};

	// Friends who do not play it yet: id, name.
	static readonly (string id, string name)[] INVITABLE =
	{
		("100000000000005", "Sora"),
	};

	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; } = string.Empty;
	public static string AccessToken { get; private set; } = string.Empty;

	public static void Init(Action onInitComplete, string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests, Action<bool> onHideUnity, string authResponse)
	{
		IsInitialized = true;
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	// Signs in as one user made up on this machine for the run; the same user on every Login.
	public static void Login(string scope, Action<FBResult> callback)
	{
		if (s_UserId == null)
		{
			s_UserId = "1000" + new Random().NextInt64(10000000000L, 99999999999L);
		}
		s_Scope = scope ?? string.Empty;
		UserId = s_UserId;
		AccessToken = Guid.NewGuid().ToString("N");
		IsLoggedIn = true;
		if (callback != null)
		{
			callback(new FBResult(JsonSerializer.Serialize(new Dictionary<string, object> {
				{ "is_logged_in", true }, { "user_id", UserId }, { "access_token", AccessToken }, { "granted_scopes", s_Scope },
			}), null));
		}
	}

	public static void Logout()
	{
		IsLoggedIn = false;
		UserId = string.Empty;
		AccessToken = string.Empty;
	}

	// Answers the Graph query from what was asked: the user, the friends who play, the app's
	// leaderboard (the scores of the user and those friends), the scopes granted at Login as
	// permissions, an empty data list for any other read; a post succeeds, and a score posted to
	// "/me/scores" becomes the user's score.
	public static void API(string query, Facebook.HttpMethod method, Action<FBResult> callback, Dictionary<string, string> formData = null)
	{
		if (callback == null)
		{
			return;
		}
		if (!IsLoggedIn)
		{
			callback(new FBResult(string.Empty, "Not logged in"));
			return;
		}
		string path = query.Split('?')[0].TrimEnd('/');
		object answer;
		if (method != Facebook.HttpMethod.GET)
		{
			if (path == "/me/scores" && formData != null && formData.ContainsKey("score"))
			{
				s_Score = int.Parse(formData["score"]);
			}
			answer = new Dictionary<string, object> { { "success", true } };
		}
		else if (path == "/me" && query.Contains("friends"))
		{
			var friends = new List<object>();
			foreach (var friend in FRIENDS)
			{
				friends.Add(Profile(friend.id, friend.name));
			}
			answer = new Dictionary<string, object> { { "id", UserId }, { "friends", new Dictionary<string, object> { { "data", friends } } } };
		}
		else if (path == "/" + FBSettings.AppId + "/scores")
		{
			var scores = new List<object> { Score(UserId, "Player", s_Score) };
			foreach (var friend in FRIENDS)
			{
				scores.Add(Score(friend.id, friend.name, friend.score));
			}
			answer = new Dictionary<string, object> { { "data", scores } };
		}
		else if (path == "/me")
		{
			answer = new Dictionary<string, object> { { "id", UserId }, { "name", "Player" } };
		}
		else if (path.EndsWith("/permissions"))
		{
			var granted = new List<object>();
			foreach (string permission in s_Scope.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				granted.Add(new Dictionary<string, object> { { "permission", permission }, { "status", "granted" } });
			}
			answer = new Dictionary<string, object> { { "data", granted } };
		}
		else
		{
			answer = new Dictionary<string, object> { { "data", new object[0] } };
		}
		callback(new FBResult(JsonSerializer.Serialize(answer), null));
	}

	// The Graph web address the game also reads through WWW (https://graph.facebook.com/ID?...),
	// answered here for the host's WWW.LocalAnswer: the signed-in user's profile as API answers
	// "/me" (with its picture), a blank picture at ID/picture for the user and the friends, an
	// error for anything else. Null for any other address.
	public static (string text, string error)? AnswerUrl(string url)
	{
		const string GRAPH = "https://graph.facebook.com/";
		if (!url.StartsWith(GRAPH))
		{
			return null;
		}
		string id = url.Substring(GRAPH.Length).Split('?')[0].TrimEnd('/');
		if (IsLoggedIn && id == UserId)
		{
			return (JsonSerializer.Serialize(Profile(UserId, "Player")), null);
		}
		if (IsLoggedIn && id.EndsWith("/picture"))
		{
			string owner = id.Substring(0, id.Length - "/picture".Length);
			if (owner == UserId || Array.Exists(FRIENDS, f => f.id == owner))
			{
				return (string.Empty, null);
			}
		}
		return (string.Empty, "400 Bad Request");
	}

	// A user as the Graph answers one with fields name and picture.
	static Dictionary<string, object> Profile(string id, string name)
	{
		var picture = new Dictionary<string, object> { { "is_silhouette", false }, { "url", "https://graph.facebook.com/" + id + "/picture" } };
		return new Dictionary<string, object> { { "id", id }, { "name", name }, { "picture", new Dictionary<string, object> { { "data", picture } } } };
	}

	// One entry of a scores list.
	static Dictionary<string, object> Score(string id, string name, int score)
	{
		return new Dictionary<string, object> {
			{ "score", score },
			{ "user", new Dictionary<string, object> { { "id", id }, { "name", name } } },
			{ "application", new Dictionary<string, object> { { "id", FBSettings.AppId }, { "name", "Game" } } },
		};
	}

	// Answers as if the request went to everyone in "to"; with no "to", as if the user picked every
	// friend the filter offers ("app_non_users": those who do not play, "app_users": those who do,
	// none: all of them).
	public static void AppRequest(string description, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", Action<FBResult> callback = null)
	{
		if (callback == null)
		{
			return;
		}
		if (!IsLoggedIn)
		{
			callback(new FBResult(string.Empty, "Not logged in"));
			return;
		}
		if (to == null || to.Length == 0)
		{
			var picked = new List<string>();
			if (filters == null || !filters.Contains("app_non_users"))
			{
				picked.AddRange(Array.ConvertAll(FRIENDS, f => f.id));
			}
			if (filters == null || !filters.Contains("app_users"))
			{
				picked.AddRange(Array.ConvertAll(INVITABLE, f => f.id));
			}
			to = picked.ToArray();
		}
		callback(new FBResult(JsonSerializer.Serialize(new Dictionary<string, object> {
			{ "request", Guid.NewGuid().ToString("N") }, { "to", to },
		}), null));
	}
}
