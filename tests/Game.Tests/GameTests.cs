using UnityEngine;
using UnityPlayer;
using Xunit;

public class GameTests
{
	[Fact]
	public void Scratch()
	{
		StreamWriter log = new StreamWriter("/tmp/h14scratch/out.txt") { AutoFlush = true };
		Console.SetOut(log);
		Console.SetError(log);
		string save = Directory.CreateTempSubdirectory("game-save").FullName;
		File.WriteAllText(Path.Combine(save, "playerprefs.json"), "{\"UUID\":\"0f3c2a9e-5b1d-4c7e-9a42-7d1e8b6c3f10\"}");
		using (Play play = new Play(save))
		{
			play.Do("wait 3");
			Common.Instance.valueList.SetField("area", "100000");
			Common.Instance.valueList.SetField("stage", Environment.GetEnvironmentVariable("H14_STAGE") ?? "st01");
			if (Environment.GetEnvironmentVariable("H14_TUTO") != null) DebugOption.Instance.sholdStart_Tutorial1 = true;
			if (Environment.GetEnvironmentVariable("H14_FORM") != null) appUserParam.current.SetUseTransform(0, Player.TransformType.HEAVY);
			while (appUserParam.current.GetPresentListNum() > 0) appUserParam.current.RemovePresentList(0);
			ManagerBase.current.LoadLevelAsync(Environment.GetEnvironmentVariable("H14_SCENE") ?? "Game");
			foreach (string c in (Environment.GetEnvironmentVariable("H14_CMDS") ?? "wait 12;show").Split(';'))
			{
				log.WriteLine("> " + c);
				if (c == "fall") { Player.Instance.transform.position = new Vector3(0, -10, 0); play.Do("wait 0.1"); }
				else if (c == "state") log.WriteLine("state=" + StateName() + " dist=" + GameManager.Instance.GetDistance() + " player=" + PlayerFSM.Instance.ActiveStateName + " events=" + string.Join(",", PlayerFSM.Instance.FsmComponent.SentEvents));
				else log.WriteLine(play.Session.Execute(c));
			}
			var lr = typeof(sysResources).GetField("m_LoadRequests", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			foreach (sysResources.RequestInfo r in (System.Collections.IList)lr.GetValue(appResources.instance))
				log.WriteLine("req " + r.keyName + " err=" + (r.error != null ? r.error.codeText + " " + r.error.subText : "-"));
		}
	}

	static string StateName()
	{
		var f = typeof(ManagerBase).GetField("m_State", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		return GameManager.Instance == null ? "-" : ((sysStateMachine)f.GetValue(GameManager.Instance)).GetCurrentStateName();
	}
}
