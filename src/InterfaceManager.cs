/*
 * Drives the in-game HUD and menus built from dfSprite and dfLabel controls, and turns
 * touch-button state into the player car's motor and steer inputs. startInterfaceManager has to
 * run first: it sets the static instance, hides the overlays and applies the saved settings.
 * Button handlers only set the pressed flags; Update reads those flags every frame, or reads tilt
 * instead, writes the playerController inputs and then calls KeyboardControlling. The pause, world
 * map and start-race screens freeze play through Time.timeScale and restore it on close, while
 * currentPopUpWindow and shopOpen track the shop window that Escape closes. ShowEndScreen computes
 * the race rewards and adds them to the account.
 */
using UnityEngine;
using System.Collections.Generic;

public class InterfaceManager : MonoBehaviour {

	/// <summary>
	/// Assigned in startInterfaceManager, not on Awake, so it stays null until that call.
	/// </summary>
	public static InterfaceManager instance;
	
	//Boolean buttonbuttonPressed:
	[HideInInspector]
	public bool GasButtonPressed;
	[HideInInspector]
	public bool BrakeButtonPressed;
	[HideInInspector]
	public bool LeftButtonPressed;
	[HideInInspector]
	public bool RightButtonPressed;
	/// <summary>
	/// Set once both steer buttons are up while steering is off center, and stays set until a steer
	/// button moves the wheel again; while it is set, Update eases steering back to zero.
	/// </summary>
	private bool resetSteering;

	public dfSprite Interface;

	public dfSprite NitroTilt;
	public dfSprite NitroArrow;
	public dfSprite TiltControls;
	public dfSprite ArrowControls;
	public dfLabel Speed;
	                       
	public dfLabel Street;
	
	//StartRace Interface:
	public dfButton StartRaceButton;
	public dfLabel RaceCompleted;
	public dfLabel StopToStartRace;
	public dfLabel NotEnoughFuel;
	public dfSprite LicenseUpgradeWindow;
	
	//Timed Race Interface:
	public dfSprite TimeBar;
	public dfSprite FuelBar;
	public dfProgressBar FuelProgress; // Actually the fuel controller

	//Race Ended Interface:
	public dfSprite WrongWay;
	public dfLabel RaceEnded;
	public dfLabel RaceEndedText;
	public dfLabel Timer;
	public dfLabel TimesUp;
	public dfLabel CountDown;
	public dfSprite TakeDownText;
	public dfSprite DestroyedText;

	//Pause Menu:
	public dfSprite PauseScreen;
	public dfSprite LoadingScreen;
	public dfSprite QuitConfirmScreen, QuitGameConfirmScreen;
	public dfButton PauseRetry;
	public dfSprite UseControlsBox, UseTiltBox;
	public dfSprite MuteMusic,MuteSound;
	public MonoBehaviour blur;
	public dfSprite PauseOptions;
	public dfButton PauseGarageButton;
	
	public TopBar topBar;

	//Race Ended Screen:
	public dfSprite EndScreen;
	public dfLabel RaceType;
	public dfLabel totalLabel;
	public List<dfLabel> RewardEntries = new List<dfLabel>();
	public dfSprite Fade;

	//World Map
	public dfRadarMain Radar;
	public Camera mainCamera, worldMapCamera;
	public dfSprite worldMapInterface;
	public dfSprite raceIcons;
	public dfSprite iconStart, iconEnd, iconPlayer;
	public Material roadMat;
	public dfSprite WorldIcons; // Standard placement icons 

	/// <summary>
	/// Set once ShowWorldMapIcons has cloned the marker icons, so OpenWorldMap builds them only on
	/// its first call.
	/// </summary>
	private bool setIcons;
	
	public dfLabel raceDescription;
	public dfSprite startRaceInterface;
	public dfLabel startRaceDescription;

	//Fuel Shop:
	public dfSprite GoToShop;
	public dfSprite ShopIntro, ShopBuyCoins, ShopBuyMoney, ShopRefillGas, ShopFreeCoins;
	public dfLabel FuelPrice;

	public AudioSource buttonSound;
	
	/// <summary>
	/// Starts at -2 so that with the 1 second cooldown the first Escape press passes at once, since
	/// -1 is below any Time.unscaledTime.
	/// </summary>
	private float escapeStart = -2;
	private float escapeCooldown = 1; // action cooldown in seconds


	/// <summary>
	/// True while a shop window opened through the shop methods is showing; Escape clears it
	/// together with currentPopUpWindow.
	/// </summary>
	private bool shopOpen;
	/// <summary>
	/// The one popup that Escape closes first; when it is null, Escape toggles the pause screen
	/// instead.
	/// </summary>
	private dfSprite currentPopUpWindow;
	
	/// <summary>
	/// Sets up the HUD for a session: registers the instance, hides every overlay and the map
	/// camera, and applies the saved control mode.
	/// </summary>
	public void startInterfaceManager()
	{
		instance = this;
		TimesUp.IsVisible = false;
		LoadingScreen.IsVisible = false;
		PauseScreen.IsVisible = false;
		worldMapInterface.IsVisible = false;
		EndScreen.IsVisible = false;
		worldMapCamera.gameObject.SetActive(false);
		mainCamera.enabled = true;
		SetControls();
		// Fuel is scaled by 0.1, so a fuel value of 7 shows as a 0.7 fill.
		FuelProgress.Value = 0.1f * Account.instance.Fuel;
	}
	
	void Update () 
	{		
		// GetKey is true on every frame the key is held, so the cooldown limits a held Escape to
		// one action per second; unscaled time keeps this working while timeScale is 0 during
		// pause.
		if (Input.GetKey(KeyCode.Escape) && escapeStart + escapeCooldown < Time.unscaledTime)
		{
			Debug.Log(currentPopUpWindow);
			if (currentPopUpWindow!=null)
			{
				currentPopUpWindow.IsVisible = false;
				currentPopUpWindow = null;
				shopOpen = false;
			}
			else
			{
				// With openedWithEscape true, OpenPause closes the pause screen if it is already
				// open, so Escape toggles it.
				OpenPause(false,true);
			}
			escapeStart = Time.unscaledTime;
		}
		// Touch and tilt input are skipped in the editor and until ClosePause first sets
		// gameStarted.
		if (!Application.isEditor && GameManager.instance.gameStarted)
		{

			if (GasButtonPressed)
			{
				// Lerp with t = deltaTime*10 closes a share of the gap each frame; at 60 fps t is
				// about 0.17, so motorInput goes 0, 0.17, 0.31 and nears 1 within a fraction of a
				// second.
				GameManager.instance.playerController.motorInput = Mathf.Lerp(GameManager.instance.playerController.motorInput, 1, Time.deltaTime * 10);
			}  else if (!GasButtonPressed && GameManager.instance.playerController.motorInput > 0) {
				GameManager.instance.playerController.motorInput = 0;
			}
			if (BrakeButtonPressed)
			{
				// Brake wins over gas: the gas flag is cleared, and this lerp runs after the gas
				// one in the same frame.
				GasButtonPressed = false;
				GameManager.instance.playerController.motorInput = Mathf.Lerp(GameManager.instance.playerController.motorInput, -1, Time.deltaTime * 10);
			} else if (!BrakeButtonPressed && GameManager.instance.playerController.motorInput < 0) {
				GameManager.instance.playerController.motorInput = 0;
			}

			if (Account.instance.settings.useControls)
			{
				if (RightButtonPressed && GameManager.instance.playerController.steerInput < 1)
				{
					// When reversing from left, steering snaps to center first, so the new
					// direction starts from zero instead of crossing back through the old side.
					if (GameManager.instance.playerController.steerInput < 0)
					{
						GameManager.instance.playerController.steerInput = 0;
					}
					// MoveTowards moves at 1 unit per second, so full lock from center takes one
					// second.
					GameManager.instance.playerController.steerInput = Mathf.MoveTowards(GameManager.instance.playerController.steerInput, 1, Time.deltaTime);
					resetSteering = false;
				}
				if (LeftButtonPressed && GameManager.instance.playerController.steerInput > -1)
				{
					if (GameManager.instance.playerController.steerInput > 0)
					{
						GameManager.instance.playerController.steerInput = 0;
					}
					GameManager.instance.playerController.steerInput = Mathf.MoveTowards(GameManager.instance.playerController.steerInput, -1, Time.deltaTime);
					resetSteering = false;
				}
				if (!RightButtonPressed && !LeftButtonPressed && GameManager.instance.playerController.steerInput != 0)
				{
					resetSteering = true;
				}
				if (resetSteering)
				{
					// Outside ±0.1 the wheel returns at 1.5 units per second and is clamped so it
					// cannot cross zero; the check below then snaps anything inside ±0.2 to zero.
					// From 0.5 at 60 fps it drops 0.025 per frame until it falls under 0.2 and
					// snaps.
					if (GameManager.instance.playerController.steerInput * 10 < -1)
					{
						GameManager.instance.playerController.steerInput += Time.deltaTime * 1.5f;
						if (GameManager.instance.playerController.steerInput > 0)
						{
							GameManager.instance.playerController.steerInput = 0;
						}
					}
					if (GameManager.instance.playerController.steerInput * 10 > 1)
					{
						GameManager.instance.playerController.steerInput -= Time.deltaTime * 1.5f;
						if (GameManager.instance.playerController.steerInput < 0)
						{
							GameManager.instance.playerController.steerInput = 0;
						}
					}
					if (GameManager.instance.playerController.steerInput * 10 > -2 && GameManager.instance.playerController.steerInput * 10 < 2)
					{
						GameManager.instance.playerController.steerInput = 0;
					}
				}
			} else
			{
				Vector3 dir = Vector3.zero;
				dir.x = Input.acceleration.x;
				// Only x is set, so a sqrMagnitude above 1 means |x| is above 1, and normalizing
				// clamps it to ±1.
				if (dir.sqrMagnitude > 1)
				{
					  dir.Normalize ();
				}
				// Doubled, so tilt maps to a steer range of -2 to 2; an x of 0.3 gives 0.6.
				GameManager.instance.playerController.steerInput = dir.x * 2;
			}
			
			// Called last in the frame, after motorInput and steerInput have been written.
			GameManager.instance.playerController.KeyboardControlling();

		}
	}

	//Advertentie van admob provider
	public void ShowAd() {
		// Returns early when the stored "Ads" int is nonzero; otherwise it only initializes the
		// interstitial with the Android code and requests a load.
		if (System.Convert.ToBoolean(PlayerPrefs.GetInt("Ads"))) return;
		
		AdmobAd.Instance().Init(Account.instance.publicationCodes.InterstitialAndroid);
		AdmobAd.Instance().LoadInterstitialAd();
	}

	/// <summary>
	/// Shows the post-race screen: fills the reward rows in order, hides the unused ones, adds the
	/// total to the account's money and saves.
	/// </summary>
	public void ShowEndScreen(RaceManager.RaceStats thisRace)
	{

		RaceType.Text = RaceManager.instance.currentRace.raceType.ToString();
		GameManager.instance.playerController.andHandBrake = true;
		if (thisRace.PlayerWon)
		{
			RaceManager.instance.currentRace.completed = true;
		}
		// rewardAmount is the next free row in RewardEntries; each earned reward fills that row
		// and advances it, so the list needs a label for every row that can be filled, up to five.
		int rewardAmount = 0, total = 0;
		if (thisRace.PlayerWon)
		{
			int amount = Account.instance.baseReward + (Account.instance.RewardPerLevel * Account.instance.Level);
			RewardEntries[rewardAmount].Text = "Base Reward: " + Account.instance.ConvertMoney(amount);
			RewardEntries[rewardAmount].IsVisible = true;
			total += amount;
			rewardAmount++;
		}
		if (thisRace.TimeLeft > 0)
		{
			// At level 2 with 10.5 seconds left: 10.5 × 90 = 945.
			int amount = Mathf.CeilToInt(thisRace.TimeLeft * (45 * Account.instance.Level));
			RewardEntries[rewardAmount].Text = "Time Left: " + Account.instance.ConvertMoney(Mathf.CeilToInt(thisRace.TimeLeft * (45 * Account.instance.Level)));
			RewardEntries[rewardAmount].IsVisible = true;
			total += amount;
			rewardAmount++;
		}
		if (thisRace.TakeDowns > 0)
		{
			// A flat 35 per takedown per level; three takedowns at level 2 give 210.
			int amount = thisRace.TakeDowns * (35 * Account.instance.Level);
			RewardEntries[rewardAmount].Text = "Takedowns: " + Account.instance.ConvertMoney(thisRace.TakeDowns * (35 * Account.instance.Level));
			RewardEntries[rewardAmount].IsVisible = true;
			total += amount;
			rewardAmount++;
		}
		if (thisRace.TrackTime > 0)
		{
			// At level 2 with 60 seconds of track time: 60 × 9 = 540.
			int amount = Mathf.CeilToInt(thisRace.TrackTime * (4.5f * Account.instance.Level));
			RewardEntries[rewardAmount].Text = "Track Time: " + Account.instance.ConvertMoney(Mathf.CeilToInt(thisRace.TrackTime * (4.5f * Account.instance.Level)));
			RewardEntries[rewardAmount].IsVisible = true;
			total += amount;
			rewardAmount++;
		}
		if (thisRace.Placement > 0)
		{
			// 500 per level minus 95 per level per place: at level 2, first place gives 1000 − 190
			// = 810, fifth gives 50, and sixth gives −140, which lowers the total.
			int amount = (5 * (100 * Account.instance.Level)) - (thisRace.Placement * (95 * Account.instance.Level));
			RewardEntries[rewardAmount].Text = "Placement: " + Account.instance.ConvertMoney((5 * (100 * Account.instance.Level)) - (thisRace.Placement * (95 * Account.instance.Level)));
			RewardEntries[rewardAmount].IsVisible = true;
			total += amount;
			rewardAmount++;
		}
		// Hides labels left over from earlier races, counting down from the end to the first
		// unused row.
		for (int i = RewardEntries.Count - 1; i >= rewardAmount; i--)
		{
			RewardEntries[i].IsVisible = false;
		}
		totalLabel.Text = "Total: " + Account.instance.ConvertMoney(total);
		Account.instance.Money += total;
		Account.instance.Save();
		EndScreen.IsVisible = true;
	}
	
	public void CloseEndScreen()
	{
		ShowAd();
		GameManager.instance.Quit();
	}
	
	/// <summary>
	/// Applies the mute settings to the checkbox sprites and to the GameManager audio sources, then
	/// saves; Music must be set, while the other sources are skipped when null.
	/// </summary>
	public void SetSounds()
	{
		MuteMusic.IsVisible = Account.instance.settings.muteMusic;
		MuteSound.IsVisible = Account.instance.settings.muteSound;
		GameManager.instance.Music.mute = Account.instance.settings.muteMusic;
		if (GameManager.instance.Crash!=null)
		{
			GameManager.instance.Crash.mute = Account.instance.settings.muteSound;
		}
		if (GameManager.instance.Button!=null)
		{
			GameManager.instance.Button.mute = Account.instance.settings.muteSound;
		}
		if (GameManager.instance.engineAudio!=null)
		{
			GameManager.instance.engineAudio.mute = Account.instance.settings.muteSound;
		}
		if (GameManager.instance.skidAudio!=null)
		{
			GameManager.instance.skidAudio.mute = Account.instance.settings.muteSound;
		}
		if (GameManager.instance.crashAudio!=null)
		{
			GameManager.instance.crashAudio.mute = Account.instance.settings.muteSound;
		}
		Account.instance.MiniSave();
	}

	/// <summary>
	/// Shows the arrow buttons or the tilt controls to match useControls, the same flag Update uses
	/// to choose between button steering and accelerometer steering.
	/// </summary>
	public void SetControls()
	{
		UseControlsBox.IsVisible = Account.instance.settings.useControls;
		UseTiltBox.IsVisible = !Account.instance.settings.useControls;
		ArrowControls.IsVisible = Account.instance.settings.useControls;
		TiltControls.IsVisible = !Account.instance.settings.useControls;
		Account.instance.MiniSave();
	}

	public void SwitchMuteMusic()
	{
		Account.instance.settings.muteMusic = !Account.instance.settings.muteMusic;
		SetSounds();
	}

	public void SwitchMuteSound()
	{
		Account.instance.settings.muteSound = !Account.instance.settings.muteSound;
		SetSounds();
	}
	public void SwitchUseControls()
	{
		Account.instance.settings.useControls = !Account.instance.settings.useControls;
		SetControls();
	}

	public void PlayButtonSound()
	{
		buttonSound.Play();
	}

	public void UpdateSpeed()
	{
		Speed.Text = Mathf.Round(GameManager.instance.playerController.Speed).ToString();
	}
	
	public void OpenStartRace()
	{
		startRaceInterface.IsVisible = true;
		Interface.IsVisible = false;
		// Indexes RaceDescriptions by the enum's integer value, so the list order must follow
		// RaceType.
		startRaceDescription.Text = RaceManager.instance.RaceDescriptions[(int)RaceManager.instance.currentRace.raceType];

	}
	
	/// <summary>
	/// Returns to the HUD at normal time scale; during warmup, closing this prompt is what starts
	/// the race countdown.
	/// </summary>
	public void CloseStartRace()
	{
		startRaceInterface.IsVisible = false;
		Interface.IsVisible = true;
		Time.timeScale = 1;
		if (RaceManager.instance.RaceWarmup)
		{
			RaceManager.instance.CountDown();
		}
		// Only the two timed race types show the time bar; the fuel bar is hidden for every race.
		if (RaceManager.instance.currentRace.raceType == RaceManager.RaceType.GangTimed ||RaceManager.instance.currentRace.raceType == RaceManager.RaceType.TimedRace)
		{
			TimeBar.IsVisible = true;
			
		}
		FuelBar.IsVisible = false;
		
		
		
	}
	
	/// <summary>
	/// Switches to the map camera and freezes the game with timeScale 0 until CloseWorldMap
	/// restores it.
	/// </summary>
	public void OpenWorldMap()
	{
		worldMapCamera.gameObject.SetActive(true);
		mainCamera.enabled = false;
		Interface.IsVisible = false;
		worldMapInterface.IsVisible = true;
		// During warmup or a running race, the race icons and description replace the standard map
		// icons.
		bool showRaceIcons = RaceManager.instance.RaceStarted || RaceManager.instance.RaceWarmup;
		raceIcons.IsVisible = showRaceIcons;
		WorldIcons.IsVisible = !showRaceIcons;
		if (showRaceIcons)
		{
			raceDescription.Text = RaceManager.instance.RaceDescriptions[(int)RaceManager.instance.currentRace.raceType];
			raceDescription.IsVisible = true;
			if (RaceManager.instance.currentRace.raceType == RaceManager.RaceType.GangTimed || RaceManager.instance.currentRace.raceType == RaceManager.RaceType.TimedRace)
			{
				TimeBar.IsVisible = true;
				
			}
			FuelBar.IsVisible = false;
		}
		else
		{
			raceDescription.IsVisible = false;
		}
		
		Time.timeScale = 0;

		// Marker icons are cloned only once per manager; SetCompletedIcons depends on this step
		// having given each race its WorldMapIcon.
		if (!setIcons)
		{
			ShowWorldMapIcons();
		}
		SetCompletedIcons();
		// Refreshed on every open, since the player moves between openings.
		ShowPlayerIcon();

	}

	public void SetCompletedIcons()
	{
		// Toggles each race icon's "Completed" child to match the race's completed flag; it reads
		// WorldMapIcon, which ShowWorldMapIcons assigns.
		foreach (RaceManager.Race race in RaceManager.instance.Races)
		{
			race.WorldMapIcon.transform.FindChild("Completed").GetComponent<dfControl>().IsVisible = race.completed;
		}
	}

	public void ShowWorldMapIcons()
	{
		// Each marker in the scene is matched to a template child of WorldIcons named by its
		// markerType; markers without a template are skipped.
		foreach (dfRadarMarker marker in GameObject.FindObjectsOfType(typeof (dfRadarMarker)) as dfRadarMarker[])
		{
			Transform child = WorldIcons.transform.FindChild(marker.markerType);
			if (child == null)
			{
				continue;
			}
			GameObject icon = Instantiate (child.gameObject) as GameObject; //Creates a copy of the icon, because it cannot be positioned without this.
			icon.transform.parent = WorldIcons.transform;
			dfControl iControl = icon.GetComponent<dfControl>();
			Vector3 MarkerScreenPos = worldMapCamera.WorldToScreenPoint(marker.transform.position);
			// Screen y runs up from the bottom, so panel height minus y gives the distance from
			// the top; subtracting the icon height puts the icon's bottom edge on the marker,
			// while x centers it. With a panel height of 768, a marker at y 500 and a 32 px icon,
			// the value is −236.
			iControl.Position = new Vector2(MarkerScreenPos.x - (iControl.Size.x / 2), (worldMapInterface.Size.y - MarkerScreenPos.y - iControl.Size.y) * -1); // inverse tilt is due to the gui inversion.
			iControl.IsVisible = true;
			// Race markers find their race through the index on their RaceObject.Race component,
			// and that race's icon is colored by its type.
			if (marker.markerType == "Race")
			{
				//Set color of the icon to the type of race:
				RaceManager.RaceType currentRaceType = RaceManager.instance.Races[marker.gameObject.GetComponent<RaceObject.Race>().index].raceType;
				string color = string.Empty;
				if (currentRaceType == RaceManager.RaceType.MarkedMan)
				{
					//Marked Man = yellow
					color = "yellow";
				}
				if (currentRaceType == RaceManager.RaceType.Race)
				{
					//Race = blue
					color = "blue";
				}
				if (currentRaceType == RaceManager.RaceType.RoadRage)
				{
					//Road Rage = red
					color = "red";
				}
				if (currentRaceType == RaceManager.RaceType.TimedRace)
				{
					//Timed Race = green
					color = "green";
				}
				iControl.GetComponent<dfSprite>().SpriteName = color;
				// Stores the clone so SetCompletedIcons can reach this race's icon later.
				RaceManager.instance.Races[marker.GetComponent<RaceObject.Race>().index].WorldMapIcon = iControl;
			}
		}
		setIcons = true;
	}
	public void ShowPlayerIcon()
	{
		Vector3 playerPosition = worldMapCamera.WorldToScreenPoint(GameManager.instance.Player.transform.position);
		iconPlayer.Position = new Vector2(playerPosition.x - (iconPlayer.Size.x / 2), (worldMapInterface.Size.y - playerPosition.y - iconPlayer.Size.y) * -1); // inverse tilt is due to the gui inversion.		
		// The icon's Z angle is the player's negated Y angle, so the icon turns with the car's
		// heading on the map.
		iconPlayer.transform.eulerAngles = new Vector3(iconPlayer.transform.eulerAngles.x,iconPlayer.transform.eulerAngles.y, GameManager.instance.Player.transform.eulerAngles.y * - 1);
	}
	
	public void ShowRaceIcons()
	{

		// Start and finish come from the first and last entries of constructedRace, so the list
		// must hold at least one race index.
		Vector3 startPos = RaceManager.instance.Races[RaceManager.instance.constructedRace[0]].thisRace.transform.position;
		Vector3 finishPos = RaceManager.instance.Races[RaceManager.instance.constructedRace[RaceManager.instance.constructedRace.Count-1]].thisRace.transform.position;
		Vector3 startPosScreen = worldMapCamera.WorldToScreenPoint(startPos);
		Vector3 finishPosScreen = worldMapCamera.WorldToScreenPoint(finishPos);
		iconStart.Position = new Vector2(startPosScreen.x - (iconStart.Size.x / 2), (worldMapInterface.Size.y - startPosScreen.y - iconStart.Size.y) * -1); // inverse tilt is due to the gui inversion.
		iconEnd.Position = new Vector2(finishPosScreen.x - (iconEnd.Size.x / 2), (worldMapInterface.Size.y - finishPosScreen.y - iconEnd.Size.y) * -1); // inverse tilt is due to the gui inversion.

	}


	public void CloseWorldMap()
	{
		worldMapCamera.gameObject.SetActive(false);
		mainCamera.enabled = true;
		Interface.IsVisible = true;
		worldMapInterface.IsVisible = false;
		Time.timeScale = 1;
		// As with CloseStartRace, the warmup countdown starts when the map closes.
		if (RaceManager.instance.RaceWarmup)
		{
			RaceManager.instance.CountDown();
		}
	}

	public void ShareToFacebook()
	{
		GameManager.instance.ShareToFacebook();
	}

	public void Unstuck()
	{
		GameManager.instance.ResetCarPosition();
		// ClosePause also resumes time and, on its first call, starts the game.
		ClosePause();
	}

	public void UpdateNitroBar()
	{
		// current is the nitro already used, so the fill works out to Nitro / maxNitro: with
		// maxNitro 100 and Nitro 25, 1 − 75/100 = 0.25.
		float current = GameManager.instance.maxNitro - GameManager.instance.CurrentCar.Nitro;
		NitroTilt.FillAmount = 1 - (current / GameManager.instance.maxNitro);
		NitroArrow.FillAmount = 1 - (current / GameManager.instance.maxNitro);

	}

	public void Retry()
	{
		GameManager.instance.Retry();
	}

	public void QuitGameConfirm()
	{
		QuitGameConfirmScreen.IsVisible = true;
	}

	public void CloseQuitGameConfirm()
	{
		QuitGameConfirmScreen.IsVisible = false;
	}

	public void QuitGame()
	{
		Account.instance.Save();
		Application.Quit();
	}

	public void QuitConfirm()
	{
		QuitConfirmScreen.IsVisible = true;
	}
	
	public void CloseQuitConfirm()
	{
		QuitConfirmScreen.IsVisible = false;
	}
	
	public void Quit()
	{
		GameManager.instance.Quit();
		PauseScreen.IsVisible = false;
		QuitConfirmScreen.IsVisible = false;
	}

	public void CloseObjectivesList()
	{
		// When the pause screen is not up, closing the list starts the run directly instead of
		// resuming.
		if(PauseScreen.IsVisible)
		{
			ClosePause();
		}else
		{
			Interface.IsVisible = true;
			blur.enabled = false;
			GameManager.instance.StartRun();
		}


	}

	public void EndRun()
	{
	}

	public void ShowOptions()
	{
		PauseOptions.IsVisible = true;
	}

	public void OpenPause()
	{
		OpenPause(false,true);
	}

	public void OpenPause(bool withGarage, bool openedWithEscape)
	{
		// When called with openedWithEscape true, which both the parameterless overload and Update
		// pass, an open pause screen is closed instead.
		if (PauseScreen.IsVisible && openedWithEscape)
		{
			ClosePause();
			return;
		}
		PauseScreen.IsVisible = true;
		PauseOptions.IsVisible = false;
		Interface.IsVisible = false;
		PauseGarageButton.IsVisible = true;
		// Refreshes the option checkboxes from the saved settings each time the menu opens; both
		// calls also save.
		SetControls();
		SetSounds();
		topBar.UpdateTopBar();
		// timeScale 0 stops physics and scaled time, while the unscaled Escape handling keeps
		// working.
		Time.timeScale = 0;
		blur.enabled = true;
	}

	public void ClosePause()
	{
		PauseScreen.IsVisible = false;
		Time.timeScale = 1;
		blur.enabled = false;
		Interface.IsVisible = true;
		// The first ClosePause of a session starts the game and pushes the car forward with a
		// force of 250000 along its facing, using AddForce's default force mode.
		if (!GameManager.instance.gameStarted)
		{
			GameManager.instance.gameStarted = true;
			GameManager.instance.playerRigidbody.AddForce(GameManager.instance.Player.transform.forward * 250000);
		}
	}

	public void CloseLicenseUpgrade()
	{
		LicenseUpgradeWindow.IsVisible = false;
	}

	public void OpenGoToShop()
	{
		GoToShop.IsVisible = true;
	}

	public void CloseGoToShop()
	{
		GoToShop.IsVisible = false;
	}

	public void OpenShop()
	{
		// Ignored while any shop window is open.
		if (shopOpen) return;

		GoToShop.IsVisible = false;
		ShopIntro.IsVisible = true;
		currentPopUpWindow = ShopIntro;
		shopOpen = true;
	}

	public void OpenBuyCoins()
	{
		// Allowed only from the shop intro or when no shop window is open.
		if (shopOpen && currentPopUpWindow != ShopIntro) return;

		ShopIntro.IsVisible = false;
		ShopBuyCoins.IsVisible = true;
		currentPopUpWindow = ShopBuyCoins;
		shopOpen = true;
	}

	public void OpenBuyMoney()
	{
		ShopIntro.IsVisible = false;
		ShopBuyMoney.IsVisible = true;
		currentPopUpWindow = ShopBuyMoney;
		shopOpen = true;
	}

	public void OpenRefillGas()
	{
		ShopIntro.IsVisible = false;
		ShopRefillGas.IsVisible = true;
		// The price comes from the account and is formatted by ConvertMoney when the window opens.
		FuelPrice.Text = Account.instance.ConvertMoney(Account.instance.GetFuelPrice());
		currentPopUpWindow = ShopRefillGas;
		shopOpen = true;
	}

	public void OpenFreeCoins()
	{
		if (shopOpen && currentPopUpWindow != ShopIntro) return;

		ShopIntro.IsVisible = false;
		ShopFreeCoins.IsVisible = true;
		currentPopUpWindow = ShopFreeCoins;
		shopOpen = true;
	}

	public void ThrottlePressed()
	{
		// Press handlers ignore input before the game starts and during race warmup.
		if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup)
		{
			GasButtonPressed = true;
			GameManager.instance.playerController.andHandBrake = false;
		}
	}

	public void ThrottleReleased()
	{
		if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup)
		{
			// Below speed 50, releasing the throttle clears the flag; at 50 or above the flag
			// stays set, so Update keeps driving motorInput toward 1 until braking clears it.
			if (GameManager.instance.playerController.Speed < 50)
			{
				GasButtonPressed = false;
			}	
		}
	}

	public void HandbrakePressed()
	{
		if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup)
		{
			GameManager.instance.playerController.andHandBrake = true;
		}
	}

	public void HandbrakeReleased()
	{
	}

	public void BrakePressed()
	{
		if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup)
		{
			BrakeButtonPressed = true;
			// Clearing the gas flag here also ends a throttle that the speed-50 rule kept held.
			GasButtonPressed = false;
			GameManager.instance.playerController.andHandBrake = false;
		}
	}

	public void BrakeReleased()
	{
		// Release handlers skip the warmup check, so a release during warmup still clears its
		// flag.
		if (GameManager.instance.gameStarted)
		{
			BrakeButtonPressed = false;
		}
	}

	public void NitroPressed()
	{
		// Nitro goes to GameManager without the started or warmup checks.
		GameManager.instance.BoostNitro();
	}

	public void NitroReleased()
	{
		GameManager.instance.StopNitro();
	}

	public void LeftPressed()
	{
		if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup)
		{
			LeftButtonPressed = true;
		}
	}

	public void LeftReleased()
	{
		if (GameManager.instance.gameStarted)
		{
			LeftButtonPressed = false;
		}
	}

	public void RightPressed()
	{
		if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup)
		{
			RightButtonPressed = true;
		}
	}

	public void RightReleased()
	{
		if (GameManager.instance.gameStarted)
		{
			RightButtonPressed = false;
		}
	}

}
