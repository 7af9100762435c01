using UnityEngine;

/// <summary>
/// Follows the target from behind. yawAngle swings the camera around the car, and
/// rotationDamping sets how fast it turns toward the wanted yaw.
/// </summary>
public class CarCameras : MonoBehaviour {

	public Transform target;
	public float yawAngle;
	public float rotationDamping = 3f;
	public float currentYawRotationAngle;
	public float wantedYawRotationAngle;

	private float distance = 6f;
	private float height = 2.5f;

	void LateUpdate()
	{
		if (target == null)
			return;

		wantedYawRotationAngle = target.eulerAngles.y + yawAngle;
		currentYawRotationAngle = Mathf.LerpAngle(transform.eulerAngles.y, wantedYawRotationAngle, rotationDamping * Time.deltaTime);

		transform.position = target.position - Quaternion.Euler(0, currentYawRotationAngle, 0) * Vector3.forward * distance + Vector3.up * height;
		transform.LookAt(target.position);
	}
}
