using UnityEngine;
using UnityPlayer;
using Xunit;
public class H14Scratch
{
	[Fact]
	public void Box()
	{
		StreamWriter log = new StreamWriter("/tmp/h14scratch/out.txt") { AutoFlush = true };
		Console.SetOut(log); Console.SetError(log);
		string save = Directory.CreateTempSubdirectory("game-save").FullName;
		File.WriteAllText(Path.Combine(save, "playerprefs.json"), "{\"UUID\":\"0f3c2a9e-5b1d-4c7e-9a42-7d1e8b6c3f10\"}");
		using (Play play = new Play(save))
		{
			play.Do("wait 3");
			Common.Instance.valueList.SetField("area", "100000");
			Common.Instance.valueList.SetField("stage", "st01");
			while (appUserParam.current.GetPresentListNum() > 0) appUserParam.current.RemovePresentList(0);
			ManagerBase.current.LoadLevelAsync("Game");
			play.WaitFor(() => GameManager.Instance != null && GameManager.Instance.isPlay, 30);
			Collider mat = null;
			play.WaitFor(() => (mat = UnityEngine.Object.FindObjectsOfType<Item>().Where(i => i.Active && i.itemData != null && i.itemData.isMaterial).Select(i => i.GetComponent<Collider>()).FirstOrDefault()) != null, 60);
			log.WriteLine("mat " + (mat != null));
			if (mat != null) Player.Instance.SendMessage("OnTriggerEnter", mat);
			log.WriteLine("matnum " + GameItem.Instance.GetMatItemNum());
			play.WaitFor(() => GameManager.Instance.isGameClear, 200);
			play.Do("wait 10");
			foreach (string c in new[] { "tap ResultWindow/ButtonOK", "tap ResultWindow/ButtonOK", "wait 3", "show", "wait 5", "show", "tap Button_Group/01", "wait 3", "show", "tap Button_Group/01", "wait 3", "show" })
			{
				log.WriteLine("> " + c);
				log.WriteLine(play.Session.Execute(c));
			}
		}
	}
}
