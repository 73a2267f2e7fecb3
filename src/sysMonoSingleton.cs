using UnityEngine;

/// <summary>
/// A MonoBehaviour with one instance: found in the scene, else created from the prefab
/// Resources "FilesBuiltin/Singleton/&lt;Type&gt;", else on a new GameObject. The instance
/// initialises itself once.
/// </summary>
public class sysMonoSingleton<T> : MonoBehaviour where T : sysMonoSingleton<T>
{
	private static T m_Instance = null;

	private bool m_IsInitialized = false;

	public static T instance
	{
		get
		{
			if(m_Instance == null)
			{
				m_Instance = FindObjectOfType(typeof(T)) as T;
				if(m_Instance == null)
				{
					GameObject obj = CreateObject(typeof(T));
					if(obj != null)
					{
						m_Instance = obj.GetComponent<T>();
					}
				}
				if(m_Instance != null && !m_Instance.isInitialized)
				{
					m_Instance.Initialize();
				}
			}
			return m_Instance;
		}
	}

	/// <summary>
	/// Creates the object carrying type: from the prefab "FilesBuiltin/Singleton/&lt;type name&gt;"
	/// when there is one, else a new GameObject with the component. It survives scene loads.
	/// </summary>
	public static GameObject CreateObject(System.Type type)
	{
		GameObject obj = null;
		Object prefab = Resources.Load("FilesBuiltin/Singleton/" + type.Name);
		if(prefab != null)
		{
			obj = Instantiate(prefab) as GameObject;
		}
		if(obj == null)
		{
			obj = new GameObject(type.Name);
			obj.AddComponent(type);
		}
		obj.name = type.Name;
		DontDestroyOnLoad(obj);

		sysMonoSingleton<T> component = obj.GetComponent(type) as sysMonoSingleton<T>;
		if(component != null && !component.isInitialized)
		{
			component.Initialize();
		}
		return obj;
	}

	public bool isInitialized
	{
		get{ return m_IsInitialized; }
	}

	protected void Awake()
	{
		if(!m_IsInitialized)
		{
			Initialize();
		}
	}

	protected void OnLevelWasLoaded(int level)
	{
		OnSceneLoaded(level);
	}

	public virtual void Initialize()
	{
		m_IsInitialized = true;
	}

	public virtual void OnSceneLoaded(int level)
	{
	}

	public virtual void Reset()
	{
	}

	public virtual void Release()
	{
	}

	public virtual void OnDestroy()
	{
		if(m_Instance == this)
		{
			m_Instance = null;
		}
	}

	protected virtual void Update()
	{
	}
}
