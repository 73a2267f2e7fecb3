/*
 * Holds the top, body and animation transforms of a lock graphic so that Reset can return them to
 * their starting pose.
 */
using UnityEngine;

public class Lock : MonoBehaviour {

    public Transform topTransform;
    public Transform bodyTransform;
    public Transform animationTransform;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Zeroes the animation offset and every rotation, puts the body at y 0.5 and the top at y 21,
    /// and makes both sprites fully opaque.
    /// </summary>
    public void Reset()
    {
        animationTransform.localPosition = Vector3.zero;
        animationTransform.transform.localEulerAngles = Vector3.zero;
        bodyTransform.localPosition = new Vector3(0f, .5f, 0f);
        bodyTransform.transform.localEulerAngles = Vector3.zero;
        bodyTransform.GetComponent<UISprite>().alpha = 1;
        topTransform.localPosition = new Vector3(0f, 21f, 0f);
        topTransform.transform.localEulerAngles = Vector3.zero;
        topTransform.GetComponent<UISprite>().alpha = 1;
    }

}
