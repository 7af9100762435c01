/*
 * Holds the camera 100 units above target, looking straight down once StartMinimapCamera has
 * turned it.
 */
using UnityEngine;

public class MinimapCamera : MonoBehaviour {

	public Transform target;
	private float height = 100f;

	public void StartMinimapCamera()
	{
		transform.eulerAngles = new Vector3(90, 0, 0);
	}

	void LateUpdate()
	{
		if (target != null)
			transform.position = target.position + Vector3.up * height;
	}
}
