/*
 * Remembers which garage the player was nearest: StartLevelManager reads the saved index,
 * GetLastGarage returns that garage, and quitting the app stores the nearest garage again.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour {

	public static LevelManager instance;

	public Transform Spawn;
	public List<Transform> Garages = new List<Transform>();

	public float gameLength;

	private int lastGarage;
	
	public void StartLevelManager()
	{
		instance = this;
		lastGarage = PlayerPrefs.GetInt("lastGarage", 0);
	}
	
	public Transform GetLastGarage()
	{
		return Garages[lastGarage];
	}

	public Transform GetRandomSpawn()
	{
		// Random.Range with ints excludes the upper bound, so any race index can be picked.
		int randomRace = Random.Range(0,RaceManager.instance.Races.Count);
		return RaceManager.instance.Races[randomRace].thisRace.transform;
	}

	public void SaveClosest()
	{
		float closestDistance = -1f;
		int closest = -1;
		foreach(Transform garage in Garages)
		{
			// The first garage is taken while closestDistance is still -1; with no garages, -1 is
			// saved.
			if (closestDistance<0||Vector3.Distance(garage.position,GameManager.instance.Player.transform.position)<closestDistance)
			{
				closestDistance = Vector3.Distance(garage.position,GameManager.instance.Player.transform.position);
				closest = Garages.IndexOf(garage);
			}
		}
		PlayerPrefsElite.SetInt("lastGarage",closest);
	}

	void OnApplicationQuit()
	{
		SaveClosest();
	}


}
