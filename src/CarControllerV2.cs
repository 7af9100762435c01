using UnityEngine;
using System.Collections;

/// <summary>
/// The player's car. motorInput (-1 to 1) drives below maxSpeed (km/h) or brakes and reverses,
/// steerInput (-1 to 1) turns it, andHandBrake holds it. InterfaceManager sets the inputs and
/// calls KeyboardControlling every frame of a started game.
/// </summary>
public class CarControllerV2 : MonoBehaviour {

	public float maxSpeed = 150f;
	public float EngineTorque = 200f;
	public float Brake = 200f;
	public float handbrakeStiffness = 1f;
	public bool andHandBrake;
	public float motorInput;
	public float steerInput;
	private float steerSpeed = 60f;
	private float grip = 5f;
	private float recoverTime = 3f;
	private bool wrecked;
	private float startHealth;

	public float Speed
	{
		get { return rigidbody.velocity.magnitude * 3.6f; }
	}

	void Start()
	{
		startHealth = GetComponent<CarHealth>().health;
	}

	public bool AllWheelsOnGround()
	{
		return transform.up.y > 0.5f;
	}

	public void KeyboardControlling()
	{
		if (wrecked)
		{
			motorInput = 0;
			steerInput = 0;
			return;
		}

		if (Input.GetKey(KeyCode.UpArrow))
			motorInput = 1;
		if (Input.GetKey(KeyCode.DownArrow))
			motorInput = -1;
		if (Input.GetKey(KeyCode.LeftArrow))
			steerInput = -1;
		if (Input.GetKey(KeyCode.RightArrow))
			steerInput = 1;

		// Off its wheels the car slides to a stop on its roof or side.
		if (!AllWheelsOnGround())
		{
			rigidbody.velocity = Vector3.MoveTowards(rigidbody.velocity, Vector3.zero, 10f * Time.deltaTime);
			return;
		}

		float forwardSpeed = Vector3.Dot(rigidbody.velocity, transform.forward);
		if (motorInput > 0 && Speed < maxSpeed)
		{
			rigidbody.AddForce(transform.forward * motorInput * EngineTorque * 50f);
		}
		else if (motorInput < 0 && forwardSpeed > 0.5f)
		{
			rigidbody.AddForce(transform.forward * motorInput * Brake * 100f);
		}
		else if (motorInput < 0 && Speed < maxSpeed / 4)
		{
			rigidbody.AddForce(transform.forward * motorInput * EngineTorque * 25f);
		}

		if (andHandBrake)
		{
			rigidbody.velocity = Vector3.MoveTowards(rigidbody.velocity, Vector3.zero, handbrakeStiffness * 10f * Time.deltaTime);
		}

		// Steering turns the car about the world's up, fully from 10 m/s, and the tyres bring the
		// sideways part of the velocity round to the new heading.
		float turn = steerInput * steerSpeed * Mathf.Clamp01(Mathf.Abs(forwardSpeed) / 10f) * Mathf.Sign(forwardSpeed) * Time.deltaTime;
		transform.rotation = Quaternion.Euler(0, turn, 0) * transform.rotation;
		float along = Vector3.Dot(rigidbody.velocity, transform.forward);
		Vector3 sideways = rigidbody.velocity - transform.forward * along;
		rigidbody.velocity = transform.forward * along + sideways * (1 - Mathf.Clamp01(grip * Time.deltaTime));
	}

	public void GetTakeDown()
	{
		if (wrecked)
			return;
		wrecked = true;
		motorInput = 0;
		steerInput = 0;
		InterfaceManager.instance.DestroyedText.IsVisible = true;
		StartCoroutine(Recover());
	}

	IEnumerator Recover()
	{
		yield return new WaitForSeconds(recoverTime);
		GameManager.instance.ResetCarPosition();
		GetComponent<CarHealth>().health = startHealth;
		InterfaceManager.instance.DestroyedText.IsVisible = false;
		wrecked = false;
	}
}
