using UnityEngine;
using UnityPlayer;
using Xunit;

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
