using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RaceManager : MonoBehaviour {
	public static RaceManager instance;

	[System.Serializable]
	public class Race
	{
		public BoxCollider trigger;
		public RaceObject.Race thisRace;
		public RaceManager.RaceType raceType;
		public List<Transform>	 Waypoints = new List<Transform>();
		public List<Transform>	 Enemies = new List<Transform>();
		public List<Transform>	 SpawnPoints = new List<Transform>();
		public bool discovered;
		public bool completed;
		public float timeToComplete;
		public int takedownCondition;
		public float timePerTakedown;
		public Transform playerSpawn;
		public dfControl WorldMapIcon;
	}

	public class RaceStats
	{
		public float StartTime;
		public float TimeLeft;
		public int TakeDowns;
		public float TrackTime;
		public int Placement;
		public int AIFinished;
		public bool PlayerWon;
	}

	public List<Race> Races = new List<Race>();
	public List<string> RaceDescriptions = new List<string>();
	
	public RaceObject.Race closestRace;

	public Race currentRace;
	public int currentIndex = -1;
	public bool RaceStarted = false;
	public bool RaceWarmup = false;
	private float currentDistance = 0;

	public RaceStats currentRaceStats;

	private float maxDistance = 200; //Range in meters
	private float minDistance = 100; //Range in meters
	public bool endRace = false;
	[System.Serializable]
	public enum RaceType{
		Race,
		TimedRace,
		RoadRage,
		MarkedMan,
		GangTutorial,
		GangRace,
		GangTimed,
		GangMarked,
		BossRace,
	};
	public Transform RoadBlocks;
	public GameObject RoadBlockModel;
	private int maxConstructerCount;
	public List<int> constructedRace = new List<int>();

	void Update(){
		if (RaceStarted) {
			UpdateLogic();
		}
	}
	void FixedUpdate(){
		if(currentRace != null){
			if(currentRace.raceType == RaceType.RoadRage || currentRace.raceType == RaceType.MarkedMan){
				CheckAIPositioning();
			}
		}
		if(RaceStarted && currentArrowTarget < currentRace.Waypoints.Count){
			UpdateArrow();
		}
		CheckClosestRace();
	}

	private int ArrowUpdateCounter = 0;
	void UpdateArrow(){
		if (ArrowUpdateCounter < 3) {
			ArrowUpdateCounter++;
			return;
		}
		if (Vector3.Distance(GameManager.instance.Player.transform.position, currentRace.Waypoints [currentArrowTarget].position) < 75 && currentArrowTarget < (currentRace.Waypoints.Count-1)) {
			currentArrowTarget++;
		}

		float threshhold = -150f;
		if (InterfaceManager.instance.WrongWay.IsVisible && Vector3.Dot(GameManager.instance.Player.transform.forward, currentRace.Waypoints [currentArrowTarget].position - GameManager.instance.Player.transform.position) >= threshhold) {
			InterfaceManager.instance.WrongWay.IsVisible = false;
		}
		else if(Vector3.Dot(GameManager.instance.Player.transform.forward, currentRace.Waypoints [currentArrowTarget].position - GameManager.instance.Player.transform.position) < threshhold){
			InterfaceManager.instance.WrongWay.IsVisible = true;
		}

		navigationTarget = currentRace.Waypoints [currentArrowTarget];
		ArrowUpdateCounter = 0;
	}
	private int currentArrowTarget = 0;

	void SetClosestRace(Transform start){
		float shortestDist = 0;
		RaceObject.Race shortest = null;
		foreach(RaceObject.Race race in GameObject.FindObjectsOfType(typeof(RaceObject.Race)) as RaceObject.Race[])
		{
			if(shortest == null)
			{
				shortest = race;
				shortestDist = Vector3.Distance(start.position, race.transform.position);
			}else{
				if(Vector3.Distance(start.position, race.transform.position) < shortestDist)
				{
					shortest = race;
					shortestDist = Vector3.Distance(start.position, race.transform.position);
				}
			}
		}
		closestRace = shortest;
	}


	void CheckClosestRace(){
		if (GameManager.instance.Player == null) {
			return;
		}
		if (RaceWarmup || RaceStarted) {
			return;
		}
		float shortestDist = Vector3.Distance(GameManager.instance.Player.transform.position, closestRace.transform.position);
		RaceObject.Race shortest = closestRace;
		foreach(RaceObject.Race.Connection connection in closestRace.connections)
		{
			if(Vector3.Distance(GameManager.instance.Player.transform.position, Races[connection.connection].thisRace.transform.position) < shortestDist)
			{
				shortest = Races[connection.connection].thisRace;
				shortestDist = Vector3.Distance(GameManager.instance.Player.transform.position, Races[connection.connection].thisRace.transform.position);
			}
		}
		if(closestRace != shortest)
		{
			closestRace = shortest;
		}else if(shortestDist > 150){
			SetClosestRace(GameManager.instance.Player.transform);
		}
	}

	public void RemoveAllAI()
	{
		List<Transform> AIsInSceneTemp = new List<Transform>(AIsInScene);
		AIsInSceneTemp.ForEach(child => Destroy(child.gameObject));
		AIsInScene.Clear();
		AIsPresent = 0;
	}

	public void StartRaceManager(){
		instance = this;

		Load ();
		foreach (Transform block in RoadBlocks.transform) {
			block.gameObject.SetActive (false);
		}

		SetClosestRace (LevelManager.instance.GetLastGarage());
	}



	private List<Transform> AIsInScene = new List<Transform> ();
	private int AIsPresent;
	bool spawningAI = false;

	private int checkInt;
	private void CheckAIPositioning(){
		if (AIsInScene.Count == 0) {
			return;
		}
		if (checkInt >= AIsInScene.Count) {
			checkInt = Random.Range (0, AIsInScene.Count);
		}


		Transform ai = AIsInScene [checkInt];
		Vector3 other = GameManager.instance.Player.transform.TransformDirection (Vector3.forward);
		Vector3 orient = ai.position - GameManager.instance.Player.transform.position;
		if ((Vector3.Dot (other, orient) < 0f && (Vector3.Distance (ai.position, GameManager.instance.Player.transform.position) > 35)) || (Vector3.Distance (ai.position, GameManager.instance.Player.transform.position) > 160)) {
			AIsInScene.Remove (ai);
			Object.DestroyImmediate (ai.gameObject);
			AIsPresent--;
		}
		checkInt++;
	}

	public void SetAITarget(RaceObject.Race race){
		Transform shortest = null;
		float shortestDist = 180;
		foreach(RaceObject.Race.Connection connection in race.connections){
			float dist = Vector3.Angle(Races[connection.connection].thisRace.transform.position - GameManager.instance.Player.transform.position, GameManager.instance.Player.transform.forward);
			if (dist < shortestDist) {
				shortest = Races[connection.connection].thisRace.transform;
				shortestDist = dist;
			}
		}
		lastRace = race;
		navigationTarget = shortest;
	}

	RaceObject.Race lastRace = null;
	private void UpdateLogic(){
		if(currentRace.raceType == RaceType.RoadRage){
			if(lastTime + checkTime < Time.time){
				CheckAI (false);
				CheckAIPositioning();
				lastTime = Time.time;
			}
		}
		if(currentRace.raceType == RaceType.MarkedMan || currentRace.raceType == RaceType.GangMarked){
			if(lastTime + checkTime < Time.time){
				CheckAI (false);
				CheckAIPositioning();
				lastTime = Time.time;
			}
		}
	}

	public Transform navigationTarget;
	private float checkTime = 1;
	private float lastTime = -100;
	private float density = 4;

	public void CheckAI(bool aggressive){
		if (spawningAI) {
			return;
		}
		if (AIsPresent < density) {
			StartCoroutine (SpawnAIs (AIsPresent, aggressive));
		}
	}
	IEnumerator SpawnAIs(int _currentAIs, bool aggressive){
		spawningAI = true;
		while (AIsPresent < density) {
			SpawnAI (aggressive);
			yield return new WaitForSeconds (1);
		}
		spawningAI = false;
	}

	public void SpawnAI(bool aggressive){
		if (GameManager.instance.playerController.Speed < 30) {
			return;
		}
		Transform AIType;
		if (currentRace.raceType == RaceType.GangMarked)
		{
			int level = Mathf.FloorToInt(Account.instance.LevelCareer/4);
			AIType = Account.instance.Career[level].CarType.transform;
		}else{
			AIType = PrefabPoolManager.instance.SpawnAI();
		}

		Transform ai = Instantiate (AIType, Vector3.zero, Quaternion.identity) as Transform;
		int side = Random.Range (0, 2) == 1 ? 1 : -1;
		Vector3 pos = GameManager.instance.Player.transform.position + GameManager.instance.Player.transform.forward * -7.5f + new Vector3(GameManager.instance.Player.transform.forward.z,0,-GameManager.instance.Player.transform.forward.x)*(5*side);
		ai.position = pos + new Vector3 (0, 1.5f, 0);
		ai.transform.LookAt (instance.navigationTarget.position);
		ai.GetComponent<SmartAICar> ().instance = ai;
		ai.GetComponent<SmartAICar> ().maxSpeed = GameManager.instance.playerController.maxSpeed*1.25f;
		AIsInScene.Add (ai);
		AIsPresent++;
		ai.rigidbody.AddForce (ai.transform.forward*GameManager.instance.playerController.Speed*25000);
	}

	public void EndRace(){
		StartCoroutine (EndRaceScreen ());
	}

	private IEnumerator EndRaceScreen(){
		if (currentRace.raceType == RaceType.Race || currentRace.raceType == RaceType.GangRace || currentRace.raceType == RaceType.GangTutorial || currentRace.raceType == RaceType.BossRace) {
			int place = currentRaceStats.AIFinished + 1;
			string placement = string.Empty;
			if(place == 1){placement = "1st";}
			else if(place == 2){placement = "2nd";}
			else if(place == 3){placement = "3rd";}
			else if(place == 4){placement = "4th";}
			InterfaceManager.instance.RaceEndedText.Text = "You finished " + placement + " place!";
		} else if (currentRace.raceType == RaceType.TimedRace || currentRace.raceType == RaceType.GangTimed) {
			float time = Time.time - currentRaceStats.StartTime;
			InterfaceManager.instance.RaceEndedText.Text = "You finished in " + string.Format("{0:0}:{1:00}", Mathf.Floor(time / 60), Mathf.Floor(time % 60));
		} else if (currentRace.raceType == RaceType.MarkedMan || currentRace.raceType == RaceType.GangMarked) {
			float time = Time.time - currentRaceStats.StartTime;
			InterfaceManager.instance.RaceEndedText.Text = "You survived!";
		} 
		InterfaceManager.instance.RaceEnded.IsVisible = true;
		yield return new WaitForSeconds (2.5f);
		EndRaceLogic ();
		yield return null;
	}

	private void EndRaceLogic()
	{
		if(endRace){return;}
		endRace = true;
		if (currentRace == null) {
			GameManager.instance.ResetRaceData ();
			return;
		}
		if (currentRace.raceType == RaceType.Race) {
			if (GameManager.instance.playerFinished) {
				currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
				currentRaceStats.Placement = currentRaceStats.AIFinished + 1;
				if (currentRaceStats.Placement == 1) {
					currentRaceStats.PlayerWon = true;
					Account.instance.LevelRace++;
				}
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				currentRace.completed = true;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End Race", "Won");
				#endif	
			} else {
				currentRaceStats.PlayerWon = false;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End Race", "Lose");
				#endif	
			}
		} else if (currentRace.raceType == RaceType.TimedRace) {
			GameManager.instance.StopTimer ();
			if (GameManager.instance.playerFinished) {
				currentRaceStats.PlayerWon = true;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				currentRace.completed = true;
				Account.instance.LevelTimed++;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End TimedRace", "Won");
				#endif	
			} else {
				currentRaceStats.PlayerWon = false;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End TimedRace", "Lose");
				#endif	
			}
		} else if (currentRace.raceType == RaceType.MarkedMan) {
			if (GameManager.instance.playerFinished) {
				currentRaceStats.PlayerWon = true;
				currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				currentRace.completed = true;
				Account.instance.LevelMarked++;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End MarkedMan", "Won");
				#endif	
			} else {
				currentRaceStats.PlayerWon = false;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End MarkedMan", "Lose");
				#endif	
			}
		} else if (currentRace.raceType == RaceType.RoadRage) {
			GameManager.instance.StopTimer ();
			if (currentRaceStats.TakeDowns >= RaceManager.instance.currentRace.takedownCondition) {
				currentRaceStats.PlayerWon = true;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				currentRace.completed = true;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End RoadRage", "Won");
				#endif	
			} else {
				currentRaceStats.PlayerWon = false;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End RoadRage", "Lose");
				#endif	
			}
		} else if (currentRace.raceType == RaceType.GangTutorial) {
			if (GameManager.instance.playerFinished) {
				currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
				currentRaceStats.Placement = currentRaceStats.AIFinished + 1;
				if (currentRaceStats.Placement == 1) {
					currentRaceStats.PlayerWon = true;
					Account.instance.TutorialState++;
				}
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				currentRace.completed = true;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End GangTutorial", "Won");
				#endif	
			} else {
				currentRaceStats.PlayerWon = false;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End GangTutorial", "Lose");
				#endif	
			}
		} else if (currentRace.raceType == RaceType.GangRace) {
			if (GameManager.instance.playerFinished) {
				currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
				currentRaceStats.Placement = currentRaceStats.AIFinished + 1;
				if (currentRaceStats.Placement == 1) {
					currentRaceStats.PlayerWon = true;
					Account.instance.LevelCareer++;
				}
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				currentRace.completed = true;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End GangRace", "Won");
				#endif	
			} else {
				currentRaceStats.PlayerWon = false;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End GangRace", "Lose");
				#endif	
			}
		} else if (currentRace.raceType == RaceType.GangTimed) {
			GameManager.instance.StopTimer ();
			if (GameManager.instance.playerFinished) {
				currentRaceStats.PlayerWon = true;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				currentRace.completed = true;
				Account.instance.LevelCareer++;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End GangTimed", "Won");
				#endif	
			} else {
				currentRaceStats.PlayerWon = false;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End GangTimed", "Lose");
				#endif	
			}
		} else if (currentRace.raceType == RaceType.GangMarked) {
			if (GameManager.instance.playerFinished) {
				currentRaceStats.PlayerWon = true;
				currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				currentRace.completed = true;
				Account.instance.LevelCareer++;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End GangMarked", "Won");
				#endif	
			} else {
				currentRaceStats.PlayerWon = false;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End GangMarked", "Lose");
				#endif	
			}
		} else if (currentRace.raceType == RaceType.BossRace) {
			if (GameManager.instance.playerFinished) {
				currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
				currentRaceStats.Placement = currentRaceStats.AIFinished + 1;
				currentRaceStats.PlayerWon = true;
				InterfaceManager.instance.ShowEndScreen (currentRaceStats);
				currentRace.completed = true;
				Account.instance.LevelCareer++;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End BossRace", "Won");
				#endif	
			} else {
				currentRaceStats.PlayerWon = false;
				#if UNITY_ANDROID
				Analytics.gua.sendEventHit("End BossRace", "Lose");
				#endif	
			}
		}
		Account.instance.Save ();

		int rc = PlayerPrefs.GetInt("RateCounter");
		PlayerPrefs.SetInt("RateCounter", rc + 1);
	}


	public void CreateRace()
	{

		if (currentRace.raceType == RaceType.Race) {
			GameManager.instance.ResetRaceData ();
			ConstructRoute ();
			SpawnAIAtStart ();
			InterfaceManager.instance.OpenStartRace ();
			#if UNITY_ANDROID
			Analytics.gua.sendEventHit("Start Race", "Race");
			#endif	
		} else if (currentRace.raceType == RaceType.TimedRace) {
			ConstructRoute ();
			GameManager.instance.StartRace (currentRace.timeToComplete);
			SpawnPlayerAtStart ();
			InterfaceManager.instance.OpenStartRace ();
			#if UNITY_ANDROID
			Analytics.gua.sendEventHit("Start TimedRace", "TimedRace");
			#endif	
		} else if (currentRace.raceType == RaceType.RoadRage) {
			ClearRoute();
			currentRace.timeToComplete = 30;
			currentRace.takedownCondition = Account.instance.Level + 3;
			currentRace.timePerTakedown = 20;
			GameManager.instance.StartRace (currentRace.timeToComplete);
			SetAITarget(currentRace.thisRace);
			instance.CountDown ();
			#if UNITY_ANDROID
			Analytics.gua.sendEventHit("Start RoadRage", "RoadRage");
			#endif	
		} else if (currentRace.raceType == RaceType.MarkedMan) {
			ConstructRoute ();
			GameManager.instance.StartRace (currentRace.timeToComplete);
			SpawnPlayerAtStart ();
			SetAITarget (currentRace.thisRace);
			InterfaceManager.instance.OpenStartRace ();
			#if UNITY_ANDROID
			Analytics.gua.sendEventHit("Start MarkedMan", "MarkedMan");
			#endif	
		} else if (currentRace.raceType == RaceType.GangTutorial) {
			GameManager.instance.ResetRaceData ();
			ConstructRoute ();
			SpawnGangAtStart (0.50f);
			InterfaceManager.instance.OpenStartRace ();
			#if UNITY_ANDROID
			Analytics.gua.sendEventHit("Start Race", "GangTutorial");
			#endif	
		} else if (currentRace.raceType == RaceType.GangRace) {
			GameManager.instance.ResetRaceData ();
			ConstructRoute ();
			SpawnGangAtStart();
			InterfaceManager.instance.OpenStartRace ();
			#if UNITY_ANDROID
			Analytics.gua.sendEventHit("Start Race", "GangRace");
			#endif	
		} else if (currentRace.raceType == RaceType.GangTimed) {
			ConstructRoute ();
			GameManager.instance.StartRace (currentRace.timeToComplete);
			SpawnPlayerAtStart ();
			InterfaceManager.instance.OpenStartRace ();
			#if UNITY_ANDROID
			Analytics.gua.sendEventHit("Start TimedRace", "GangTimed");
			#endif	
		} else if (currentRace.raceType == RaceType.GangMarked) {
			ConstructRoute ();
			GameManager.instance.StartRace (currentRace.timeToComplete);
			SpawnPlayerAtStart ();
			SetAITarget (currentRace.thisRace);
			InterfaceManager.instance.OpenStartRace ();
			#if UNITY_ANDROID
			Analytics.gua.sendEventHit("Start MarkedMan", "GangMarked");
			#endif	
		} else if (currentRace.raceType == RaceType.BossRace) {
			GameManager.instance.ResetRaceData ();
			ConstructRoute ();
			SpawnBossAtStart ();
			InterfaceManager.instance.OpenStartRace ();
			#if UNITY_ANDROID
			Analytics.gua.sendEventHit("Start Race", "BossRace");
			#endif	
		}
		maxConstructerCount = 0;
	}

	public void SpawnBossAtStart(){
		int level = Mathf.FloorToInt(Account.instance.LevelCareer/4);

		Transform AICar = Account.instance.Career [level].CarType.transform;
		Transform ai = Instantiate (AICar, Vector3.zero, Quaternion.identity) as Transform;
		ai.position = new Vector3 (currentRace.SpawnPoints [0].position.x, currentRace.SpawnPoints [0].position.y, currentRace.SpawnPoints [0].position.z);
		ai.transform.LookAt (currentRace.Waypoints [0].position);

		Account.instance.Career [level].Body.mainTexture = Account.instance.Career [level].BossSkin;

		SmartAICar s = ai.GetComponent<SmartAICar> ();
		s.Aggressive = false;
		s.finished = false;
		s.maxSpeed = GameManager.instance.playerController.maxSpeed * (1 + (Account.instance.LevelCareer * (1f/Account.instance.MaxLevel)));
		AIsInScene.Add (ai);

		GameManager.instance.Player.transform.position = new Vector3 (currentRace.SpawnPoints [1].position.x, currentRace.SpawnPoints [1].position.y + 1.5f, currentRace.SpawnPoints [1].position.z);
		GameManager.instance.Player.transform.LookAt (currentRace.Waypoints [0].position);
	}

	public void SpawnGangAtStart(float customMaxspeed = 0)
	{
		//Player is 3
		int level = Mathf.FloorToInt(Account.instance.LevelCareer/4);
		for (int i = 0; i < 3; i++) {
			Transform AICar = Account.instance.Career [level].CarType.transform;
			Transform ai = Instantiate (AICar, Vector3.zero, Quaternion.identity) as Transform;
			ai.position = new Vector3 (currentRace.SpawnPoints [i].position.x, currentRace.SpawnPoints [i].position.y, currentRace.SpawnPoints [i].position.z);
			ai.transform.LookAt (currentRace.Waypoints [0].position);
			if(Account.instance.Career[level].MemberSkin != null)
			{
				Account.instance.Career [level].Body.mainTexture = Account.instance.Career [level].MemberSkin;
			}else{
				Account.instance.Career [level].Body.mainTexture = Account.instance.Career [level].BossSkin;
			}

			SmartAICar s = ai.GetComponent<SmartAICar> ();
			s.Aggressive = false;
			s.finished = false;
			float powerUpScore = (Account.instance.Cars.Count * ((float)Account.instance.LevelCareer/Account.instance.MaxLevel));
			if(customMaxspeed > 0){
				s.maxSpeed = GameManager.instance.playerController.maxSpeed * customMaxspeed;
			}else{
				s.maxSpeed = GameManager.instance.playerController.maxSpeed * (1 + (Account.instance.LevelCareer * (1f/Account.instance.MaxLevel) + powerUpScore/4));
			}
			AIsInScene.Add (ai);
		}

		GameManager.instance.Player.transform.position = new Vector3 (currentRace.SpawnPoints [3].position.x, currentRace.SpawnPoints [3].position.y + 1.5f, currentRace.SpawnPoints [3].position.z);
		GameManager.instance.Player.transform.LookAt (currentRace.Waypoints [0].position);
	}

	public void SpawnAIAtStart()
	{
		for (int i = 0; i < 3; i++) {
			Transform AICar = PrefabPoolManager.instance.SpawnAI ();
			Transform ai = Instantiate (AICar, Vector3.zero, Quaternion.identity) as Transform;
			ai.position = new Vector3 (currentRace.SpawnPoints [i].position.x, currentRace.SpawnPoints [i].position.y, currentRace.SpawnPoints [i].position.z);
			ai.transform.LookAt (currentRace.Waypoints [0].position);

			SmartAICar s = ai.GetComponent<SmartAICar> ();
			s.Aggressive = false;
			s.finished = false;
			s.maxSpeed = GameManager.instance.playerController.maxSpeed * (1 + Account.instance.LevelRace * (1f/Account.instance.MaxLevel)) ;
			AIsInScene.Add (ai);
		}

		GameManager.instance.Player.transform.position = new Vector3 (currentRace.SpawnPoints [3].position.x, currentRace.SpawnPoints [3].position.y + 1.5f, currentRace.SpawnPoints [3].position.z);
		GameManager.instance.Player.transform.LookAt (currentRace.Waypoints [0].position);
	}
	public void SpawnPlayerAtStart(){
		GameManager.instance.Player.transform.position = new Vector3 (currentRace.thisRace.transform.position.x, GameManager.instance.Player.transform.position.y, currentRace.thisRace.transform.position.z);
		GameManager.instance.Player.transform.LookAt (currentRace.Waypoints [0].position);
	}

	public Color GetColor(RaceObject.Race race){
		if (Races [race.index].raceType == RaceManager.RaceType.Race) {
			return new Color (0f, 0f, 0.7f, 1);
		} else if (Races [race.index].raceType == RaceManager.RaceType.RoadRage) {
			return new Color (0.7f, 0f, 0f, 1);
		} else if (Races [race.index].raceType == RaceManager.RaceType.TimedRace) {
			return new Color (0f, 0.7f, 0f, 1);
		} else if (Races [race.index].raceType == RaceManager.RaceType.MarkedMan) {
			return new Color (1f, 0.7f, 0f, 1);
		} else {
			return Color.white;
		}
	}

	public void ClearRace()
	{
		ClearRoute ();
		currentIndex = -1;
		RaceStarted = false;
		RaceWarmup = false;
		currentRace = null;
		if (currentFinish != null) {
			currentFinish.isFinish = false;
		}
		currentFinish = null;
		foreach(MinimapColor map in GameObject.FindObjectsOfType(typeof(MinimapColor)) as MinimapColor[])
		{
			map.partOfRace = false;
		}
		RemoveAllAI ();
	}

	public void ClearRoute()
	{
		foreach (Transform block in RoadBlocks.transform) {
			block.gameObject.SetActive(false);
		}

		constructedRace.Clear ();
	}

	private BrakeZone currentFinish;
	public void ConstructRoute()
	{
		constructedRace.Clear ();
		currentDistance = 0f;
		maxDistance = Account.instance.Level * 200;
		minDistance = maxDistance / 2;
		maxConstructerCount++;
		constructedRace.Add (currentIndex);
		GetConnection (currentIndex);
	}

	public void RaceConstructed(){
		if (maxConstructerCount < 5) {
			if (currentDistance < minDistance) {
				ConstructRoute ();
				return;
			}
		}
		foreach (Transform block in RoadBlocks.transform) {
			block.gameObject.SetActive(true);
			block.GetComponent<BoxCollider>().isTrigger = false;
			block.GetChild(0).gameObject.SetActive(true);
			block.GetComponent<BrakeZone>().isFinish = false;
		}
		foreach(MinimapColor map in GameObject.FindObjectsOfType(typeof(MinimapColor)) as MinimapColor[])
		{
			map.partOfRace = false;
		}
		currentRace.Waypoints.Clear ();
		for (int i = 0; i < constructedRace.Count; i++){
			if(Races[constructedRace[i]].thisRace.junctionObject.GetComponent<MinimapColor>() != null)
			{
				Races[constructedRace[i]].thisRace.junctionObject.GetComponent<MinimapColor>().partOfRace = true;
			}
			if (i > 0)
			{
				currentRace.Waypoints.Add(Races[constructedRace[i]].thisRace.transform);
			}
			
			if (i+1 < constructedRace.Count) {
				foreach (RaceObject.Race.Connection c in Races[constructedRace[i]].thisRace.connections) {
					if (c.connection == constructedRace [i + 1]) {
						c.roadblock.gameObject.SetActive (false);
						if(c.roadObject != null && c.roadObject.GetComponent<MinimapColor>() != null)
						{
							c.roadObject.GetComponent<MinimapColor>().partOfRace = true;
						}
						if(c.extraWaypoint != null){
							currentRace.Waypoints.Add(c.extraWaypoint.transform);
						}
					}
				}
			} 
			if (i - 1 >= 0) {
				foreach (RaceObject.Race.Connection c in Races[constructedRace[i]].thisRace.connections) {
					if (c.connection == constructedRace [i - 1]) {
						c.roadblock.GetComponent<BoxCollider> ().isTrigger = true;
						c.roadblock.transform.GetChild (0).gameObject.SetActive (false);
						if(i == (constructedRace.Count-1)){
							currentFinish = c.roadblock.GetComponent<BrakeZone>();
							currentFinish.isFinish = true;
						}
					}
				}
			}
		}
		currentRace.timeToComplete = currentDistance / 20;
		if (InterfaceManager.instance != null) {
			InterfaceManager.instance.ShowRaceIcons();
		}
		currentArrowTarget = 0;
	}

	public void GetConnection(int index){
		List<int> connections = new List<int> ();
		foreach(RaceObject.Race.Connection c in Races[index].thisRace.connections)
		{
			if (!constructedRace.Contains (c.connection)) {
				connections.Add (c.connection);
			}

		}
		if (connections.Count > 0) {
			int pickConnection = connections [UnityEngine.Random.Range (0, connections.Count)];
			constructedRace.Add (pickConnection);
			currentDistance += Vector3.Distance (Races[constructedRace [constructedRace.Count - 2]].thisRace.transform.position, Races[constructedRace [constructedRace.Count - 1]].thisRace.transform.position);
			if (currentDistance <= maxDistance) {
				GetConnection (pickConnection);
			} else {
				RaceConstructed ();
			}
		} else {
			RaceConstructed ();
		}
	}	


	public void StartRace()
	{
		StartRace (currentIndex);
		Account.instance.Fuel--;
	}

	public void StartRace(int index){
		currentRace = Races[index];
		currentRaceStats = new RaceStats ();
		currentRace.raceType = (RaceType)Account.instance.gameState;
		Account.instance.SetLevel ();
		InterfaceManager.instance.StartRaceButton.IsVisible = false;
		RaceWarmup = true;
		StartCoroutine (Fade ());
	}

	public void CountDown()
	{
		StartCoroutine (countDown());
	}
	private IEnumerator countDown(){
		InterfaceManager.instance.CountDown.IsVisible = true;
		InterfaceManager.instance.CountDown.Text = "3";
		GameManager.instance.Three.Play();
		yield return new WaitForSeconds(1);
		InterfaceManager.instance.CountDown.Text = "2";
		GameManager.instance.Two.Play();
		yield return new WaitForSeconds(1);
		InterfaceManager.instance.CountDown.Text = "1";
		GameManager.instance.One.Play();
		yield return new WaitForSeconds(1);
		InterfaceManager.instance.CountDown.Text = "GO";
		RaceStarted = true;
		RaceWarmup = false;
		currentRaceStats.StartTime = Time.time;
		if(currentRace.raceType != RaceType.Race){GameManager.instance.startTimer = true;}
		yield return new WaitForSeconds (1);
		InterfaceManager.instance.CountDown.IsVisible = false;
		yield return null;
	}

	private IEnumerator Fade(){
		CreateRace ();

		yield return null;
	}

	public void ResetRaces(){
		for (int i = 0; i < Races.Count; i++)
		{
			Races[i].completed = false;
		}
		Save ();
	}

	public void Save()
	{
		for (int i = 0; i < Races.Count; i++)
		{
			PlayerPrefs.SetInt("Race" + i.ToString(), System.Convert.ToInt32(Races[i].completed));
		}
	}
	
	public void Load()
	{
		for (int i = 0; i < Races.Count; i++)
		{
			Races[i].completed = System.Convert.ToBoolean(PlayerPrefs.GetInt("Race" + i.ToString(), 0));
		}
	}
}
