/*
 * Holds score and combo fields and registers itself as the static instance in Start.
 */
using UnityEngine;

public class ScoreManager : MonoBehaviour {
	
	public static ScoreManager instance;
	
	public int Score;
	//Combo/Multiplier:
	public int Multiplier;
	public int ComboScore;
	private float ComboStartTime;
	private bool doingCombo;

	private float ComboCooldown = 10f;

	
	// Use this for initialization
	void Start () {
		instance = this;
	}
	
}
