using UnityEngine;

/// <summary>
/// Drives an AI car through its Rigidbody, below maxSpeed (km/h), toward the player when
/// Aggressive, else along the race's waypoints, else toward RaceManager.navigationTarget.
/// </summary>
public class SmartAICar : MonoBehaviour {

	public Transform instance;
	public float maxSpeed = 100f;
	public bool Aggressive;
	public bool finished;
	public Transform forcePosRight;
	public Transform forcePosLeft;

	private float acceleration = 8f;
	private bool wrecked;
	private int waypoint;

	void FixedUpdate()
	{
		if (wrecked)
			return;
		Transform target = GetTarget();
		if (target == null)
			return;

		transform.LookAt(new Vector3(target.position.x, transform.position.y, target.position.z));
		if (rigidbody.velocity.magnitude * 3.6f < maxSpeed)
		{
			rigidbody.AddForce(transform.forward * rigidbody.mass * acceleration);
		}
		rigidbody.velocity = transform.forward * Vector3.Dot(rigidbody.velocity, transform.forward);
	}

	Transform GetTarget()
	{
		if (Aggressive)
			return GameManager.instance.Player.transform;

		RaceManager.Race race = RaceManager.instance.currentRace;
		if (race == null || race.Waypoints.Count == 0)
			return RaceManager.instance.navigationTarget;

		// Waypoints are taken in order; the last one is kept once reached.
		if (waypoint >= race.Waypoints.Count)
			waypoint = 0;
		if (waypoint < race.Waypoints.Count - 1 && Vector3.Distance(transform.position, race.Waypoints[waypoint].position) < 10f)
			waypoint++;
		return race.Waypoints[waypoint];
	}

	public void GetTakeDown()
	{
		wrecked = true;
	}
}
