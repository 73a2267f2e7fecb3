using UnityEngine;

/// <summary>
/// A place holder inside a block of a chunk (block.prefab of a stage) standing where the chunk
/// puts an enemy, an item or a gimmick. Create places the thing as a child of the dummy, Destroy
/// takes it away again: enemies and items go back to PoolManager, so a recycled chunk places
/// fresh ones when it comes back. Gimmick dummies place their gimmick once (Block.PostSetup) and
/// keep it; the block shows it again whenever it becomes active.
/// </summary>
public class appDummy : MonoBehaviour
{
	public enum Type
	{
		ENEMY,		// a pooled Enemy with the model of enemyType and the appEnemyParam data of id
		ITEM,		// a pooled Item drawn from the appItemParam generator id
		GIMMICK,	// a copy of prefab, named as the prefab
	}

	// What the dummy places (a prefab sets it; "type" there names the component class).
	public Type kind = Type.ENEMY;
	public string id = string.Empty;
	public EnemyModel.EnemyType enemyType;
	public GameObject prefab;

	// What Create placed, until Destroy takes it back.
	private GameObject m_Object;

	public bool IsGimmick
	{
		get { return kind == Type.GIMMICK; }
	}

	public GameObject CreatedObject
	{
		get { return m_Object; }
	}

	/// <summary>
	/// Places the enemy, item or gimmick on the dummy. The chunk is the one asking (for enemies and
	/// items Chunk.InstantiateDummy hands the player's current chunk); the thing always goes to the
	/// dummy's own place. Does nothing while something placed earlier is still there.
	/// </summary>
	public void Create(Chunk chunk)
	{
		if (m_Object != null)
		{
			return;
		}
		switch (kind)
		{
			case Type.ENEMY:
				m_Object = CreateEnemy();
				break;
			case Type.ITEM:
				m_Object = CreateItem();
				break;
			case Type.GIMMICK:
				m_Object = CreateGimmick();
				break;
		}
	}

	/// <summary>
	/// Takes back what Create placed. An enemy knocked away or an item collected has already gone
	/// back to the pool by itself and is left there.
	/// </summary>
	public void Destroy()
	{
		if (m_Object == null)
		{
			return;
		}
		if (m_Object.transform.parent == transform)
		{
			switch (kind)
			{
				case Type.ENEMY:
					PoolManager.Instance.Enqueue(m_Object);
					break;
				case Type.ITEM:
					Item item = m_Object.GetComponent<Item>();
					PoolManager.Instance.EnqueueItem(item.itemData, m_Object);
					break;
				case Type.GIMMICK:
					Object.Destroy(m_Object);
					break;
			}
		}
		m_Object = null;
	}

	private GameObject CreateEnemy()
	{
		if (PoolManager.Instance == null || PoolManager.Instance.enemyPrefab == null)
		{
			return null;
		}
		GameObject go = PoolManager.Instance.DequeueEnemy();
		go.transform.parent = transform;
		Enemy enemy = go.GetComponent<Enemy>();
		// Reset puts the enemy on the dummy (local position zero).
		enemy.Reset();
		foreach (Transform child in go.transform)
		{
			EnemyModel model = child.GetComponent<EnemyModel>();
			if (model != null && model.enemyType == enemyType)
			{
				enemy.InjectEnemyType(child.gameObject, id);
				break;
			}
		}
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// The generator places something with its incidence (percent); which of its items is drawn by
	/// their lottery weights.
	/// </summary>
	private GameObject CreateItem()
	{
		if (PoolManager.Instance == null)
		{
			return null;
		}
		appItemParam.ItemRootGenerator root = appItemParam.GetItemRoot(id);
		if (root == null || root.GetDataNum() == 0)
		{
			return null;
		}
		if (Random.Range(0f, 100f) >= root.Incidence)
		{
			return null;
		}

		float total = 0f;
		for (int i = 0; i < root.GetDataNum(); i++)
		{
			total += root.GetData(i).Lottery;
		}
		float draw = Random.Range(0f, total);
		appItemParam.ItemGenerator generator = root.GetData(root.GetDataNum() - 1);
		for (int i = 0; i < root.GetDataNum(); i++)
		{
			draw -= root.GetData(i).Lottery;
			if (draw < 0f)
			{
				generator = root.GetData(i);
				break;
			}
		}

		appItemParam.ItemData itemData = appItemParam.GetItemData(generator.GetId());
		if (itemData == null)
		{
			return null;
		}
		GameObject go = PoolManager.Instance.DequeueItem(itemData);
		if (go == null)
		{
			return null;
		}
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.GetComponent<Item>().Active = true;
		return go;
	}

	private GameObject CreateGimmick()
	{
		if (prefab == null)
		{
			return null;
		}
		GameObject go = Object.Instantiate(prefab) as GameObject;
		// The gimmick is told by its name (GameObjectExtension.IsGimmick*Root), so the copy keeps it.
		go.name = prefab.name;
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		return go;
	}
}
