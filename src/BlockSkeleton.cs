/*
 * On wake, clears its own children and spawns a copy of blockPrefab as a sibling with the same
 * local position, scale and rotation; a missing prefab logs an error and spawns nothing.
 */
using UnityEngine;

public class BlockSkeleton : MonoBehaviour {

	public GameObject blockPrefab;
	
	void Awake()
    {
        foreach (Transform t in this.transform)
        {
            GameObject.Destroy(t.gameObject);
        }

		if( blockPrefab == null )
		{
			Debug.LogError( "BLOCK PREFAB is NULL! " + this.name );
			return;
		}

        GameObject block = GameObject.Instantiate(blockPrefab) as GameObject;
        // Setting the parent first makes the copied local values match the skeleton's within the
        // shared parent.
        block.transform.parent = this.transform.parent;
        block.transform.localPosition = this.transform.localPosition;
        block.transform.localScale = this.transform.localScale;
        block.transform.localEulerAngles = this.transform.localEulerAngles;
        block.SetActive(true);
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
