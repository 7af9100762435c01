/*
 * Runs one race scene: it brings up the scene's managers in a set order, spawns the player's car
 * with stats scaled by its upgrade levels, and then each frame handles flip recovery, nitro
 * refill, the countdown timer and the takedown camera. Game time is frozen until SetStart runs,
 * and the race is then handed to RaceManager. Nitro and takedowns run as coroutines that share the
 * doNitro and takedown flags with Update. The class also covers scene changes and the
 * score-sharing link.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class GameManager : MonoBehaviour {
	#region Vars
	//Singleton
	public static GameManager instance;
	
	//Player vars
	public GameObject Player;
	public CarControllerV2 playerController;
	public Rigidbody playerRigidbody;
	public SmoothFollow smoothFollow;
	public MinimapCamera minimapCamera;
	public CarHealth carHealth;
	public GameObject Lightsource;
	public Account.Car CurrentCar;
	public Transform spawnPosition;
	private bool startFlippedTimer;
	private float flippedTimer;
	public float maxNitro;
	public bool doNitro;
	public CarCameras carCamera;
	/// <summary>
	/// NonSerialized keeps the inspector from overriding this default of 3.
	/// </summary>
	[NonSerialized]
	public float origRotationDamping = 3f;

	//Spawn Vars
	private float gameLength = 6000f;
	/// <summary>
	/// Seconds counted up while startTimer is set; the time left is gameLength minus this value.
	/// </summary>
	private float gameTime;
	public bool startTimer;
	/// <summary>
	/// Counts frames, so the timer text is rewritten only every third frame.
	/// </summary>
	private int updateTimer;

	//RaceVars
	public int takeDowns;
	public int finishedAI;
	public bool playerFinished;
	private int placement = 12;
	public bool gameStarted;
	
	public bool newLevel;
	public bool timedRunCompleted;
	
	public int checkpointCounter;

	//FacebookVars
	public dfFontBase font;
	private string facebookText;
	private string facebookHighscore;

	//Sound
	public AudioSource Music;
	public AudioSource Crash;
	public AudioSource Button;
	public AudioSource One;
	public AudioSource Two;
	public AudioSource Three;
	public AudioSource Go;
	public AudioSource engineAudio;
	public AudioSource skidAudio;
	public AudioSource crashAudio;

	private bool takedown;
	private float takedownYaw;
	private GameObject takedownObject;
	#endregion

	#region Basic Methods
	/// <summary>
	/// The order matters: Account must start before the car lookup below, and RaceManager must have
	/// its races before SetPlayerValues chooses a spawn point. Time stays frozen from here until
	/// SetStart.
	/// </summary>
	private void Start() {
		instance = this;
		Time.timeScale = 0;

		//Initialize Managers
		(FindObjectOfType(typeof(Account)) as Account).startAccount();
		(FindObjectOfType(typeof(LevelManager)) as LevelManager).StartLevelManager();
		(FindObjectOfType(typeof(InterfaceManager)) as InterfaceManager).startInterfaceManager();

        if (FindObjectOfType(typeof(MinimapCamera)) as MinimapCamera)
        {
            (FindObjectOfType(typeof(MinimapCamera)) as MinimapCamera).StartMinimapCamera();
        }
		(FindObjectOfType(typeof(RoadManager)) as RoadManager).StartRoadManager();
		(FindObjectOfType(typeof(RaceManager)) as RaceManager).StartRaceManager();
		(FindObjectOfType(typeof(PrefabPoolManager)) as PrefabPoolManager).StartPrefabPoolManager();

		//Get car account info
		CurrentCar = Account.instance.Cars[Account.instance.CurrentCar];
		
		//Create player object
		SetPlayerValues();

		// These targets can only be set after SetPlayerValues has made the player object.
		smoothFollow.target = Player.transform;
		if (minimapCamera != null)
			minimapCamera.target = Player.transform;
		InterfaceManager.instance.Radar.target = Player;

		SetStart();

		//Start Race
		RaceManager.instance.StartRace();
	}

	public void SetStart()
	{
		carCamera.target = Player.transform;
		// Puts the chase camera 10 units behind the car so it does not sweep in from wherever it
		// was left.
		carCamera.transform.position = Player.transform.position - Player.transform.forward * 10f;
		Time.timeScale = 1;
		InterfaceManager.instance.Interface.IsVisible = true;

		// The gameStarted guard makes sure the launch push of 25×2000 = 50000 forward is given
		// once, even if SetStart is called again.
		if (!instance.gameStarted)
		{
			instance.gameStarted = true;
			instance.playerRigidbody.AddForce(instance.Player.transform.forward * 25*2000f);
		}
	}

	public void Update()
	{
		//Flip reset
		if (playerController != null)
		{
			// A car counts as stuck when some wheel is off the ground and it moves slower than 2.
			// Any frame that breaks this restarts the count.
			if (!playerController.AllWheelsOnGround() && playerController.Speed < 2)
			{
				startFlippedTimer = true;
			}
			else
			{
				startFlippedTimer = false;
				flippedTimer = 0f;
			}

			if (startFlippedTimer)
			{
				flippedTimer += Time.deltaTime;
				// After 2 seconds of being stuck in a row, the car is put upright again.
				if (flippedTimer >= 2f)
				{
					ResetCarPosition();
					flippedTimer = 0f;
					startFlippedTimer = false;
				}
			}

			//Nitro
			if (CurrentCar.Nitro < maxNitro)
			{
				// The refill rate is NitroBurnRate per second, capped at maxNitro. DoNitro burns
				// 50 times faster, so with a rate of 1 a full bar of 100 refills in 100 seconds.
				CurrentCar.Nitro += (CurrentCar.NitroBurnRate * Time.deltaTime * 1);

				if (CurrentCar.Nitro > maxNitro)
				{
					CurrentCar.Nitro = maxNitro;
				}

				InterfaceManager.instance.UpdateNitroBar();
			}
		}

		//Update Timer
		if (startTimer)
		{
			gameTime += Time.deltaTime;
			updateTimer += 1;

			if (updateTimer > 2)
			{
				// Shows minutes:seconds left. For example, 90 seconds left becomes "1:30"; with
				// the default length of 6000 it would show "100:00".
				InterfaceManager.instance.Timer.Text = string.Format("{0:0}:{1:00}", Mathf.Floor((gameLength - gameTime) / 60), Mathf.Floor((gameLength - gameTime) % 60));
				updateTimer = 0;
			}

			//End
			if (gameTime >= gameLength)
			{
				// This call repeats on every frame after time runs out, for as long as startTimer
				// stays set.
				RaceManager.instance.EndRace();
			}

			if (takedown)
			{
				// While a takedown is shown, the yaw is worked out again every frame so the camera
				// keeps turning toward the moving wreck.
				Vector3 delta = takedownObject.transform.position - Player.transform.position;
				Vector3 dir = Player.transform.TransformDirection(transform.forward);
				float angle = Vector3.Angle(delta, dir);
				// Vector3.Angle gives 0 to 180 degrees only, so the side of the car that the target
				// is on picks the side the camera swings to.
				float yaw = angle * Mathf.Sign(Player.transform.InverseTransformDirection(delta).x);
				carCamera.yawAngle = yaw;
			}
		}
		
		if (Input.GetKeyDown(KeyCode.LeftShift))
		{
			Player.rigidbody.AddForce(Player.transform.forward * 1000000);
		}
	}

	public void FixedUpdate()
	{
		//Update Speedometer
        if (playerController != null && InterfaceManager.instance != null)
        {
            InterfaceManager.instance.UpdateSpeed();
        }
    }

	/// <summary>
	/// Clears the per-race counters and stops the clock. gameLength is not changed here, so callers
	/// set it themselves, as StartRace does.
	/// </summary>
	public void ResetRaceData()
	{
		gameTime = 0;
		startTimer = false;
		takeDowns = 0;
		finishedAI = 0;
		playerFinished = false;
		RaceManager.instance.endRace = false;
	}

    /// <summary>
    /// Replaces the 6000-second default with this race's time limit.
    /// </summary>
    public void StartRace(float time)
	{
		ResetRaceData();

		//Timed Challenge
		gameLength = time;
	}

	public void StopTimer()
	{
		startTimer = false;
		InterfaceManager.instance.Timer.Text = "00:00";
		// Saves the time left when the clock stopped, for the race results.
		RaceManager.instance.currentRaceStats.TimeLeft = gameLength - gameTime;
	}

	public void AddTime(float time)
	{
		gameLength += time;
	}

	public void ShareToFacebook()
	{
		ShareToFacebook(
                        "https://play.google.com/store/apps/details?id=com.example.driftracing",
                        "Dust Drift Racing 3D Driver",
                        "New Highscore!",
                        facebookText,
                        "https://cdn.example/icon-w300.png",
                        "http://www.facebook.com/");
	}
	#endregion

	#region General Methods
	/// <summary>
	/// Builds a Facebook share-dialog address from the app settings in Account. Every parameter is
	/// URL-escaped so that spaces or '&amp;' in the text cannot break the query.
	/// </summary>
	private void ShareToFacebook(string linkParameter, string nameParameter,string captionParameter,
					string descriptionParameter, string pictureParameter, string redirectParameter)
	{
		Application.OpenURL(Account.instance.publicationCodes.FACEBOOK_URL +
		                    "?app_id=" + Account.instance.publicationCodes.FACEBOOK_APP_ID +
		                    "&link=" + WWW.EscapeURL(linkParameter) +
		                    "&name=" + WWW.EscapeURL(nameParameter) +
		                    "&caption=" + WWW.EscapeURL(captionParameter) +
		                    "&description=" + WWW.EscapeURL(descriptionParameter) +
		                    "&picture=" + WWW.EscapeURL(pictureParameter) +
		                    "&redirect_uri=" + WWW.EscapeURL(redirectParameter));
	}
	#endregion

	#region Player Methods
	public void SetPlayerValues()
	{
		//Set transform from raceData
		RaceManager.instance.currentIndex = UnityEngine.Random.Range(0, RaceManager.instance.Races.Count);
		// The randomly chosen race's own transform is used as the spawn point.
		Transform spawnTransform = RaceManager.instance.Races[RaceManager.instance.currentIndex].thisRace.transform;

		Player = Instantiate(CurrentCar.Model, spawnTransform.position, spawnTransform.rotation) as GameObject;//Create prefab player
		playerRigidbody = Player.GetComponent<Rigidbody>();
		playerController = Player.GetComponent<CarControllerV2>();
		carHealth = Player.GetComponent<CarHealth>();

		// Each stat moves from Start toward End in five equal steps, one per upgrade level. For
		// example, StartHealth 100, EndHealth 150 and HealthUpgrade 2 give 100 + 2 × 10 = 120;
		// level 5 reaches End.
		carHealth.health = CurrentCar.StartHealth + (CurrentCar.HealthUpgrade * ((CurrentCar.EndHealth - CurrentCar.StartHealth) / 5));
		playerController.maxSpeed = CurrentCar.StartSpeed + (CurrentCar.PowerUpgrade * ((CurrentCar.EndSpeed - CurrentCar.StartSpeed) / 5));
		playerController.EngineTorque = CurrentCar.StartTorque + (CurrentCar.TorqueUpgrade * ((CurrentCar.EndTorque - CurrentCar.StartTorque) / 5));
		playerController.Brake = CurrentCar.StartBrake + (CurrentCar.BrakeUpgrade * ((CurrentCar.EndBrake - CurrentCar.StartBrake) / 5));
		playerController.handbrakeStiffness = (CurrentCar.StartHandBrake + (CurrentCar.BrakeUpgrade * ((CurrentCar.EndHandBrake - CurrentCar.StartHandBrake) / 5)));
		
		maxNitro = CurrentCar.StartNitro + (CurrentCar.NitroUpgrade * ((CurrentCar.EndNitro - CurrentCar.StartNitro) / 5));
		// The car starts every race with a full tank.
		CurrentCar.Nitro = maxNitro;
		
		Account.instance.CarBody.mainTexture = Account.instance.Colors[CurrentCar.CarColor];
	}

	public void BoostNitro()
	{
		// Boosting only starts with more than ten times the burn rate in the tank. Once started,
		// it keeps going down to one times the burn rate.
		if ( CurrentCar.Nitro > (CurrentCar.NitroBurnRate*10)) 
		{
            // Started by name so that StopNitro can stop it with StopCoroutine(string).
            StartCoroutine("DoNitro");
			doNitro = true;
		}
	}

	public void StopNitro()
	{
		StopCoroutine("DoNitro");
		doNitro = false;
		carHealth.Nitro.gameObject.SetActive(false);
	}

	IEnumerator DoNitro()
	{
		while (CurrentCar.Nitro > CurrentCar.NitroBurnRate)
		{
			CurrentCar.Nitro -= (CurrentCar.NitroBurnRate * Time.deltaTime * 50);
		
			if (CurrentCar.Nitro < 0f)
			{
				CurrentCar.Nitro = 0f;
			}

			// Force is added once per rendered frame, so the total push depends on the frame rate.
			playerRigidbody.AddForce(Player.transform.forward * 30000);
			carHealth.Nitro.gameObject.SetActive(true);
			InterfaceManager.instance.UpdateNitroBar();
			yield return new WaitForEndOfFrame();
		}
		
		StopNitro();
		yield return 0;
	}

	public void Takedown(GameObject enemy)
	{
		Vector3 delta = enemy.transform.position - Player.transform.position;
		// The yaw sign comes from the enemy's sideways offset in the player's own space, as in
		// Update.
		Vector3 dir = Player.transform.TransformDirection(transform.forward);
		float angle = Vector3.Angle(delta, dir);
		float yaw = angle * Mathf.Sign(Player.transform.InverseTransformDirection(delta).x);
		takedownObject = enemy;
		enemy.GetComponent<SmartAICar>().GetTakeDown();
		StartCoroutine(takeDown(yaw));

		RaceManager.instance.currentRaceStats.TakeDowns++;

		//Check Endkonditions
		if(RaceManager.instance.currentRace.raceType == RaceManager.RaceType.RoadRage)
		{
			// The count goes up before this check, so with a condition of 3 the third takedown
			// ends the race. Earlier takedowns each add timePerTakedown seconds instead.
			if(RaceManager.instance.currentRaceStats.TakeDowns >= RaceManager.instance.currentRace.takedownCondition)
			{
				RaceManager.instance.EndRace();
			}
			else
			{
				gameLength = gameLength + RaceManager.instance.currentRace.timePerTakedown;
			}
		}
	}

	IEnumerator takeDown(float yaw)
	{
		// Uses unscaled time so the effect lasts 3 real seconds, even though it slows the game
		// down.
		float startTime = Time.unscaledTime;
		float takedownTime = 3f;

		carCamera.rotationDamping = 1;
		carCamera.yawAngle = yaw;
		takedown = true;
		InterfaceManager.instance.TakeDownText.IsVisible = true;

		while (startTime + takedownTime > Time.unscaledTime)
		{
			float difference = Mathf.Abs(carCamera.currentYawRotationAngle - carCamera.wantedYawRotationAngle);
			// The bigger the gap between the camera's current and wanted yaw, the faster the game
			// runs, up to a 0.5 boost. A 30° gap gives a time scale of 0.7 and damping of 1.9; a
			// gap of 50° or more gives 0.9 and 2.5.
			float timeScale = Mathf.Clamp(difference / 100,0,0.5f);
			Time.timeScale = 0.4f + timeScale;
			carCamera.rotationDamping = 1 + timeScale * 3;
			yield return new WaitForEndOfFrame();
		}

		takedown = false;
		InterfaceManager.instance.TakeDownText.IsVisible = false;
		// Puts back normal speed, the default damping and a centered camera.
		Time.timeScale = 1;
		carCamera.rotationDamping = 3f;
		carCamera.yawAngle = 0f;
		yield return 0;
	}

	public void Death()
	{
		// In MarkedMan races, the player's death ends the race. In all other race types, the car
		// is taken down instead.
		if (RaceManager.instance.currentRace.raceType == RaceManager.RaceType.MarkedMan)
		{
			RaceManager.instance.EndRace();
		}
		else
		{
			playerController.GetTakeDown();
		}
	}
	#endregion

	#region GameState Methods
	public void Quit()
	{
		// Saves progress before leaving, because loading the garage destroys this scene.
		Account.instance.Save();
		InterfaceManager.instance.LoadingScreen.IsVisible = true;
        StartCoroutine(LoadMenu());
	}

    IEnumerator LoadMenu()
    {
        AsyncOperation async = Application.LoadLevelAsync("Garage");

        yield return async;
    }

	public void Retry()
	{
        // Reloads the current scene, so Start runs again and a new car and race are chosen.
        Application.LoadLevel(Application.loadedLevel);
	}

	public void EndRun()
	{
		gameStarted = false;
		// Holds the car still after the finish: the handbrake is on and there is no throttle.
		playerController.andHandBrake = true;
		playerController.motorInput = 0;
	}

	public void StartRun()
	{
		gameStarted = true;
		Time.timeScale = 1;
	}

	public void ResetCarPosition()
	{
		// Lifts the car by 1.5 and keeps only its heading, so a car on its roof or side lands
		// upright. Its motion is cleared so it does not tip over again.
		Player.transform.position = Player.transform.position + new Vector3(0,1.5f,0);
		Player.transform.eulerAngles = new Vector3(0, Player.transform.eulerAngles.y, 0);
		playerRigidbody.angularVelocity = Vector3.zero;
		playerRigidbody.velocity = Vector3.zero;

		// Both spark emitters are turned off only when both exist.
		if (carHealth.SparksLeft != null && carHealth.SparksRight != null)
		{
			carHealth.SparksLeft.enableEmission = false;
			carHealth.SparksRight.enableEmission = false;
		}
    }
	#endregion
}
