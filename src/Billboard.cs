/*
 * Each late update faces the controller's camera, then keeps roll, zeroes local yaw and negates
 * local pitch.
 */
using UnityEngine;

/// <summary>
/// カメラのいる方向へ向かせる
/// </summary>
public class Billboard : MonoBehaviour
{
	private void LateUpdate ()
	{
		var camera = CameraController.Instance.GetComponent<Camera>();
		var cameraPosition = camera.transform.position;
		this.transform.LookAt (cameraPosition);
		var angle = transform.localEulerAngles;
		this.transform.localEulerAngles = new Vector3 (-angle.x, 0f, angle.z);
	}
}
