/*
 * Drives the Garage menu scene the way a player would, through the host's text commands, and
 * checks the profile, dealer, upgrades, paint, shop, rating and quit flows against Account, the UI
 * controls and PlayerPrefs. Most tests seed PlayerPrefs with StartWith, which writes and saves the
 * values during a first start and then starts again on them, so the scene reads them as saved
 * data. Values the game checks go through PlayerPrefsElite and the rest through plain PlayerPrefs.
 * Assertions read state straight from Account and the scene objects, or the text lines that the
 * host's show command prints.
 */
using UnityEngine;
using Xunit;

/// <summary>The menu scene "Garage", driven through the host as a player does.</summary>
public class GarageTests : GameTest
{
    [Fact]
    public void StartShowsTheSavedProfile()
    {
        // Money 12345 is shown as 12.345, so the display groups thousands with dots. Fuel 7 fills
        // the Fuel bar to 0.7, which puts a full tank at 10, the amount the shop test also expects
        // for a full bar.
        StartWith(() =>
        {
            PlayerPrefsElite.SetInt("Money", 12345);
            PlayerPrefsElite.SetInt("Fuel", 7);
            // Car index 1 keeps its PlayerPrefs under the Viper prefix, so ViperUnlocked and
            // ViperCarColor belong to the current car chosen here. Colour index 2 must show the
            // Black texture on its menu material.
            PlayerPrefsElite.SetInt("CurrentCar", 1);
            PlayerPrefs.SetInt("ViperUnlocked", 1);
            PlayerPrefs.SetInt("ViperCarColor", 2);
            // A RateCounter of 3 with no NoRate flag is enough for the rate screen to show at
            // start.
            PlayerPrefs.SetInt("RateCounter", 3);
        });
        Run("wait 3");

        Assert.Equal(12345, Account.instance.Money);
        Assert.Contains("Money: 12.345", Shown());
        Assert.Equal(0.7f, Control<dfProgressBar>("Fuel").Value, 3);
        Assert.True(Account.instance.Cars[1].DealerModel.activeSelf);
        Assert.False(Account.instance.Cars[0].DealerModel.activeSelf);
        Assert.Equal("Black", Account.instance.Cars[1].MenuMaterial.mainTexture.name);
        Assert.Equal(-600f, Control<dfControl>("RaceButton").Position.y, 1);
        Assert.True(LevelSelect.instance.TutorialWindow.IsVisible);
        Assert.True(Control<dfSprite>("RateScreen").IsVisible);
        // The host prints ad calls as output lines, so the interstitial load is checked by its
        // text. The next test expects no such line once Ads is set.
        Assert.Contains("AdmobAd: LoadInterstitialAd", output);
    }

    [Fact]
    public void AValueWhoseCheckFailsIsIgnored()
    {
        StartWith(() =>
        {
            // The plain PlayerPrefs write replaces the value that PlayerPrefsElite stored, so
            // Money no longer passes its check. Account then starts from 0 rather than 500 or
            // 90000. Fuel written only through PlayerPrefs likewise gives the default full tank of
            // 10.
            PlayerPrefsElite.SetInt("Money", 500);
            PlayerPrefs.SetInt("Money", 90000);
            PlayerPrefs.SetInt("Fuel", 3);
        });

        Assert.Equal(0, Account.instance.Money);
        Assert.Equal(10, Account.instance.Fuel);
    }

    [Fact]
    public void NoRatePromptOrAdOnceDeclinedOrBought()
    {
        StartWith(() =>
        {
            // RateCounter is past the 3 used in the first test, yet the screen stays hidden with
            // NoRate set. TutorialState Complete hides the tutorial window, and with Ads set no
            // interstitial load is printed.
            PlayerPrefs.SetInt("RateCounter", 5);
            PlayerPrefs.SetInt("NoRate", 1);
            PlayerPrefs.SetInt("Ads", 1);
            PlayerPrefs.SetInt("TutorialState", (int)Account.Tutorial.Complete);
        });
        Run("wait 3");

        Assert.False(Control<dfSprite>("RateScreen").IsVisible);
        Assert.False(LevelSelect.instance.TutorialWindow.IsVisible);
        Assert.DoesNotContain("AdmobAd: LoadInterstitialAd", output);
    }

    [Fact]
    public void DealerSellsEquipsAndPutsTheScrollBack()
    {
        // Money 20000 covers the 15000 price shown for car 1, which leaves 20000 − 15000 = 5000
        // after the purchase.
        StartWith(() => PlayerPrefsElite.SetInt("Money", 20000));
        // The coverflow is moved by setting its selectedIndex field directly, and a short wait
        // follows before the dealer's labels, model and power bar are read.
        Run("tap Garage.OpenCarDealer", "wait 3", "set CarDealerScroll selectedIndex 1", "wait 0.1");

        Assert.Contains("BuyButton: Buy 15.000", Shown());
        Assert.True(Account.instance.Cars[1].DealerModel.activeSelf);
        Assert.Equal(0.36f, Control<dfProgressBar>("CarDealerPower").Value, 2);

        // Buying unlocks and equips the car in one step and saves the unlock under the car's Viper
        // key at once, before any quit.
        Run("tap Garage.BuyCar");
        Assert.True(Account.instance.Cars[1].Unlocked);
        Assert.Equal(1, Account.instance.CurrentCar);
        Assert.Equal(5000, Account.instance.Money);
        Assert.Equal(1, PlayerPrefs.GetInt("ViperUnlocked"));

        // The owned Falcon at index 0 shows Equip instead of Buy, and equipping it makes it the
        // current car again.
        Run("set CarDealerScroll selectedIndex 0", "wait 0.1");
        Assert.True(Control<dfButton>("EquipButton").IsVisible);
        Assert.False(Control<dfButton>("BuyButton").IsVisible);
        Run("tap Garage.EquipCarInDealer");
        Assert.Equal(0, Account.instance.CurrentCar);

        // Leaving the dealer with the unowned car 2 selected puts the scroll back on the current
        // car, 0, and shows only that car's dealer model.
        Run("set CarDealerScroll selectedIndex 2", "wait 0.1", "tap Garage.BackToMain");
        Assert.Equal(0, Control<dfCoverflow>("CarDealerScroll").selectedIndex);
        Assert.True(Account.instance.Cars[0].DealerModel.activeSelf);
        Assert.False(Account.instance.Cars[2].DealerModel.activeSelf);
    }

    [Fact]
    public void BuyingShortOfMoneyOpensTheShopPrompt()
    {
        // 14999 is one short of the 15000 price, so the purchase opens the GoToShop prompt and
        // changes neither the car nor the money.
        StartWith(() => PlayerPrefsElite.SetInt("Money", 14999));
        Run("tap Garage.OpenCarDealer", "wait 3", "set CarDealerScroll selectedIndex 1", "wait 0.1", "tap Garage.BuyCar");

        Assert.True(Control<dfSprite>("GoToShop").IsVisible);
        Assert.False(Account.instance.Cars[1].Unlocked);
        Assert.Equal(14999, Account.instance.Money);
    }

    [Fact]
    public void UpgradesShowTheirLevelAndBuyTheNext()
    {
        StartWith(() => PlayerPrefsElite.SetInt("Money", 10000));
        Run("tap Garage.OpenUpgrade", "wait 4");

        // Each part starts at 0 of 5 levels and marks its own button's Selection child. The loop
        // ends on Engine, so the price and the PowerExtra bar checked after it belong to the
        // engine.
        foreach (string part in new[] { "Intake", "Wheel", "Turbo", "Body", "Engine" })
        {
            Run("tap Garage.Select" + part);
            Assert.Contains("UpgradeAmount: 0/5", Shown());
            Assert.True(Control<dfButton>(part + "Button").transform.FindChild("Selection").GetComponent<dfControl>().IsVisible);
        }
        Assert.Contains("UpgradePrice: 1.208", Shown());
        Assert.True(Control<dfProgressBar>("PowerExtra").IsVisible);

        // The engine upgrade costs the 1.208 shown: 10000 − 1208 = 8792. It raises PowerUpgrade to
        // 1 and saves it as FalconPowerUpgrade, car 0's key.
        Run("tap Garage.Upgrade");
        Assert.Equal(1, Account.instance.Cars[0].PowerUpgrade);
        Assert.Equal(8792, Account.instance.Money);
        Assert.Equal(1, PlayerPrefs.GetInt("FalconPowerUpgrade"));
        Assert.Contains("UpgradeAmount: 1/5", Shown());
        // The turbo level is saved as a float under FalconNitroUpgrade, while the engine level is
        // an int.
        Run("tap Garage.SelectTurbo", "tap Garage.Upgrade");
        Assert.Equal(1f, PlayerPrefs.GetFloat("FalconNitroUpgrade", 0));
    }

    [Fact]
    public void AFifthLevelIsMaxedAndShortMoneyOpensTheShopPrompt()
    {
        // Engine starts at level 4, so one purchase reaches 5. That shows Maxed, disables the
        // upgrade button and hides the price. The money left over is then too little for the
        // intake's first level, so that purchase opens the shop prompt.
        StartWith(() =>
        {
            PlayerPrefsElite.SetInt("Money", 1300);
            PlayerPrefs.SetInt("FalconPowerUpgrade", 4);
        });
        Run("tap Garage.OpenUpgrade", "wait 4", "tap Garage.SelectEngine", "tap Garage.Upgrade");

        Assert.Contains("UpgradeAmount: Maxed", Shown());
        Assert.False(Control<dfButton>("upgradeButton").IsEnabled);
        Assert.False(Control<dfLabel>("UpgradePrice").IsVisible);

        Run("tap Garage.SelectIntake", "tap Garage.Upgrade");
        Assert.True(Control<dfSprite>("GoToShop").IsVisible);
        Assert.Equal(0, Account.instance.Cars[0].TorqueUpgrade);
    }

    [Fact]
    public void PaintIsSavedAndAppliedAtTheNextStart()
    {
        // Plain Start is used because the paint is picked in the running game. It must then
        // survive through the prefs file, which every Start in a test reuses.
        Start();
        Run("tap Garage.OpenCustomize", "wait 3", "set CarPaintScroll selectedIndex 3", "wait 0.1");
        Assert.Equal(3, Account.instance.Cars[0].CarColor);
        Assert.Equal("White", Account.instance.Cars[0].MenuMaterial.mainTexture.name);

        // After quit, a fresh host on the same prefs file must still show car 0 in White.
        Run("tap Garage.BackToMain", "quit");
        Start();
        Assert.Equal("White", Account.instance.Cars[0].MenuMaterial.mainTexture.name);
    }

    [Fact]
    public void OwnedCarsShowTheirModelAndTheWheelTurnsToTheChoice()
    {
        // Only car 1 is unlocked, so its Normal model shows and its silhouette is hidden, while
        // the locked car 2 shows its Silhouette.
        StartWith(() => PlayerPrefs.SetInt("ViperUnlocked", 1));
        Run("tap Garage.OpenCarsOwned", "wait 3");

        Transform cars = GameObject.Find("Cars").transform;
        Assert.True(cars.GetChild(1).FindChild("Normal").gameObject.activeSelf);
        Assert.False(cars.GetChild(1).FindChild("Silhouette").gameObject.activeSelf);
        Assert.True(cars.GetChild(2).FindChild("Silhouette").gameObject.activeSelf);

        // Selecting car 2 must turn the owned-cars camera to a yaw of 180 degrees within three
        // seconds.
        Run("set CarsOwnedScroll selectedIndex 2", "wait 3");
        Assert.Equal(180f, Find<Garage>().CarOwnedCamera.eulerAngles.y, 0);
    }

    [Fact]
    public void ShopPopUpsOpenCloseAndRefillTheTank()
    {
        StartWith(() =>
        {
            // Fuel 4 of 10 is refilled for 300, which leaves 5000 − 300 = 4700 and a full Fuel
            // bar.
            PlayerPrefsElite.SetInt("Money", 5000);
            PlayerPrefsElite.SetInt("Fuel", 4);
        });
        Run("tap Garage.OpenGoToShop");
        Assert.True(Control<dfSprite>("GoToShop").IsVisible);
        Run("tap Garage.CloseGoToShop", "tap Garage.OpenShop");
        Assert.False(Control<dfSprite>("GoToShop").IsVisible);
        Assert.True(Control<dfSprite>("ShopIntro").IsVisible);

        Run("tap Garage.OpenRefillGas");
        Assert.Contains("FuelPrice: 300", Shown());
        Run("tap Garage.RefillGas");
        Assert.Equal(10, Account.instance.Fuel);
        Assert.Equal(4700, Account.instance.Money);
        Assert.False(Control<dfSprite>("ShopRefillGas").IsVisible);
        Assert.Equal(1f, Control<dfProgressBar>("Fuel").Value);

        // Escape, sent after a 1.5 s wait, closes the open free-coins pop-up.
        Run("tap Garage.OpenShop", "tap Garage.OpenFreeCoins");
        Assert.True(Control<dfSprite>("ShopFreeCoins").IsVisible);
        Run("wait 1.5", "key Escape");
        Assert.False(Control<dfSprite>("ShopFreeCoins").IsVisible);

        // Opening buy coins hides the shop intro. Closing the shop and opening it again brings the
        // intro back.
        Run("tap Garage.OpenShop", "tap Garage.OpenBuyCoins");
        Assert.False(Control<dfSprite>("ShopIntro").IsVisible);
        Assert.True(Control<dfSprite>("ShopBuyCoins").IsVisible);
        Run("tap Garage.OpenBuyMoney");
        Assert.True(Control<dfSprite>("ShopBuyMoney").IsVisible);
        Run("tap Garage.CloseShop", "tap Garage.OpenShop");
        Assert.True(Control<dfSprite>("ShopIntro").IsVisible);
    }

    [Fact]
    public void RefillShortOfMoneyOpensTheShopPrompt()
    {
        // With fuel 0 and no money stored, the refill cannot be paid. The tank stays empty and the
        // shop prompt opens.
        StartWith(() => PlayerPrefsElite.SetInt("Fuel", 0));
        Run("tap Garage.OpenShop", "tap Garage.OpenRefillGas", "tap Garage.RefillGas");

        Assert.Equal(0, Account.instance.Fuel);
        Assert.True(Control<dfSprite>("GoToShop").IsVisible);
    }

    [Fact]
    public void RatePromptAnswers()
    {
        StartWith(() => PlayerPrefs.SetInt("RateCounter", 3));
        // Rate opens the store page for the package name, sets NoRate and hides the prompt.
        Run("tap Garage.Rate");
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=" + Account.instance.publicationCodes.PackageName, output);
        Assert.Equal(1, PlayerPrefs.GetInt("NoRate"));
        Assert.False(Control<dfSprite>("RateScreen").IsVisible);

        // Closing the prompt resets RateCounter to 0. NoRate is then cleared by hand so that
        // NeverRate's write of 1 can be seen.
        Run("tap Garage.OpenRate", "tap Garage.CloseRate");
        Assert.Equal(0, PlayerPrefs.GetInt("RateCounter"));
        PlayerPrefs.SetInt("NoRate", 0);
        Run("tap Garage.OpenRate", "tap Garage.NeverRate");
        Assert.Equal(1, PlayerPrefs.GetInt("NoRate"));
        Assert.False(Control<dfSprite>("RateScreen").IsVisible);
    }

    [Fact]
    public void FacebookLikeMoreGamesAndTheSmallWindows()
    {
        Start();
        // The Facebook like pays 1000 through PlayerPrefsElite, so VerifyInt passes, and it hides
        // the Facebook button.
        Run("tap Garage.FacebookVote");
        Assert.Equal(1000, Account.instance.Money);
        Assert.True(PlayerPrefsElite.VerifyInt("Money"));
        Assert.False(Control<dfButton>("Facebook").IsVisible);

        // More games opens a developer page. Only the fixed prefix and a non-empty id after it are
        // checked.
        Run("tap Garage.MoreGames", "tap Garage.OpenEndGameScreen");
        const string developerPage = "OpenURL https://play.google.com/store/apps/developer?id=";
        Assert.Contains(output, line => line.StartsWith(developerPage) && line.Length > developerPage.Length);
        Assert.True(Control<dfSprite>("EndGameScreen").IsVisible);
        // Closing the end-game screen saves EndGame as 1. Showing related games also closes that
        // screen.
        Run("tap Garage.CloseEndGameScreen");
        Assert.False(Control<dfSprite>("EndGameScreen").IsVisible);
        Assert.Equal(1, PlayerPrefs.GetInt("EndGame"));
        Run("tap Garage.OpenEndGameScreen", "tap Garage.ShowRelatedGames");
        Assert.False(Control<dfSprite>("EndGameScreen").IsVisible);

        Run("tap Garage.OpenEarnMoney");
        Assert.True(Control<dfSprite>("EarnMoney").IsVisible);
        // Opening the full-screen house ad shows its play object. Closing the ad leaves the ad
        // texture active.
        Run("tap Garage.CloseEarnMoney", "tap Garage.OpenFullScreenAd");
        Assert.False(Control<dfSprite>("EarnMoney").IsVisible);
        Assert.True(Control<dfSprite>("FullScreenHouseAd").IsVisible);
        Assert.True(Find<Garage>().HouseAdPlay.activeSelf);
        Run("tap Garage.CloseFullScreenAd");
        Assert.False(Control<dfSprite>("FullScreenHouseAd").IsVisible);
        Assert.True(Find<Garage>().HouseAdTexture.activeSelf);
    }

    [Fact]
    public void EscapeOffersToQuitAndQuittingSaves()
    {
        StartWith(() => PlayerPrefs.SetInt("TutorialState", (int)Account.Tutorial.Complete));
        // With the tutorial complete, Escape sent after 1.5 s opens the quit screen.
        Run("wait 1.5", "key Escape");
        Assert.True(Control<dfSprite>("QuitScreen").IsVisible);
        Run("tap Garage.CloseQuitScreen");
        Assert.False(Control<dfSprite>("QuitScreen").IsVisible);

        // The 1000 from the Facebook like must survive QuitGame. host.Quit reports the quit, and a
        // fresh Start on the same prefs file reads the money back.
        Run("tap Garage.FacebookVote", "tap Garage.QuitGame");
        Assert.True(host.Quit);
        Start();
        Assert.Equal(1000, Account.instance.Money);
    }

    [Fact]
    public void PlayOpensTheLevelSelectAndBackReturns()
    {
        // With no fuel, picking a mode opens the fuel shop prompt and stays in scene 0 instead of
        // loading the race.
        StartWith(() => PlayerPrefsElite.SetInt("Fuel", 0));
        Run("tap LevelSelect.CloseTutorial", "tap Garage.PlayGame", "wait 2");
        Assert.True(LevelSelect.instance.LevelSelectWindow.IsVisible);

        Run("tap LevelSelect.SelectMode 2", "wait 1");
        Assert.True(Control<dfSprite>("GoToShopForFuel").IsVisible);
        Assert.Equal(0, Application.loadedLevel);

        // Back hides the level select and returns RaceButton to the same y of −600 that it has at
        // start.
        Run("tap Garage.CloseGoToShopForFuel", "tap LevelSelect.Back", "wait 3");
        Assert.False(LevelSelect.instance.LevelSelectWindow.IsVisible);
        Assert.Equal(-600f, Control<dfControl>("RaceButton").Position.y, 1);
    }

    [Fact]
    public void TheHostSaysWhatItCannotDo()
    {
        Start();
        // Each bad command prints a message instead of failing: one for an unknown handler, one
        // for an unknown object and one for an unknown member. The unknown command fly prints the
        // list of commands.
        Run("tap Garage.NoSuchHandler", "set NoSuchObject selectedIndex 1", "set CarDealerScroll noSuchField 1", "fly");

        Assert.Contains("No handler Garage.NoSuchHandler in the scene", output);
        Assert.Contains("No object NoSuchObject in the scene", output);
        Assert.Contains("No member noSuchField on CarDealerScroll", output);
        Assert.Contains(output, line => line.StartsWith("Commands: "));
    }
}
