/*
 * Class whose four static logging methods, Log, LogBreak, LogWarning and LogError, have empty
 * bodies, so any message passed to them is dropped.
 */
using UnityEngine;


[AddComponentMenu("Scripts/System/Debug/sysDebugMenu")]
public class sysDebugMenu : sysMonoSingleton<sysDebugMenu>
{
	/////////////////////////////////////////////////////////////////////////////////
	static public void	Log( string log )
	{
	}
	
	static public void	LogBreak( string log )
	{
	}
	
	static public void	LogWarning( string log )
	{
	}
	
	static public void	LogError( string log )
	{
	}
}
