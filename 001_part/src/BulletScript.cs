using UnityEngine;

/// <summary>
/// Pins the object to the viewport position it had at start.
/// </summary>
public class BulletScript : MonoBehaviour {

	public Camera  uicamera;

	Vector2 viewportPoint;

	// Use this for initialization
	void Start () {
		// Only the x and y of the world position are converted; z is dropped.
		Vector2 a = gameObject.transform.position;
		viewportPoint = uicamera.WorldToViewportPoint(a);
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.localPosition = new Vector3(viewportPoint.x, viewportPoint.y);
	}
}
