global using System.Text;
global using System.Text.Json;
global using System.Text.Json.Nodes;
global using UnityEngine;
global using UnityPlayer;
global using Xunit;
global using static Helpers;

// Starts the game as the Player does (server stand-in in-process, scene "Title") with a fresh save
// folder, for the job tests. Dispose stops the server and clears the engine.
public sealed class Play : IDisposable
{
	public readonly Session Session;
	public readonly string SaveDir;

	public Play(string saveDir = null)
	{
		EngineHost.Reset();
		SaveDir = saveDir ?? Directory.CreateTempSubdirectory("game-save").FullName;
		Session = new Session(Session.FindRoot(), null, SaveDir);
		Session.Start();
	}

	/// <summary>A save folder holding a returning player's prefs: UUID, then PREFS (more ",key":value pairs).</summary>
	public static string SaveWith(string uuid, string prefs = "")
	{
		string save = Directory.CreateTempSubdirectory("game-save").FullName;
		File.WriteAllText(Path.Combine(save, "playerprefs.json"), "{\"UUID\":\"" + uuid + "\"" + prefs + "}");
		return save;
	}

	/// <summary>A returning player (saved UUID and PREFS) started, the server answering as its files
	/// say except for the answers given.</summary>
	public static Play Returning(string uuid, string prefs = "", params (string api, string json)[] answers)
	{
		Play play = new Play(SaveWith(uuid, prefs));
		foreach ((string api, string json) in answers)
		{
			play.Session.Server.SetAnswer(api, json);
		}
		return play;
	}

	/// <summary>Runs a typed command as a person would; fails the test on a command error.</summary>
	public string Do(string command)
	{
		string output = Session.Execute(command);
		Assert.False(output.StartsWith("no ") || output.StartsWith("usage"), command + ": " + output);
		return output;
	}

	/// <summary>Runs frames until the condition holds, at most the given seconds.</summary>
	public bool WaitFor(Func<bool> condition, float seconds = 30f)
	{
		for (float t = 0; t < seconds; t += EngineHost.FrameSeconds)
		{
			if (condition()) return true;
			EngineHost.Step();
		}
		return condition();
	}

	public string Show()
	{
		return Session.Show();
	}

	/// <summary>Also ends what the game keeps in statics for the whole process: the Facebook
	/// session, the loaded messages and the pause handles, so the next start begins as a new
	/// program would.</summary>
	public void Dispose()
	{
		Session.Dispose();
		EngineHost.Reset();
		FB.Logout();
		appLocalMessageParam.Releace();
		appMessageParam.Releace();
		sysPauseProc.PauseAll(false);
		while (sysPauseProc.Peek() != sysPauseProc.Default) sysPauseProc.Pop(sysPauseProc.Peek());
	}
}

// What the job tests read and do on the screen and the server stand-in, shared by them all.
public static class Helpers
{
	/// <summary>The top view is ID and takes input.</summary>
	public static bool ViewIsOpen(string id)
	{
		sysViewLayer layer = ManagerBase.current != null ? ManagerBase.current.viewController.GetCurrentLayer() : null;
		return layer != null && layer.GetId() == id && layer.isOpened && layer.GetView(id).isMainState;
	}

	public static void OpenView(Play play, string command, string id, float seconds = 10f)
	{
		play.Do(command);
		Assert.True(play.WaitFor(() => ViewIsOpen(id), seconds), command + " -> " + id + "\n" + play.Show());
	}

	/// <summary>Waits until the view on top is open and takes input.</summary>
	public static void Ready(Play play, string id)
	{
		Assert.True(play.WaitFor(() => Top() == id && ManagerBase.current.viewController.GetCurrentLayer().GetView(id).isMainState), play.Show() + "\nASKED " + string.Join("\n", play.Session.Server.Asked()));
		play.Do("wait 0.1");
	}

	public static string Top()
	{
		List<string> stack = Session.ViewStack();
		return stack.Count > 0 ? stack[stack.Count - 1] : null;
	}

	public static string LabelText(Play play, string path)
	{
		GameObject go = play.Session.Find(path);
		return go != null ? go.GetComponent<UILabel>().text : null;
	}

	public static string Message(string array, string sub, string field)
	{
		return appMessageParam.GetMessageArray(appMessageParam.Category.UI, array).GetString(sub, field);
	}

	/// <summary>The calls of API so far, each "api body".</summary>
	public static string[] Asked(Play play, string api)
	{
		return play.Session.Server.Asked().Where(a => a == api || a.StartsWith(api + " ")).ToArray();
	}

	/// <summary>The bodies of the calls of API so far.</summary>
	public static JsonObject[] Bodies(Play play, string api)
	{
		return Asked(play, api).Select(a => a.Length > api.Length ? JsonNode.Parse(a.Substring(api.Length + 1)).AsObject() : new JsonObject()).ToArray();
	}

	/// <summary>The server stand-in's answer file for API.</summary>
	public static JsonObject ServerFile(string api)
	{
		return JsonNode.Parse(File.ReadAllText(Path.Combine(Session.FindRoot(), "stubs", "GameServer", "api", api + ".json"))).AsObject();
	}

	/// <summary>The server's ANSWER file with CHANGE applied.</summary>
	public static string Answer(string api, Action<JsonObject> change)
	{
		JsonObject json = ServerFile(api);
		change(json);
		return json.ToJsonString();
	}

	/// <summary>How far ahead of the chopper the nearest live enemy of the stage is (MaxValue: none).</summary>
	private static float EnemyAhead()
	{
		return UnityEngine.Object.FindObjectsOfType<Enemy>().Where(e => e.IsInjected && e.EnemyFSM.IsAlive)
			.Select(e => e.transform.position.z - Player.Instance.transform.position.z).Where(z => z > 0f).DefaultIfEmpty(float.MaxValue).Min();
	}

	/// <summary>Plays the stage on until DONE (at most SECONDS), tapping as a player would when an
	/// enemy comes 3.6 ahead of the running chopper: it jumps and comes down on the enemy.</summary>
	public static bool StompUntil(Play play, Func<bool> done, float seconds)
	{
		return play.WaitFor(() =>
		{
			if (GameManager.Instance != null && GameManager.Instance.isPlay && PlayerFSM.Instance.IsRun && EnemyAhead() < 3.6f)
			{
				play.Do("tap");
			}
			return done();
		}, seconds);
	}

	/// <summary>START, the download, the news: the Home entry chain begins.</summary>
	public static void EnterHome(Play play)
	{
		play.Do("tap Anchor_Center/start");
		Assert.True(play.WaitFor(() => play.Session.Find("downloadconf/ButtonYes") != null), play.Show());
		OpenView(play, "tap downloadconf/ButtonYes", "systemNotification", 30f);
		play.Do("tap BG/Button/Ok");
	}
}
