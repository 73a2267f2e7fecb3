// Stand-in for the Facebook SDK for Unity: FB, FBResult, FBSettings, Facebook.HttpMethod and
// Facebook.MiniJSON.Json. Plain, with no network: Init completes at once, IsLoggedIn is false until
// Login, and Login / API / AppRequest answer through their callbacks with an FBResult built locally
// from what was asked; AnswerUrl answers the Graph web address the game reads through WWW. Json
// hands its parsing on to System.Text.Json.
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

		public static string Serialize(object obj)
		{
			return JsonSerializer.Serialize(obj);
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

	// Answers the Graph query from what was asked: the user, an empty friends list, the scopes
	// granted at Login as permissions, an empty data list for any other read, success for a post.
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
			answer = new Dictionary<string, object> { { "success", true } };
		}
		else if (path == "/me" && query.Contains("friends"))
		{
			answer = new Dictionary<string, object> { { "id", UserId }, { "friends", new Dictionary<string, object> { { "data", new object[0] } } } };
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
	// "/me", an error for anyone else. Null for any other address.
	public static (string text, string error)? AnswerUrl(string url)
	{
		const string GRAPH = "https://graph.facebook.com/";
		if (!url.StartsWith(GRAPH))
		{
			return null;
		}
		string id = url.Substring(GRAPH.Length).Split('?')[0].TrimEnd('/');
		if (!IsLoggedIn || id != UserId)
		{
			return (string.Empty, "400 Bad Request");
		}
		return (JsonSerializer.Serialize(new Dictionary<string, object> { { "id", UserId }, { "name", "Player" } }), null);
	}

	// Answers as if the request went to everyone in "to" (no one when it is empty).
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
		callback(new FBResult(JsonSerializer.Serialize(new Dictionary<string, object> {
			{ "request", Guid.NewGuid().ToString("N") }, { "to", to ?? new string[0] },
		}), null));
	}
}
