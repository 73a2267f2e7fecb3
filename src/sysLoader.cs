using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Named load requests for the views of one sysViewController, carried out by appResources:
/// built-in resources and downloaded bundles.
/// </summary>
public class sysLoader
{
	/// <summary>
	/// One named request.
	/// </summary>
	public class RequestInfo
	{
		private string					m_Name;
		private sysResources.RequestInfo	m_Request;

		public RequestInfo(string name, sysResources.RequestInfo request)
		{
			m_Name = name;
			m_Request = request;
		}

		public string name
		{
			get{ return m_Name; }
		}

		public bool isBusy
		{
			get{ return m_Request != null && m_Request.isBusy; }
		}

		/// <summary>
		/// The loaded built-in asset, or null.
		/// </summary>
		public Object asset
		{
			get{ return (m_Request != null) ? m_Request.assetObject : null; }
		}

		/// <summary>
		/// An object of the loaded resource or bundle by file name (with extension).
		/// </summary>
		public Object LoadObject(string objectName, System.Type type)
		{
			return (m_Request != null) ? m_Request.LoadObject(objectName, type, false) : null;
		}

		public void Unload()
		{
			if(m_Request != null)
			{
				m_Request.Unload();
				m_Request = null;
			}
		}
	}

	private List<RequestInfo> m_Requests = new List<RequestInfo>();

	/// <summary>
	/// Loads a built-in resource (path under FilesBuiltin, with extension).
	/// </summary>
	public RequestInfo RequestResource(string name, string path, System.Type type)
	{
		return Add(new RequestInfo(name, appResources.instance.LoadBuiltin(path, type, null, false)));
	}

	/// <summary>
	/// Loads a downloaded bundle file.
	/// </summary>
	public RequestInfo RequestFile(string name, string path)
	{
		return Add(new RequestInfo(name, appResources.instance.Load(path, null, false)));
	}

	/// <summary>
	/// true when no request is still loading.
	/// </summary>
	public bool IsLoaded()
	{
		return !m_Requests.Exists(r => r.isBusy);
	}

	/// <summary>
	/// The request with this name, or null.
	/// </summary>
	public RequestInfo GetRequestInfo(string name)
	{
		return m_Requests.Find(r => r.name == name);
	}

	/// <summary>
	/// Forgets the request and releases its resource.
	/// </summary>
	public void RemoveRequestInfo(RequestInfo info)
	{
		if(info != null && m_Requests.Remove(info))
		{
			info.Unload();
		}
	}

	private RequestInfo Add(RequestInfo info)
	{
		RemoveRequestInfo(GetRequestInfo(info.name));
		m_Requests.Add(info);
		return info;
	}
}
