using UnityEngine;

public class RoadManager : MonoBehaviour {

	public void StartRoadManager()
	{
		// GameManager starts this before RaceManager, so RaceManager.instance is not set yet.
		RaceManager raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
		for (int i = 0; i < raceManager.Races.Count; i++)
		{
			raceManager.Races[i].thisRace.index = i;
		}
	}
}
