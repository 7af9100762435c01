/*
 * Holds the player's saved progress and settings for a racing game and moves them between fields
 * and PlayerPrefs. Saved data covers money, fuel, race points, per-mode level counters, tutorial
 * and game state, and each car's upgrades, unlock flag and colour. When no GameManager exists,
 * Start calls startAccount, which sets the static instance and runs Load; only then are the
 * garage, level select and interstitial ad started, so they see loaded values. MiniSave writes
 * only the scalar counters and settings, while Save writes everything and also runs on quit.
 * SetLevel copies the current mode's counter into Level, which GetFuelPrice and LevelUp then use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Xml.Serialization;



public class Account : MonoBehaviour
{

    /// <summary>
    /// Assigned only in startAccount; ShowAd reads it, so startAccount has to run before any ad is
    /// shown.
    /// </summary>
    public static Account instance;

    public Publication publicationCodes;

    [Serializable]
    public class Publication
    {
        public string PackageName;
        public string InterstitialAndroid;
        public string Supersonic;
        public string houseAd;
        public string FACEBOOK_APP_ID;
        public string FACEBOOK_URL;
    }

    [Serializable]
    public class Leaderboard
    {
        public string appName;
        public string appID;
        public string appKey;
        public string appSecret;
    }

    void Start()
    {
        // A missing GameManager marks a menu scene, where a Garage, a LevelSelect and a TopBar
        // must all be present for this startup sequence.
        if (FindObjectOfType(typeof(GameManager)) as GameManager == null)
        {
            startAccount();
            (FindObjectOfType(typeof(Garage)) as Garage).startGarage();
            (FindObjectOfType(typeof(LevelSelect)) as LevelSelect).startLevelSelect();

            ShowAd ();
        }
        // Rewarded-video setup runs in every scene, with the device's unique identifier passed as
        // the user ID.
        Supersonic.init ();
        Supersonic.initRewardedVideo(publicationCodes.Supersonic, SystemInfo.deviceUniqueIdentifier);

        }

    public void ShowAd()
    {
        // A nonzero "Ads" preference, which Save and MiniSave write from the Ads field, skips
        // loading the interstitial entirely.
        if (Convert.ToBoolean(PlayerPrefs.GetInt("Ads")))
            return;

        // Reads the ad unit from instance rather than this, so this call depends on startAccount
        // having already run.
        AdmobAd.Instance().Init(instance.publicationCodes.InterstitialAndroid);
        AdmobAd.Instance().LoadInterstitialAd();
    }
    public void startAccount()
    {
        instance = this;
        // Load runs before the top bar is refreshed so the bar shows saved values rather than
        // field defaults.
        Load();
        topBar = FindObjectOfType(typeof(TopBar)) as TopBar;
        topBar.UpdateTopBar();
    }

    public int Money = 0;
    public bool Ads = false;
    public int RacePoints = 0;

    public int Level = 1;

    public int Fuel = 10;

    public int LevelRace = 1;
    public int LevelTimed = 1;
    public int LevelMarked = 1;

    public int LevelCareer = 1;

    public int MaxLevel = 25;

    /// <summary>
    /// NonSerialized keeps Unity from storing these in the scene, so they always start at 1000 and
    /// 500 regardless of inspector edits.
    /// </summary>
    [NonSerialized]
    public int baseReward = 1000;
    [NonSerialized]
    public int RewardPerLevel = 500;

    public List<Car> Cars = new List<Car>();

    public List<Texture2D> Colors = new List<Texture2D>();

    public int CurrentCar = 0;

    public AnimationCurve upgradeCurve;

    public Material CarBody;

    public List<Leaderboard> Leaderboards = new List<Leaderboard>();

    public List<Gang> Career = new List<Gang>();

    public enum GameState
    {
        Race,
        TimedRace,
        RoadRage,
        MarkedMan,
        GangTutorial,
        GangRace,
        GangTimed,
        GangMarked,
        BossRace
    }

    public GameState gameState;

    public enum LevelRanks
    {
        Nobody,
        Novice,
        Beginner,
        Intermediate,
        Advanced,
        Expert

    }
    public enum Tutorial
    {
        Intro,
        GangsIntro,
        RaceUnlocked,
        TimedUnlocked,
        BossIntro,
        Gang2Intro,
        Gang3Intro,
        Gang4Intro,
        Gang5Intro,
        Gang6Intro,
        Complete
    }

    public Tutorial TutorialState;

    [Serializable]
    public class Gang
    {
        public string Name;
        public GameObject CarType;

        public Texture2D BossSkin;
        public Texture2D MemberSkin;
        public Material Body;
    }

    [Serializable]
    public class Settings
    {
        public bool muteMusic = false;
        public bool muteSound = false;
        public bool useControls = true;
        public bool autoDrift = true;
    }

    public Settings settings;

    [Serializable]
    public class Car
    {
        public string Name;
        public GameObject Model;
        public GameObject MenuModel;
        public GameObject DealerModel;
        public GameObject GarageModel;

        public string Logo;

        public float StartSpeed;
        public float EndSpeed;

        public float StartTorque;
        public float EndTorque;

        public float StartBrake;
        public float EndBrake;

        public float StartHandBrake;
        public float EndHandBrake;

        public float StartNitro;
        public float EndNitro;

        public float Nitro;
        [NonSerialized]
        public float NitroBurnRate = 0.1f;

        public float StartHealth;
        public float EndHealth;

        public float scoreMultiplier;

        public bool Unlocked;
        public int Price;

        public int HealthUpgrade = 1;
        public int PowerUpgrade = 1;
        public int TorqueUpgrade = 1;
        public float BrakeUpgrade = 1;
        public float HandBrakeUpgrade = 1;
        public float NitroUpgrade = 1;

        public Material MenuMaterial;

        public int CarColor;
    }

    public TopBar topBar;

    public int PricePerSpeed;
    public int PricePerTorque;
    public int PricePerBrake;
    public float PricePerNitro;
    public float PricePerHealth;

    public void Load()
    {
        // Each counter is read only when PlayerPrefsElite verifies its key; a failed check leaves
        // the field at its current value, so Fuel stays 10 on a fresh install.
        if (PlayerPrefsElite.VerifyInt("Money"))
            Money = PlayerPrefs.GetInt("Money", 0);
        if (PlayerPrefsElite.VerifyInt("Fuel"))
            Fuel = PlayerPrefs.GetInt("Fuel", 10);
        if (PlayerPrefsElite.VerifyInt("RacePoints"))
            RacePoints = PlayerPrefs.GetInt("RacePoints", 0);
        if (PlayerPrefsElite.VerifyInt("LevelRace"))
            LevelRace = PlayerPrefs.GetInt("LevelRace", 1);
        if (PlayerPrefsElite.VerifyInt("LevelTimed"))
            LevelTimed = PlayerPrefs.GetInt("LevelTimed", 1);
        if (PlayerPrefsElite.VerifyInt("LevelMarked"))
            LevelMarked = PlayerPrefs.GetInt("LevelMarked", 1);
        if (PlayerPrefsElite.VerifyInt("LevelCareer"))
            LevelCareer = PlayerPrefs.GetInt("LevelCareer", 1);

        CurrentCar = PlayerPrefs.GetInt("CurrentCar", 0);

        // Missing keys fall back to the tutorial's first step and to Ads off.
        TutorialState = (Tutorial)PlayerPrefs.GetInt("TutorialState", (int)Tutorial.Intro);
        Ads = Convert.ToBoolean(PlayerPrefs.GetInt("Ads", 0));

        settings.useControls = Convert.ToBoolean(PlayerPrefs.GetInt("UseControls", 1));

        settings.muteMusic = Convert.ToBoolean(PlayerPrefs.GetInt("muteMusic", 0));
        settings.muteSound = Convert.ToBoolean(PlayerPrefs.GetInt("muteSound", 0));

        // Per-car keys are the car's Name plus a suffix, so two cars with the same Name share
        // saved data. Missing upgrade keys load as 0, replacing the field default of 1.
        for (int i = 0; i < Cars.Count; i++)
        {
            Cars[i].PowerUpgrade = PlayerPrefs.GetInt(Cars[i].Name + "PowerUpgrade", 0);
            Cars[i].TorqueUpgrade = PlayerPrefs.GetInt(Cars[i].Name + "TorqueUpgrade", 0);
            Cars[i].BrakeUpgrade = PlayerPrefs.GetFloat(Cars[i].Name + "BrakeUpgrade", 0);
            Cars[i].HealthUpgrade = PlayerPrefs.GetInt(Cars[i].Name + "HealthUpgrade", 0);
            Cars[i].NitroUpgrade = PlayerPrefs.GetFloat(Cars[i].Name + "NitroUpgrade", 0);
            // Only the first car in the list defaults to unlocked when no saved flag exists.
            if (i == 0)
                Cars[i].Unlocked = Convert.ToBoolean(PlayerPrefs.GetInt(Cars[i].Name + "Unlocked", 1));
            else
                Cars[i].Unlocked = Convert.ToBoolean(PlayerPrefs.GetInt(Cars[i].Name + "Unlocked", 0));

            // Random.Range with int bounds excludes the maximum, so a car with no saved colour
            // gets an index from 0 to Colors.Count - 1; an empty Colors list yields 0.
            Cars[i].CarColor = PlayerPrefs.GetInt(Cars[i].Name + "CarColor", UnityEngine.Random.Range(0, Colors.Count));
        }

        // A missing key gives 0, which is the Race mode.
        gameState = (GameState)PlayerPrefs.GetInt("GameState", 0);
    }

    /// <summary>
    /// Writes only the scalar counters, the Ads flag and three settings; per-car data, CurrentCar,
    /// TutorialState and GameState are written only by Save.
    /// </summary>
    public void MiniSave()
    {
        PlayerPrefsElite.SetInt("Money", Money);
        PlayerPrefsElite.SetInt("Fuel", Fuel);
        PlayerPrefsElite.SetInt("RacePoints", RacePoints);
        PlayerPrefsElite.SetInt("LevelRace", LevelRace);
        PlayerPrefsElite.SetInt("LevelTimed", LevelTimed);
        PlayerPrefsElite.SetInt("LevelMarked", LevelMarked);
        PlayerPrefsElite.SetInt("LevelCareer", LevelCareer);

        PlayerPrefs.SetInt("Ads", Convert.ToInt32(Ads));

        PlayerPrefs.SetInt("UseControls", Convert.ToInt32(settings.useControls));

        PlayerPrefs.SetInt("muteMusic", Convert.ToInt32(settings.muteMusic));
        PlayerPrefs.SetInt("muteSound", Convert.ToInt32(settings.muteSound));
    }

    public void Save()
    {
        PlayerPrefsElite.SetInt("Money", Money);
        PlayerPrefsElite.SetInt("Fuel", Fuel);
        PlayerPrefsElite.SetInt("RacePoints", RacePoints);
        PlayerPrefsElite.SetInt("LevelRace", LevelRace);
        PlayerPrefsElite.SetInt("LevelTimed", LevelTimed);
        PlayerPrefsElite.SetInt("LevelMarked", LevelMarked);
        PlayerPrefsElite.SetInt("LevelCareer", LevelCareer);
        PlayerPrefsElite.SetInt("CurrentCar", CurrentCar);

        PlayerPrefs.SetInt("TutorialState", (int)TutorialState);
        PlayerPrefs.SetInt("Ads", Convert.ToInt32(Ads));

        for (int i = 0; i < Cars.Count; i++)
        {
            PlayerPrefs.SetInt(Cars[i].Name + "PowerUpgrade", Cars[i].PowerUpgrade);
            PlayerPrefs.SetInt(Cars[i].Name + "TorqueUpgrade", Cars[i].TorqueUpgrade);
            PlayerPrefs.SetFloat(Cars[i].Name + "BrakeUpgrade", Cars[i].BrakeUpgrade);
            PlayerPrefs.SetInt(Cars[i].Name + "HealthUpgrade", Cars[i].HealthUpgrade);
            PlayerPrefs.SetFloat(Cars[i].Name + "NitroUpgrade", Cars[i].NitroUpgrade);
            PlayerPrefs.SetInt(Cars[i].Name + "Unlocked", Convert.ToInt32(Cars[i].Unlocked));

            PlayerPrefs.SetInt(Cars[i].Name + "CarColor", Cars[i].CarColor);
        }

        PlayerPrefs.SetInt("GameState", (int)gameState);

        // Race progress is saved alongside the account whenever a RaceManager instance exists.
        if (RaceManager.instance != null)
            RaceManager.instance.Save();
    }

    /// <summary>
    /// Price grows with missing fuel and the current Level: with Fuel 4 and Level 3 it is (10 - 4)
    /// × 150 = 900, and a full tank of 10 costs 0.
    /// </summary>
    public int GetFuelPrice()
    {
        return (10 - Fuel) * (Level * 50);
    }

    /// <summary>
    /// Career modes all share LevelCareer; RoadRage and GangTutorial match no branch, so Level
    /// keeps whatever it held before.
    /// </summary>
    public void SetLevel()
    {
        if (gameState == GameState.MarkedMan)
            Level = LevelMarked;
        else if (gameState == GameState.Race)
            Level = LevelRace;
        else if (gameState == GameState.TimedRace)
            Level = LevelTimed;
        else if (gameState == GameState.BossRace)
            Level = LevelCareer;
        else if (gameState == GameState.GangRace)
            Level = LevelCareer;
        else if (gameState == GameState.GangTimed)
            Level = LevelCareer;
        else if (gameState == GameState.GangMarked)
            Level = LevelCareer;
    }

    /// <summary>
    /// Level itself is not written by MiniSave or Save; RacePoints is, through the MiniSave call
    /// here.
    /// </summary>
    public void LevelUp()
    {
        Level++;
        RacePoints++;
        MiniSave();
    }

    public void checkRacesCompleted()
    {
        // At 30 race points the license window opens, races reset and the counter restarts from 0;
        // InterfaceManager and RaceManager instances must both exist.
        if (RacePoints >= 30)
        {
            InterfaceManager.instance.LicenseUpgradeWindow.IsVisible = true;
            RaceManager.instance.ResetRaces();
            RacePoints = 0;
        }
    }

    /// <summary>
    /// Quitting runs the full Save, including per-car data and GameState.
    /// </summary>
    public void OnApplicationQuit()
    {
        Save();
    }

    /// <summary>
    /// With a US-style currency format, 1234567 becomes "$1,234,567.00", then "$1,234,567", then
    /// "$1.234.567" and finally "1.234.567"; the output follows the current culture's currency
    /// format.
    /// </summary>
    public string ConvertMoney(int money)
    {
        var returnString = money.ToString("C");
        returnString = returnString.Replace(".00", string.Empty);
        returnString = returnString.Replace(",", ".");
        returnString = returnString.Replace("$", string.Empty);

        return returnString;
    }

    /// <summary>
    /// Same replacements as ConvertMoney in a different order, which gives the same result for a
    /// US-style format.
    /// </summary>
    public string ConvertScore(int score)
    {
        var returnString = score.ToString("C");
        returnString = returnString.Replace(".00", string.Empty);
        returnString = returnString.Replace("$", string.Empty);
        returnString = returnString.Replace(",", ".");

        return returnString;
    }

    public void VideoAd()
    {
        Supersonic.showRewardedVideo();
    }
}
