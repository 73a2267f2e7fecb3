// Stand-in for the game's API server and storage server.
//
// The game (src/) talks to two servers: the API server (appNetwork.UrlApi + "/api/...") and the
// storage server (appNetwork.UrlStorage, and sysResources' download URL). This is a plain
// stand-in for both, an HttpListener on 127.0.0.1, so the game's own code can run against it.
//
// API (any path under /api/): the client sends GET (no body) or POST with a UTF-8 JSON body and
// reads the answer as plain JSON text (appNetworkElement.OnParseResponse). The answer is one flat
// JSON object: the envelope (status_code, reason_phrase, X-Server-Date, X-Request-Id) beside the
// fields of that API's Response class. The fields come from api/<path>.json (api/player/get.json
// for /api/player/get), answered as they are (equip/create's file may give the answer of one recipe,
// by the recipes_id asked, under "recipes"); the server adds the envelope (a file may set its
// own status_code). It keeps no game rules. It only hands back, in memory (never saved), what the
// client itself sent or an earlier answer gave, where the client reads it back: the nickname of player/create and
// player/setname, the equipment of equip/set and the step of tutorial/set are answered at once
// and laid over later player/get answers for that X-Uuid (a player made by player/create has
// done no tutorial until tutorial/set says so); so are the stamina_info and item_list counts of
// any answer and the equipment_list entries of equip/create (laid over player/get's lists); a Facebook id
// registered by player/facebook is linked to that X-Uuid (facebookcheck answers 1 for it,
// player/get facebook_status 1, until player/facebookreset); any other Facebook id gets what
// the file says.
// A test may replace the file of one API for this server with SetAnswer (a branch the files don't
// give, e.g. the shop closed) and read the calls made so far with Asked.
// Unknown paths answer HTTP 404.
//
// Storage (any path under /Resources/): see Storage.cs. The game is pointed here with
// appNetwork.ChangeServerUrlApi(ApiUrl), appNetwork.ChangeServerUrlStorage(StorageUrl) and
// sysResources.SetDownloadUrl(StorageUrl).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
	public class Server : IDisposable
	{
		// Request fields that an answer gives back as they were sent (path without "/api/").
		private static readonly Dictionary<string, string[]> ECHO = new Dictionary<string, string[]>
		{
			{ "player/create", new string[] { "nickname" } },
			{ "player/setname", new string[] { "nickname" } },
			{ "equip/set", new string[] { "equipment" } },
		};

		private static readonly JsonSerializerOptions JSON_OPTIONS = new JsonSerializerOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
		};

		private readonly string m_ApiRoot;
		private readonly Storage m_Storage;
		private readonly object m_Lock = new object();
		// By X-Uuid: the fields the client set, laid over that player's player/get.
		private readonly Dictionary<string, JsonObject> m_Players = new Dictionary<string, JsonObject>();
		// Facebook id registered through player/facebook: the X-Uuid that did it.
		private readonly Dictionary<string, string> m_Facebook = new Dictionary<string, string>();
		// By X-Uuid of a player not made by player/create: the steps tutorial/set added to the
		// tutorial_list its player/get answers.
		private readonly Dictionary<string, JsonObject> m_Tutorials = new Dictionary<string, JsonObject>();
		// By X-Uuid: the equipment equip/create answered and the item counts any answer gave, laid over
		// the equipment_list and item_list of player/get.
		private readonly Dictionary<string, JsonObject> m_Made = new Dictionary<string, JsonObject>();
		// Set by a test: path -> the fields answered instead of api/<path>.json.
		private readonly Dictionary<string, string> m_Answers = new Dictionary<string, string>();
		// Every API call so far: "path body" ("path" alone when nothing was sent).
		private readonly List<string> m_Asked = new List<string>();
		private HttpListener m_Listener;
		private Task m_Loop;
		private long m_RequestId = 0;

		public Server(string dataRoot, string apiRoot)
		{
			m_ApiRoot = Path.GetFullPath(apiRoot).TrimEnd(Path.DirectorySeparatorChar);
			m_Storage = new Storage(dataRoot);
		}

		/// <summary>"http://127.0.0.1:PORT/"</summary>
		public string BaseUrl { get; private set; }

		/// <summary>For appNetwork.ChangeServerUrlApi: the client adds "/api/...".</summary>
		public string ApiUrl { get { return BaseUrl.TrimEnd('/'); } }

		/// <summary>For appNetwork.ChangeServerUrlStorage and sysResources.SetDownloadUrl.</summary>
		public string StorageUrl { get { return BaseUrl + "Resources/"; } }

		public void Start(int port = 0)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			BaseUrl = "http://127.0.0.1:" + port + "/";
			m_Listener = new HttpListener();
			m_Listener.Prefixes.Add(BaseUrl);
			m_Listener.Start();
			HttpListener listener = m_Listener;
			m_Loop = Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					try
					{
						ctx = await listener.GetContextAsync();
					}
					catch (Exception)
					{
						break;
					}
					_ = Task.Run(() => Handle(ctx));
				}
			});
		}

		/// <summary>Answers API NAME (e.g. "shop/list") with these JSON fields instead of its file.</summary>
		public void SetAnswer(string name, string json)
		{
			lock (m_Lock)
			{
				m_Answers[name] = json;
			}
		}

		/// <summary>The API calls so far, in order: "shop/list", "shop/starpurchase {...}".</summary>
		public string[] Asked()
		{
			lock (m_Lock)
			{
				return m_Asked.ToArray();
			}
		}

		public void Stop()
		{
			if (m_Listener == null)
			{
				return;
			}
			m_Listener.Close();
			m_Listener = null;
			try
			{
				m_Loop.Wait(1000);
			}
			catch (AggregateException)
			{
			}
			m_Loop = null;
		}

		public void Dispose()
		{
			Stop();
		}

		private void Handle(HttpListenerContext ctx)
		{
			try
			{
				// "//api/..." when the API URL was given with a trailing slash.
				string path = ctx.Request.Url.AbsolutePath;
				while (path.Contains("//"))
				{
					path = path.Replace("//", "/");
				}
				path = Uri.UnescapeDataString(path);

				byte[] body = null;
				string type = "application/octet-stream";
				if (path.StartsWith("/api/"))
				{
					body = AnswerApi(path.Substring("/api/".Length), ctx.Request);
					type = "application/json; charset=utf-8";
				}
				else if (path.StartsWith("/Resources/"))
				{
					body = m_Storage.Get(path.Substring("/Resources/".Length));
				}

				if (body == null)
				{
					ctx.Response.StatusCode = 404;
				}
				else
				{
					ctx.Response.StatusCode = 200;
					ctx.Response.ContentType = type;
					ctx.Response.ContentLength64 = body.Length;
					ctx.Response.OutputStream.Write(body, 0, body.Length);
				}
			}
			catch (Exception e)
			{
				try
				{
					ctx.Response.StatusCode = 500;
					byte[] text = Encoding.UTF8.GetBytes(e.ToString());
					ctx.Response.OutputStream.Write(text, 0, text.Length);
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				try
				{
					ctx.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// The answer of one API: the envelope and the fields of api/NAME.json. Null when there is
		/// no such file.
		/// </summary>
		private byte[] AnswerApi(string name, HttpListenerRequest request)
		{
			string file = Path.GetFullPath(Path.Combine(m_ApiRoot, name + ".json"));
			string answerText;
			lock (m_Lock)
			{
				m_Answers.TryGetValue(name, out answerText);
			}
			if (answerText == null)
			{
				if (!file.StartsWith(m_ApiRoot + Path.DirectorySeparatorChar) || !File.Exists(file))
				{
					return null;
				}
				answerText = File.ReadAllText(file);
			}
			JsonObject fields = JsonNode.Parse(answerText).AsObject();

			JsonObject sent = null;
			if (request.HasEntityBody)
			{
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					string text = reader.ReadToEnd();
					lock (m_Lock)
					{
						m_Asked.Add(name + " " + text);
					}
					try
					{
						sent = JsonNode.Parse(text) as JsonObject;
					}
					catch (JsonException)
					{
					}
				}
			}
			else
			{
				lock (m_Lock)
				{
					m_Asked.Add(name);
				}
			}
			string uuid = request.Headers["X-Uuid"] ?? string.Empty;
			string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

			JsonObject answer = new JsonObject();
			lock (m_Lock)
			{
				answer["status_code"] = 200;
				answer["reason_phrase"] = "OK";
				answer["X-Server-Date"] = now;
				answer["X-Request-Id"] = ++m_RequestId;
				HandBack(name, uuid, sent, fields, now);
			}

			foreach (KeyValuePair<string, JsonNode> pair in fields)
			{
				answer[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
			}
			return Encoding.UTF8.GetBytes(answer.ToJsonString(JSON_OPTIONS));
		}

		/// <summary>
		/// Gives back in FIELDS (the answer of api NAME) what the client sent and reads back, and
		/// keeps it for the player/get of that X-Uuid.
		/// </summary>
		private void HandBack(string name, string uuid, JsonObject sent, JsonObject fields, string now)
		{
			JsonObject player;
			if (!m_Players.TryGetValue(uuid, out player))
			{
				player = new JsonObject();
				m_Players[uuid] = player;
			}
			if (name == "player/create")
			{
				// A new player has done no tutorial yet.
				player.Clear();
				player["tutorial_list"] = new JsonObject();
				m_Tutorials.Remove(uuid);
				m_Made.Remove(uuid);
			}
			// equip/create answers the recipe asked for where the file gives one under "recipes".
			if (fields["recipes"] is JsonObject recipes)
			{
				JsonNode one = sent != null && sent["recipes_id"] != null ? recipes[sent["recipes_id"].ToString()] : null;
				fields.Remove("recipes");
				foreach (KeyValuePair<string, JsonNode> pair in one != null ? one.AsObject() : new JsonObject())
				{
					fields[pair.Key] = pair.Value.DeepClone();
				}
			}
			if (name != "player/get" && fields["stamina_info"] != null)
			{
				player["stamina_info"] = fields["stamina_info"].DeepClone();
			}
			foreach (string list in new[] { "equipment_list", "item_list" })
			{
				if (name != "player/get" && (list == "item_list" || name == "equip/create") && fields[list] is JsonObject made)
				{
					if (!m_Made.ContainsKey(uuid))
					{
						m_Made[uuid] = new JsonObject { ["equipment_list"] = new JsonObject(), ["item_list"] = new JsonObject() };
					}
					foreach (KeyValuePair<string, JsonNode> pair in made)
					{
						m_Made[uuid][list][pair.Key] = pair.Value.DeepClone();
					}
				}
			}

			string[] echo;
			if (sent != null && ECHO.TryGetValue(name, out echo))
			{
				foreach (string key in echo)
				{
					if (sent[key] != null)
					{
						fields[key] = sent[key].DeepClone();
						player[key] = sent[key].DeepClone();
					}
				}
			}

			if (name == "tutorial/set" && sent != null && sent["step"] != null)
			{
				string step = sent["step"].ToString();
				JsonObject done = new JsonObject();
				done["step"] = sent["step"].DeepClone();
				done["in_date"] = now;
				JsonObject list = new JsonObject();
				list[step] = done;
				fields["tutorial_list"] = list;
				if (player["tutorial_list"] != null)
				{
					player["tutorial_list"][step] = done.DeepClone();
				}
				else
				{
					JsonObject steps;
					if (!m_Tutorials.TryGetValue(uuid, out steps))
					{
						m_Tutorials[uuid] = steps = new JsonObject();
					}
					steps[step] = done.DeepClone();
				}
			}

			// A Facebook id registered by this X-Uuid is linked to this player; any other is what the
			// file says.
			string facebook = sent != null && sent["facebook_id"] != null ? sent["facebook_id"].ToString() : null;
			if (name == "player/facebook" && facebook != null)
			{
				m_Facebook[facebook] = uuid;
				player["facebook_status"] = 1;
			}
			if (name == "player/facebookreset" && facebook != null)
			{
				m_Facebook.Remove(facebook);
				player["facebook_status"] = 0;
			}
			string owner;
			if (name == "player/facebookcheck" && facebook != null && m_Facebook.TryGetValue(facebook, out owner) && owner == uuid)
			{
				fields["facebook_status"] = 1;
			}

			if (name == "player/get")
			{
				foreach (KeyValuePair<string, JsonNode> pair in player)
				{
					fields[pair.Key] = pair.Value.DeepClone();
				}
				JsonObject steps;
				if (m_Tutorials.TryGetValue(uuid, out steps) && fields["tutorial_list"] is JsonObject answered)
				{
					foreach (KeyValuePair<string, JsonNode> pair in steps)
					{
						answered[pair.Key] = pair.Value.DeepClone();
					}
				}
				JsonObject owned;
				foreach (string list in new[] { "equipment_list", "item_list" })
				{
					if (m_Made.TryGetValue(uuid, out owned) && fields[list] is JsonObject answeredList)
					{
						foreach (KeyValuePair<string, JsonNode> pair in owned[list].AsObject())
						{
							answeredList[pair.Key] = pair.Value.DeepClone();
						}
					}
				}
			}
		}
	}
}
