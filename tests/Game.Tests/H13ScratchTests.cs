using UnityEngine;
using UnityPlayer;
using Xunit;
using Xunit.Abstractions;

public class H13ScratchTests
{
	private readonly ITestOutputHelper m_Out;
	public H13ScratchTests(ITestOutputHelper output) { m_Out = output; }

	[Fact]
	public void Scratch()
	{
		string save = Directory.CreateTempSubdirectory("game-save").FullName;
		File.WriteAllText(Path.Combine(save, "playerprefs.json"), "{\"UUID\":\"abc\"}");
		using (Play play = new Play(save))
		{
			foreach (string c in new[] { "wait 10", "tap start", "wait 10", "tap ButtonYes", "wait 10", "show" })
			{
				if (c == "poll") { for (int i = 0; i < 60; i++) { var l = ManagerBase.current.viewController.GetCurrentLayer(); var b = play.Session.Find("Panel_HomeUI/ButtonBack"); m_Out.WriteLine(i + " " + l.GetId() + " opened=" + l.isOpened + " main=" + l.GetView(l.GetId()).isMainState + " enabled=" + (b != null ? b.GetComponent<UIButton>().isEnabled.ToString() : "-")); EngineHost.Step(); } continue; }
				string o = play.Session.Execute(c);
				m_Out.WriteLine("> " + c + "\n" + o);
				if (c == "show") { m_Out.WriteLine("area=" + appUserParam.current.IslandLastAreaId + " free=" + play.Session.Find("FreeRunMode/Button").GetComponent<UIButton>().isEnabled); var b = play.Session.Find("Panel_HomeUI/ButtonBack"); m_Out.WriteLine("connecting=" + appNetwork.instance.IsConnecting + " enabled=" + (b != null ? b.GetComponent<UIButton>().isEnabled.ToString() : "-") + " asked=" + string.Join(",", play.Session.Server.Asked().Select(a => a.Split(' ')[0]))); }
			}
		}
	}
}
