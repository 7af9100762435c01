/*
 * StartPrefabPoolManager publishes this object as instance; SpawnAI then returns one AICars entry
 * at random, not a copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabPoolManager : MonoBehaviour {

	public static PrefabPoolManager instance;

	public List<Transform> AICars = new List<Transform>();

	public void StartPrefabPoolManager()
	{
		instance = this;
	}

	public Transform SpawnAI()
	{
		return AICars[Random.Range(0, AICars.Count)];
	}
}
