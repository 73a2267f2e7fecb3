using UnityEngine;

public class CollisionEventUpper : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnCollisionEnter(Collision collision)
    {
        Debug.Log("CALL OnCollisionEnterAAAA " + this.collider.name);
        // Forwards to the parent, which must have an OnCollisionEnter receiver because SendMessage
        // requires one by default.
        transform.parent.gameObject.SendMessage("OnCollisionEnter", collision);
    }
}
