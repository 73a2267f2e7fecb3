using UnityEngine;

/// <summary>
/// Boxコライダー保存用
/// </summary>
public class BoxColliderParam : MonoBehaviour {

    /// <summary>
    /// Holds a box collider's center and size; this class never applies them.
    /// </summary>
    public Vector3 center;
    public Vector3 size;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
