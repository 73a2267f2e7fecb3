/*
 * Checks the framework rules the game code relies on. A state machine applies a requested state on
 * its next Update, running the old state's end, then the new state's begin, then its main. A group
 * message "id@EVENT" is handled only by the controller with that id, during that controller's own
 * Update. A task runs its queued coroutines one after another, descends into nested enumerators,
 * and fires its completion callback once. The other tests check that the cipher, zip, JSON and
 * value helpers return what they were given, and that a window can reopen from its closed handler.
 */
using System.Collections;

// The framework rules the jobs rest on: state changes, event routing, tasks, and the data helpers.
public class FrameworkTests
{
	[Fact]
	public void RequestedStateChangesOnTheNextUpdateEndThenBeginThenMain()
	{
		var log = new List<string>();
		var sm = new sysStateMachine();
		sm.AddState("a", s => log.Add("a.begin"), s => log.Add("a.main"), s => log.Add("a.end"));
		sm.AddState("b", s => log.Add("b.begin:" + s.GetPrevStateName()), s => log.Add("b.main"), null);
		sm.Reset("a");
		sm.Update();
		// RequestState only queues the change, so the current state stays "a" until the next
		// Update.
		sm.RequestState("b");
		Assert.Equal("a", sm.GetCurrentStateName());
		sm.Update();
		// The first Update ran a's begin and main; the second ran a.end, then b.begin (which sees
		// "a" as the previous state), then b.main.
		Assert.Equal(new[] { "a.begin", "a.main", "a.end", "b.begin:a", "b.main" }, log);
		Assert.Equal("b", sm.GetCurrentStateName());
	}

	[Fact]
	public void ViewEventReachesOnlyTheControllerWithThatIdAndItsNamedProcess()
	{
		var group = sysEventController.AddGroup("view");
		var title = new sysEventController("view", "title");
		var other = new sysEventController("view", "other");
		string got = null;
		title.SetProcess((int)sysEventController.EventType.TOUCH, TestEvent.RETURN, msg => { got = "title:" + msg.v_int; return true; });
		other.SetProcess(TestEvent.RETURN, msg => { got = "other"; return true; });
		// The "index" field added when sending reaches the handler as msg.v_int, so "title:3"
		// shows that the payload arrived.
		group.Send("title@RETURN", msg => msg.AddField(new sysValue("index", 3)));
		// Messages are handled in each controller's own Update; "other" runs first and must not
		// see a message addressed to "title".
		other.Update();
		Assert.Null(got);
		title.Update();
		Assert.Equal("title:3", got);
		title.Release();
		other.Release();
	}

	private enum TestEvent { RETURN }

	[Fact]
	public void TaskRunsNestedCoroutinesInOrderAndCompletesOnce()
	{
		var log = new List<string>();
		int completed = 0;
		var task = new sysTask();
		task.Initialize();
		task.Add(Steps(log, "x"));
		task.Add(Steps(log, "y"));
		task.CompleteCallback(t => completed++);
		// Ten updates go past the end of both coroutines; a count of 1 shows the callback does not
		// fire again on the extra updates.
		for (int i = 0; i < 10; i++) task.Update();
		Assert.Equal(new[] { "x1", "x-inner", "x2", "y1", "y-inner", "y2" }, log);
		Assert.Equal(1, completed);
	}

	private static IEnumerator Steps(List<string> log, string name)
	{
		log.Add(name + "1");
		yield return null;
		// Yielding an enumerator makes the task run Inner to its end before the outer step
		// resumes, so "-inner" is logged between "1" and "2".
		yield return Inner(log, name);
		log.Add(name + "2");
	}

	private static IEnumerator Inner(List<string> log, string name)
	{
		log.Add(name + "-inner");
		yield return null;
	}

	[Fact]
	public void CipherAndZipRoundTrip()
	{
		var cipher = new sysCipher();
		cipher.Key = sysCipher.CreateSharedKey("test-pass");
		byte[] plain = Encoding.UTF8.GetBytes("{\"stage\":\"st01\"}");
		byte[] sealedBytes = cipher.EncryptRijndael(plain);
		Assert.NotEqual(plain, sealedBytes);
		Assert.Equal(plain, cipher.DecryptRijndael(sealedBytes));

		byte[] packed = sysZip.Compress(plain, sysZip.CompressionLevel.BEST_COMPRESSION);
		Assert.Equal(plain, sysZip.Decompress(packed));
	}

	[Fact]
	public void JsonWrapperReadsFieldsAndMissingFieldsAreEmpty()
	{
		var json = new LitJsonWrapper("{\"name\":\"abc\",\"num\":5,\"list\":[1,2]}");
		Assert.Equal("abc", json.GetFieldString("name"));
		Assert.Equal(5, json.GetFieldInt("num"));
		Assert.True(json.GetField("list").isArray);
		Assert.Equal(2, json.GetField("list").Count);
		// A field that does not exist reads as 0 and does not throw.
		Assert.Equal(0, json.GetFieldInt("missing"));
	}

	[Fact]
	public void SysJsonReadsBackTheQuotesAndBackslashesItWrites()
	{
		var write = new sysJson(sysJson.Type.OBJECT);
		var array = new sysJson(sysJson.Type.ARRAY);
		array.Add("say \"hi\"");
		write.AddField("file", "a\\b\"c\\");
		write.AddField("array", array);
		// The printed text is parsed again, so backslashes and quotes must survive escaping and
		// unescaping.
		var read = new sysJson(write.Print(false));
		Assert.Equal("a\\b\"c\\", read.GetFieldString("file"));
		// Array elements are read through dict, keyed by their index as a string.
		Assert.Equal("say \"hi\"", read.GetField("array").dict["0"].str);
	}

	/// <summary>A window's handler for its closed event may open it again; it opens and stays shown.</summary>
	[Fact]
	public void AWindowOpenedAgainWhenItClosesStaysOpen()
	{
		EngineHost.Reset();
		var go = new GameObject("window");
		// One tween is tagged for the open group and one for the close group, so both Open and
		// Close have something to play.
		go.AddComponent<TweenAlpha>().tweenGroup = NGUIBase.NGUIWindowBase.TWEEN_GRP_OPEN;
		go.AddComponent<TweenAlpha>().tweenGroup = NGUIBase.NGUIWindowBase.TWEEN_GRP_CLOSE;
		var window = go.AddComponent<NGUIBase.NGUIWindowBase>();
		int opened = 0;
		window.AddEvent(NGUIBase.NGUIWindowBase.EVENT_OPENED, desc => opened++);
		window.AddEvent(NGUIBase.NGUIWindowBase.EVENT_CLOSED, desc => window.Open());
		window.Open();
		EngineHost.Run(1.5f);
		window.Close();
		// While the close finishes, the closed handler calls Open again; the window stays active
		// and the opened event counts 2.
		EngineHost.Run(3f);
		Assert.True(go.activeSelf);
		Assert.Equal(2, opened);
	}

	[Fact]
	public void ValueConvertsBetweenTypes()
	{
		var list = new sysValueList();
		list.SetField("area", "100000");
		list.SetField("count", 3);
		Assert.Equal("100000", list.GetFieldString("area"));
		Assert.Equal(3, list.GetFieldInt("count"));
		// The int 3 that was stored reads back as the string "3".
		Assert.Equal("3", list.GetField("count").v_string);
	}
}
