// Stand-in for the Unity player: the start. It does Unity's part only: starts the server stand-in,
// points the game at it, builds the scenes, runs frames and turns typed commands into touches.
using System;
using System.IO;

namespace UnityPlayer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string serverUrl = null, script = null, save = null;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--server") serverUrl = args[++i];
				else if (args[i] == "--script") script = args[++i];
				else if (args[i] == "--save") save = args[++i];
			}

			using (Session session = new Session(Session.FindRoot(), serverUrl, save))
			{
				session.Start();
				TextReader input = script != null ? new StreamReader(script) : Console.In;
				string line;
				Console.Write("> ");
				while (!session.Quit && (line = input.ReadLine()) != null)
				{
					if (script != null) Console.WriteLine(line);
					string output = session.Execute(line);
					if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
					if (!session.Quit) Console.Write("> ");
				}
			}
			return 0;
		}
	}
}
