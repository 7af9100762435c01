using UnityEngine;

public class MinimapColor : MonoBehaviour {

	public bool partOfRace;
	private Color normalColor;

	void Start()
	{
		normalColor = renderer.material.color;
	}

	void Update()
	{
		// Roads of the current route take the colour of the race type.
		if (partOfRace && RaceManager.instance.currentRace != null)
			renderer.material.color = RaceManager.instance.GetColor(RaceManager.instance.currentRace.thisRace);
		else
			renderer.material.color = normalColor;
	}
}
