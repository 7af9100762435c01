using UnityEngine;

public class LevelSelect : MonoBehaviour {

	public static LevelSelect instance;

	public dfSprite LevelSelectWindow;
	public dfSprite TutorialWindow;

	public void startLevelSelect()
	{
		instance = this;
		LevelSelectWindow.IsVisible = false;
		TutorialWindow.IsVisible = false;
	}

	public void showLevelSelect()
	{
		LevelSelectWindow.IsVisible = true;
	}

	public void ShowTutorial()
	{
		TutorialWindow.IsVisible = true;
	}

	public void CloseTutorial()
	{
		TutorialWindow.IsVisible = false;
	}

	/// <summary>
	/// mode is an Account.GameState index. A race costs one fuel, so with an empty tank the fuel
	/// shop opens instead of the race.
	/// </summary>
	public void SelectMode(int mode)
	{
		Account.instance.gameState = (Account.GameState)mode;
		if (Account.instance.Fuel <= 0)
		{
			Garage.instance.OpenGoToShopForFuel();
			return;
		}
		Garage.instance.StartCoroutine("loadlevel");
	}

	public void Back()
	{
		LevelSelectWindow.IsVisible = false;
		Garage.instance.ShowMenu();
	}
}
