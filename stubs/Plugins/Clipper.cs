// Stand-in for the Clipper native bridge (the device clipboard). Plain: Copy keeps the text in
// Clipper.Text, where a test can read it.
public static class Clipper
{
	public static string Text { get; private set; } = string.Empty;

	public static void Copy(string text)
	{
		Text = text;
	}
}
