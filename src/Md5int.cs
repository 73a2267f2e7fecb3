/// <summary>
/// An int kept in an object of its own (scores, item counts and levels); it reads and compares like
/// an int.
/// </summary>
public class Md5int
{
	private int m_Value;

	public Md5int(int value)
	{
		m_Value = value;
	}

	public int Value
	{
		get{ return m_Value; }
		set{ m_Value = value; }
	}

	public static implicit operator int(Md5int value)
	{
		return value.m_Value;
	}

	public override string ToString()
	{
		return m_Value.ToString();
	}
}
