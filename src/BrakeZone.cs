using UnityEngine;

/// <summary>
/// A roadblock's trigger. While it is the finish of a running race, the player crossing it ends
/// the race, and each AI car crossing before the player counts one place ahead.
/// </summary>
public class BrakeZone : MonoBehaviour {

	public bool isFinish;

	void OnTriggerEnter(Collider other)
	{
		if (!isFinish || !RaceManager.instance.RaceStarted || GameManager.instance.playerFinished)
			return;

		if (other.gameObject == GameManager.instance.Player)
		{
			GameManager.instance.playerFinished = true;
			RaceManager.instance.EndRace();
			return;
		}

		SmartAICar ai = other.GetComponent<SmartAICar>();
		if (ai != null && !ai.finished)
		{
			ai.finished = true;
			RaceManager.instance.currentRaceStats.AIFinished++;
		}
	}
}
