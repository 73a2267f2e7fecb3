using System.Threading;
using System.Security.Cryptography.X509Certificates;

using UnityEngine;
using Ionic.Zlib;
using System.Net.Sockets;

namespace HTTP
{
	/// <summary>
	/// Represents the state of a HTTPRequest.
	/// </summary>
	public enum RequestState
	{
		/// <summary>
		/// Numeric values are explicit so the states stay stable if converted to int.
		/// </summary>
		Waiting = 0,
		Reading = 1,// okuma
		Done = 2,		// bitti
		Timeout = 3		// zaman asimi
	}
}
