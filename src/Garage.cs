/*
 * Drives the garage menu scene: the main menu bar, the upgrade, paint, car dealer and owned-cars
 * submenus, shop and rate popups, and the Escape key. Every menu change is animated. An Open*
 * method slides the current bar out and stores a Show* method in followUpAnimation. ItemAnimation
 * calls that method when the bar's last flagged element arrives, and the Show* method makes its
 * panel visible and slides the new bar in. Car, money, fuel and upgrade state all live on
 * Account.instance, which this class reads and writes before saving. The current car is held in
 * currentCar, and startGarage must run first so that instance and currentCar are set.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

using FronkonGames;

public class Garage : MonoBehaviour
{

    /// <summary>
    /// Assigned only in startGarage, so other code can reach the garage through this field only
    /// after startGarage has run.
    /// </summary>
    public static Garage instance;

    private Account.Car currentCar;

    public dfLabel Credits;

    public GameObject GarageModel;
    public GameObject ShowroomModel;
    public GameObject DealerModel;

    /// <summary>
    /// The scene model that FadeAnimation activates while the screen is opaque; it is either
    /// ShowroomModel or DealerModel.
    /// </summary>
    private GameObject currentModel;

    //Main
    public dfSprite GarageUI;
    public dfSprite MenuBar;
    public dfSprite CustomizeMenu;
    public dfSprite PaintBar;
    public dfSprite DecalBar;
    public dfSprite UpgradeMenu;
    public dfSprite UpgradeBar;
    public dfSprite CarStats;
    public dfSprite UpgradeLevel;
    public dfSprite Description;
    public dfSprite CarDealerMenu;
    public dfSprite CarDealerBar;
    public dfSprite ActionMenu;
    public dfButton BuyButton;
    public dfButton EquipButton;
    public dfSprite CarsOwnedMenu;
    public dfSprite CarsOwnedBar;
    public dfSprite QuitScreen;
    public dfSprite FadeScreen;
    public dfSprite LoadingScreen;

    //CarsDealer
    public dfCoverflow CarDealerScroll;
    /// <summary>
    /// Mirrors CarDealerScroll.selectedIndex and is also the index of the car whose DealerModel is
    /// active, so SelectInDealer can deactivate it before switching; ChangeColor paints this car
    /// too.
    /// </summary>
    int currentCarSelected = 0;

    //CarsOwned
    public dfCoverflow CarsOwnedScroll;

    //PaintShop
    public dfCoverflow CarPaintScroll;
    /// <summary>
    /// Last paint index applied; Update compares it with CarPaintScroll to detect a new swatch.
    /// </summary>
    int currentPaintSelected = 0;

    //Vehicle Wheel
    public Transform CarOwnedPlateau;
    public dfCoverflow CarOwnedScroll;
    public Transform CarOwnedCamera;
    /// <summary>
    /// Scroll index the owned-cars wheel last turned toward, compared against the scroll each frame
    /// in Update.
    /// </summary>
    private int currentPlateauIndex = 0;
    /// <summary>
    /// Camera euler angles TurnWheel heads for; only y comes from the selected car's menu model.
    /// </summary>
    private Vector3 targetRotation;
    /// <summary>
    /// True while a TurnWheel coroutine runs, so SelectCarOnWheel starts at most one at a time.
    /// </summary>
    bool turning = false;
    private float elapsedTime;

    //Vehicle Stats
    public dfLabel VehicleName;
    public dfSprite VehicleLogo;
    public dfSprite LockedItems;
    public dfLabel Price;
    public dfSprite UnlockedItems;
    public dfButton RaceButton;
    public dfProgressBar Power;
    public dfProgressBar PowerExtra;
    public dfProgressBar Torque;
    public dfProgressBar TorqueExtra;
    public dfProgressBar Brake;
    public dfProgressBar BrakeExtra;
    public dfProgressBar Nitro;
    public dfProgressBar NitroExtra;
    public dfProgressBar Health;
    public dfProgressBar HealthExtra;

    public dfProgressBar CarDealerPower;
    public dfProgressBar CarDealerTorque;
    public dfProgressBar CarDealerBrake;
    public dfProgressBar CarDealerNitro;
    public dfProgressBar CarDealerHealth;

    /// <summary>
    /// Set by the shop Open* methods and cleared by ClosePopupWindow and CloseShop; OpenShop,
    /// OpenBuyCoins and OpenFreeCoins use it to refuse stacking shop windows.
    /// </summary>
    bool shopOpen = false;

    //Shop
    public dfSprite ShopIntro;
    public dfSprite ShopBuyCoins;
    public dfSprite ShopBuyMoney;
    public dfSprite ShopRefillGas;
    public dfSprite ShopFreeCoins;
    public dfLabel FuelPrice;
    public dfSprite ShopWindow;
    public dfSprite GoToShop;
    public dfSprite GoToShopForFuel;
    public dfSprite EarnMoney;
    public dfButton Facebook;

    public GameObject HouseAd;
    public dfSprite FullScreenHouseAd;
    public GameObject HouseAdTexture;
    public GameObject HouseAdPlay;
    public GameObject HouseAdClose;

    //Rate
    public dfSprite RateScreen;

    //EndGame
    public dfSprite EndGameScreen;

    public dfFontBase font;

    public Transform GarageBackground;
    public Camera garageCam;

    public AudioSource music;
    public AudioSource upgradeSound;
    public AudioSource buttonSound;
    public AudioSource buySound;

    //Upgrade
    public dfButton upgradeButton;
    public dfLabel UpgradeAmount;
    public dfLabel UpgradePrice;
    public dfButton CurrentSelectedUpgrade;
    public dfButton BodyButton;
    public dfButton EngineButton;
    public dfButton IntakeButton;
    public dfButton TurboButton;
    public dfButton WheelButton;



    /// <summary>
    /// Callback run by ItemAnimation when the final element of a bar started with endOfAnimation
    /// finishes; null means nothing follows.
    /// </summary>
    FollowUpAnimation followUpAnimation;
    /// <summary>
    /// The popup Escape should close; ClosePopupWindow hides it and sets this back to null.
    /// </summary>
    dfSprite currentPopUpWindow;
    public dfSprite PopUpTop;
    public dfSprite PopUpBot;



    /// <summary>
    /// Time.time of the last handled Escape; with the one-second escapeCooldown below, holding the
    /// key acts once per second instead of every frame.
    /// </summary>
    private float escapeStart = 0f;
    private float escapeCooldown = 1f;
    /// <summary>
    /// Use this for initialization
    /// </summary>
    public void startGarage()
    {

        // Resetting timeScale matters because a paused race could leave it at zero, which would
        // freeze every Time.deltaTime-driven animation here.
        instance = this;
        Time.timeScale = 1;

        GarageUI.IsVisible = true;
        MenuBar.IsVisible = true;
        CustomizeMenu.IsVisible = false;
        UpgradeMenu.IsVisible = false;
        CarDealerMenu.IsVisible = false;
        CarsOwnedMenu.IsVisible = false;
        QuitScreen.IsVisible = false;
        ShopBuyCoins.IsVisible = false;
        ShopBuyMoney.IsVisible = false;
        ShopFreeCoins.IsVisible = false;
        ShopIntro.IsVisible = false;
        ShopRefillGas.IsVisible = false;
        ShopWindow.IsVisible = false;

        ShowroomModel.SetActive(false);
        DealerModel.SetActive(true);

        // The scroll is pointed at the equipped car before EquipCarInDealer, which copies the
        // scroll index back into CurrentCar and sets currentCar; reversing these would equip
        // whatever index the scroll had.
        CarDealerScroll.selectedIndex = Account.instance.CurrentCar;
        EquipCarInDealer();

        SetCredits();
        SetSounds();
        SetAllCarColors();

        // The menu bar slides in first, and CheckTutorial runs only when its last element lands.
        followUpAnimation = CheckTutorial;
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(MenuBar.transform, false, false, true));

        // The rate prompt opens on start unless the player chose never or rated ("NoRate" is 1),
        // and only once RateCounter is 3 or more.
        if (PlayerPrefs.GetInt("NoRate", 0) == 0 && PlayerPrefs.GetInt("RateCounter", 0) >= 3)
        {
            OpenRate();

        }



    }

    public void OpenFullScreenAd()
    {

        FullScreenHouseAd.IsVisible = true;
        HouseAdTexture.SetActive(false);
        HouseAdPlay.SetActive(true);
        HouseAdClose.SetActive(true);

    }
    public void CloseFullScreenAd()
    {

        FullScreenHouseAd.IsVisible = false;
        HouseAdTexture.SetActive(true);
        HouseAdPlay.SetActive(false);
        HouseAdClose.SetActive(false);
    }

    /// <summary>
    /// Run as the follow-up of the opening menu animation; during the intro tutorial it hands over
    /// to the level select tutorial and hides the house ad.
    /// </summary>
    public void CheckTutorial()
    {

        if (Account.instance.TutorialState == Account.Tutorial.Intro)
        {

            LevelSelect.instance.ShowTutorial();
            HouseAd.SetActive(false);
        }

        // Cleared so later bar animations don't trigger the tutorial again.
        followUpAnimation = null;

    }

    /// <summary>
    /// Shows the garage UI and slides the main menu bar in with no follow-up.
    /// </summary>
    public void ShowGarage()
    {
        GarageUI.IsVisible = true;

        followUpAnimation = null;
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(MenuBar.transform, false, false, true));
    }

    /// <summary>
    /// Reapplies each car's saved CarColor as the main texture of its menu material; cars without a
    /// MenuMaterial are skipped.
    /// </summary>
    public void SetAllCarColors()
    {
        foreach(var car in Account.instance.Cars)
        {

            if (car.MenuMaterial != null)
                car.MenuMaterial.mainTexture = Account.instance.Colors[car.CarColor];

        }
    }

    /// <summary>
    /// Music follows the music setting and the three effect sources follow the sound setting.
    /// </summary>
    public void SetSounds()
    {

        music.mute = Account.instance.settings.muteMusic;
        upgradeSound.mute = Account.instance.settings.muteSound;
        buttonSound.mute = Account.instance.settings.muteSound;
        buySound.mute = Account.instance.settings.muteSound;

        
    }

    public void ButtonClick()
    {

        buttonSound.Play();

    }

    public void BuySound()
    {

        buySound.Play();
    }

    public void MoreGames()
    {

        // If opening the web address throws, the store-scheme address in the catch is tried
        // instead.
        try
        {
            Application.OpenURL("https://play.google.com/store/apps/developer?id=WelbeVel");
        }
        catch
        {
            Application.OpenURL("market://search?q=pub:WelbeVel");
        }



    }

    /// <summary>
    /// Per-frame polling: Escape handling, then syncing the wheel, dealer and paint state with
    /// their coverflow scrolls while those menus are visible.
    /// </summary>
    void Update()
    {
        // GetKey is true every frame the key is held, so the cooldown is what limits handling to
        // one press per second.
        if (Input.GetKey(KeyCode.Escape) && escapeStart + escapeCooldown < Time.time)
        {

            escapeStart = Time.time;

            // Escape closes an open popup first, then opens the quit screen from the main menu;
            // from any submenu it goes back to the main menu.
            if (currentPopUpWindow != null)
            {

                ClosePopupWindow();

            }
            else if (MenuBar.IsVisible)
            {
                OpenQuitScreen();
            }
            else
                BackToMain();
        }

        // Polled only while the owned-cars menu is visible.
        if (CarsOwnedMenu.IsVisible)
        {

            // The angle uses integer division: with 4 cars, 360/(4+1) = 72, so index 3 gives 216;
            // with 6 cars, 360/7 = 51. SelectCarOnWheel runs every frame this test fails, but it
            // starts a new turn only when none is running.
            if (CarOwnedScroll.selectedIndex != currentPlateauIndex || CarOwnedCamera.eulerAngles.y != 360 / (Account.instance.Cars.Count + 1) * CarOwnedScroll.selectedIndex)
            {
                SelectCarOnWheel();
            }

        }

        // Browsing the dealer scroll only previews a car; SelectCarInDealer swaps the shown model
        // and buttons without equipping it.
        if (CarDealerMenu.IsVisible)
        {

            if (currentCarSelected != CarDealerScroll.selectedIndex)
                SelectCarInDealer();

        }

        // A new paint swatch is applied to the car selected in the dealer (currentCarSelected),
        // not necessarily the equipped one.
        if (CustomizeMenu.IsVisible)
        {

            if (currentPaintSelected != CarPaintScroll.selectedIndex)
            {
                ChangeColor();
            }

        }


    }

    /// <summary>
    /// The target yaw comes from the selected car's MenuModel local rotation, so the camera turns
    /// to face that model on the plateau.
    /// </summary>
    public void SelectCarOnWheel()
    {
        targetRotation = new Vector3(CarOwnedCamera.eulerAngles.x, Account.instance.Cars[CarOwnedScroll.selectedIndex].MenuModel.transform.localEulerAngles.y, CarOwnedCamera.eulerAngles.z);

        // While a turn is running, only the target is updated, and that coroutine keeps its own
        // copy of the end angle. A later frame's Update starts another turn if the camera still
        // isn't there.
        if(!turning)
        StartCoroutine(TurnWheel());


        // Recorded right away so Update stops re-requesting this index, though it can still call
        // again while the angle test differs.
        currentPlateauIndex = CarOwnedScroll.selectedIndex;
    }
    /// <summary>
    /// Eases the camera yaw toward targetRotation along the shortest way round. The ease factor is
    /// sin((t/2)·π/2), which reaches 1 at t = 2 s; at t = 1 s it is sin(π/4) ≈ 0.71, so about 71%
    /// of the turn is done in the first second.
    /// </summary>
    private IEnumerator TurnWheel()
    {
        turning = true;
        // Start and end are copied once, so changes to targetRotation during the turn don't affect
        // this run.
        Vector3 startingPos = CarOwnedCamera.eulerAngles;
        Vector3 endPos = targetRotation;
        elapsedTime = 0f;



        // DeltaAngle handles wrap-around, so 359° to 1° counts as 2° apart; the loop ends within
        // half a degree of the target.
        while (Mathf.Abs(Mathf.DeltaAngle(CarOwnedCamera.eulerAngles.y, endPos.y)) > 0.5f)
        {

            // LerpAngle takes the shorter arc; the camera's x and z are set to zero on every step.
            var angle = Mathf.LerpAngle(startingPos.y, endPos.y, Mathf.Sin((elapsedTime / 2) * Mathf.PI * .5f));
            CarOwnedCamera.eulerAngles = new Vector3(0, angle, 0);
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();

        }

        turning = false;

        yield return null;
    }

    /// <summary>
    /// Opens the Facebook page and pays a one-time 1000 credit reward. The reward is recorded in
    /// the "LikedOnFacebook" pref and the button is hidden; MiniSave is used here rather than Save.
    /// </summary>
    public void FacebookVote()
    {
        Application.OpenURL("https://www.facebook.com/WelbeVel");
        PlayerPrefs.SetInt("LikedOnFacebook", 1);
        Account.instance.Money += 1000;
        Account.instance.MiniSave();
        SetCredits();

        Facebook.IsVisible = false;
    }

    public void OpenEndGameScreen()
    {
        EndGameScreen.IsVisible = true;
    }

    /// <summary>
    /// Setting "EndGame" to 1 records that the end-game screen has been dismissed; ShowRelatedGames
    /// sets the same flag.
    /// </summary>
    public void CloseEndGameScreen()
    {
        EndGameScreen.IsVisible = false;
        PlayerPrefs.SetInt("EndGame", 1);
    }

    public void ShowRelatedGames()
    {
        Application.OpenURL("https://play.google.com/store/apps/developer?id=WelbeVel");
        EndGameScreen.IsVisible = false;
        PlayerPrefs.SetInt("EndGame", 1);
    }

    /// <summary>
    /// Precondition: currentPopUpWindow must be non-null, which Update checks before calling.
    /// </summary>
    public void ClosePopupWindow()
    {


        currentPopUpWindow.IsVisible = false;
        currentPopUpWindow = null;


        // The house ad comes back only on the main menu; submenus keep it hidden.
        if (MenuBar.IsVisible)
            HouseAd.SetActive(true);



        // Any popup closing also ends the shop session, so OpenShop works again.
        shopOpen = false;

    }

    /// <summary>
    /// Registering the quit screen as the current popup lets Escape close it through
    /// ClosePopupWindow.
    /// </summary>
    public void OpenQuitScreen()
    {
        currentPopUpWindow = QuitScreen;

        QuitScreen.IsVisible = true;
    }

    /// <summary>
    /// Saves the full account before quitting so that nothing changed since the last save is lost.
    /// </summary>
    public void QuitGame()
    {
        Account.instance.Save();
        Application.Quit();
    }

    public void CloseQuitScreen()
    {

        QuitScreen.IsVisible = false;

    }

    /// <summary>
    /// Credits and related counters are shown by Account's top bar; this only asks it to redraw.
    /// </summary>
    public void SetCredits()
    {
        Account.instance.topBar.UpdateTopBar();
    }

    public void OpenEarnMoney()
    {

        EarnMoney.IsVisible = true;
    }

    public void CloseEarnMoney()
    {

        EarnMoney.IsVisible = false;
        SetCredits();
    }

    public void OfferWall()
    {

        var options = new Dictionary<string, object>();
        options.Add("useClientSideCallbacks", "true");



    }

    public void OpenGoToShopForFuel()
    {
        GoToShopForFuel.IsVisible = true;
        HouseAd.SetActive(false);
    }

    public void CloseGoToShopForFuel()
    {
        GoToShopForFuel.IsVisible = false;
        HouseAd.SetActive(true);
    }

    public void OpenGoToShop()
    {
        GoToShop.IsVisible = true;
        HouseAd.SetActive(false);
    }

    public void CloseGoToShop()
    {
        GoToShop.IsVisible = false;
        HouseAd.SetActive(false);

    }

    /// <summary>
    /// Opening is refused while a shop window is already up; both go-to-shop prompts are hidden and
    /// the shop intro becomes the popup Escape closes.
    /// </summary>
    public void OpenShop()
    {
        if (shopOpen)
            return;

        GoToShop.IsVisible = false;
        GoToShopForFuel.IsVisible = false;
        ShopIntro.IsVisible = true;
        currentPopUpWindow = ShopIntro;
        HouseAd.SetActive(false);

        shopOpen = true;
    }

    /// <summary>
    /// Allowed when no shop window is open, or when coming from the shop intro; any other open shop
    /// window blocks it.
    /// </summary>
    public void OpenBuyCoins()
    {
        if (shopOpen && currentPopUpWindow != ShopIntro)
            return;

        ShopIntro.IsVisible = false;
        ShopBuyCoins.IsVisible = true;
        currentPopUpWindow = ShopBuyCoins;
        shopOpen = true;
    }

    /// <summary>
    /// Unlike OpenBuyCoins, this switch has no shopOpen guard and replaces whatever popup was
    /// current.
    /// </summary>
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
        // The fuel price is shown in the account's money format before the player confirms.
        FuelPrice.Text = Account.instance.ConvertMoney(Account.instance.GetFuelPrice());
        currentPopUpWindow = ShopRefillGas;
        shopOpen = true;
    }

    public void OpenFreeCoins()
    {
        if (shopOpen && currentPopUpWindow != ShopIntro)
            return;

        ShopIntro.IsVisible = false;
        ShopFreeCoins.IsVisible = true;
        currentPopUpWindow = ShopFreeCoins;
        shopOpen = true;
    }

    public void RefillGas()
    {
        // A full tank of ten costs GetFuelPrice, paid as BuyCar pays for a car.
        if (Account.instance.Money - Account.instance.GetFuelPrice() >= 0)
        {
            // The tank is set to a full 10 whatever fuel remained, so the price does not depend on
            // how empty it was.
            Account.instance.Money -= Account.instance.GetFuelPrice();
            Account.instance.Fuel = 10;
            Account.instance.MiniSave();
            SetCredits();
            // Closes the refill window, which OpenRefillGas registered as the current popup.
            ClosePopupWindow();
        }
        else
            OpenGoToShop();
    }

    /// <summary>
    /// Hides the shop window and ends the shop session; the house ad returns only on the main menu.
    /// </summary>
    public void CloseShop()
    {
        ShopWindow.IsVisible = false;
        if (MenuBar.IsVisible)
            HouseAd.SetActive(true);



        shopOpen = false;
    }

    /// <summary>
    /// The house ad is hidden so it doesn't sit over the rate prompt.
    /// </summary>
    public void OpenRate()
    {
        RateScreen.IsVisible = true;
        HouseAd.SetActive(false);
    }

    public void CloseRate()
    {
        RateScreen.IsVisible = false;
        // Resetting the counter to 0 means startGarage won't show the prompt again until
        // RateCounter is back at 3 or more.
        PlayerPrefs.SetInt("RateCounter", 0);
        HouseAd.SetActive(true);
    }

    /// <summary>
    /// Setting "NoRate" to 1 stops startGarage from ever opening the rate prompt again; Rate sets
    /// the same flag after opening the store page.
    /// </summary>
    public void NeverRate()
    {
        RateScreen.IsVisible = false;
        PlayerPrefs.SetInt("NoRate", 1);
    }

    public void Rate()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=" + Account.instance.publicationCodes.PackageName);
        RateScreen.IsVisible = false;
        PlayerPrefs.SetInt("NoRate", 1);
    }

    /// <summary>
    /// Slides the menu bar out, and Race runs when its last element finishes.
    /// </summary>
    public void PlayGame()
    {
        followUpAnimation = Race;
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(MenuBar.transform, true, false, true));
    }

    public void Race()
    {

        LevelSelect.instance.showLevelSelect();
    }

    /// <summary>
    /// Saves before the asynchronous load of the "Stadium" scene so the race starts from stored
    /// account state.
    /// </summary>
    IEnumerator loadlevel()
    {

        Account.instance.Save();

        AsyncOperation async = Application.LoadLevelAsync("Stadium");
        yield return async;
    }

    /// <summary>
    /// Used as the follow-up from BackToMain: it hides every submenu, restores the main bar and
    /// house ad, and slides the bar in.
    /// </summary>
    public void ShowMenu()
    {
        MenuBar.IsVisible = true;
        UpgradeMenu.IsVisible = false;
        CustomizeMenu.IsVisible = false;
        CarDealerMenu.IsVisible = false;
        CarsOwnedMenu.IsVisible = false;
        HouseAd.SetActive(true);

        followUpAnimation = null;
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(MenuBar.transform, false, false, true));
    }

    /// <summary>
    /// Customize, Upgrade, Car dealer and Cars owned all follow the same pattern: stop running
    /// animations, store the Show* follow-up, then slide the menu bar out.
    /// </summary>
    public void OpenCustomize()
    {
        // Stops every coroutine on this object: bar, opacity and fade animations and TurnWheel.
        // Half-finished animations therefore can't keep moving elements or fire an old follow-up.
        StopAllCoroutines();

        followUpAnimation = ShowCustomize;
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(MenuBar.transform, true, false, true));
        // No fade starts here, so this only chooses the model a later FadeAnimation would show.
        currentModel = DealerModel;
    }

    public void OpenUpgrade()
    {
        StopAllCoroutines();


        followUpAnimation = ShowUpgrade;
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(MenuBar.transform, true, false, true));
        currentModel = DealerModel;
    }

    public void OpenCarDealer()
    {
        StopAllCoroutines();



        followUpAnimation = ShowCarDealer;
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(MenuBar.transform, true, false, true));


    }

    public void OpenCarsOwned()
    {
        StopAllCoroutines();

        followUpAnimation = ShowCarsOwned;
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(MenuBar.transform, true, false, true));
        // The owned-cars menu is the only Open* path that swaps scene models, using a fade to the
        // showroom.
        currentModel = ShowroomModel;
        // Runs alongside the bar animation; the model swap happens once the fade screen is fully
        // opaque.
        StartCoroutine(FadeAnimation());
    }

    /// <summary>
    /// Runs as a follow-up: the submenu appears, the main bar hides, and the paint and decal bars
    /// slide in.
    /// </summary>
    public void ShowCustomize()
    {
        CustomizeMenu.IsVisible = true;
        MenuBar.IsVisible = false;

        followUpAnimation = null;
        HouseAd.SetActive(false);

        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(PaintBar.transform, false, false, true));
        // Only the paint bar is flagged endOfAnimation, and followUpAnimation was just cleared, so
        // neither bar triggers anything on arrival.
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(DecalBar.transform, false, false, false));
    }



    /// <summary>
    /// Runs as a follow-up; it shows the upgrade screen, slides in its bars, stat panels and
    /// description, then selects the intake tab.
    /// </summary>
    public void ShowUpgrade()
    {
        UpgradeMenu.IsVisible = true;
        MenuBar.IsVisible = false;

        followUpAnimation = null;
        HouseAd.SetActive(false);

        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(UpgradeBar.transform, false, false, true));
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(CarStats.transform, false, true, false));
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(UpgradeLevel.transform, false, true, false));
        StartCoroutine("OpacityAnimation", new OpacityOptions(Description, false));

        // SetUpgrades must fill the stat bars before SelectIntake, because the preview bar is
        // placed from Torque.Value.
        SetUpgrades();

        // All preview bars are hidden first; SelectIntake then shows only TorqueExtra.
        PowerExtra.IsVisible = false;
        TorqueExtra.IsVisible = false;
        BrakeExtra.IsVisible = false;
        NitroExtra.IsVisible = false;
        HealthExtra.IsVisible = false;
        SelectIntake();


    }

    /// <summary>
    /// Runs as a follow-up; it opens the dealer on the equipped car and slides in the dealer bar.
    /// </summary>
    public void ShowCarDealer()
    {
        CarDealerMenu.IsVisible = true;
        MenuBar.IsVisible = false;
        followUpAnimation = null;
        HouseAd.SetActive(false);

        // Starts browsing at the equipped car; SelectCarInDealer then swaps the dealer model and
        // hides the action menu, since the selection is the current car.
        CarDealerScroll.selectedIndex = Account.instance.CurrentCar;

        SelectCarInDealer();
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(CarDealerBar.transform, false, false, true));

        // Restores full opacity, since BackToMain fades ActionMenu out when leaving the dealer.
        ActionMenu.Opacity = 1f;

    }

    /// <summary>
    /// Runs as a follow-up; it opens the owned-cars menu on the equipped car and slides in its bar.
    /// </summary>
    public void ShowCarsOwned()
    {
        CarsOwnedMenu.IsVisible = true;
        MenuBar.IsVisible = false;
        followUpAnimation = null;
        HouseAd.SetActive(false);
        CarsOwnedScroll.selectedIndex = Account.instance.CurrentCar;
        StartCoroutine("MenuBarAnimation", new BarAnimationOptions(CarsOwnedBar.transform, false, false, true));


    }

    /// <summary>
    /// Slides out whichever submenu is visible and queues ShowMenu as the follow-up. The account is
    /// then saved whichever menu was open.
    /// </summary>
    public void BackToMain()
    {
        StopAllCoroutines();

        // The follow-up fires from the submenu bar's last element; if no submenu is visible,
        // nothing is animated and ShowMenu doesn't run.
        followUpAnimation = ShowMenu;


        // Only UpgradeBar is flagged endOfAnimation; CarStats and UpgradeLevel slide out
        // horizontally alongside it without triggering the follow-up.
        if (UpgradeMenu.IsVisible)
        {
            StartCoroutine("MenuBarAnimation", new BarAnimationOptions(UpgradeBar.transform, true, false, true));
            StartCoroutine("MenuBarAnimation", new BarAnimationOptions(CarStats.transform, true, true, false));
            StartCoroutine("MenuBarAnimation", new BarAnimationOptions(UpgradeLevel.transform, true, true, false));
            StartCoroutine("OpacityAnimation", new OpacityOptions(Description, true));
            currentModel = DealerModel;

        }
        else if (CustomizeMenu.IsVisible)
        {
            // A speed of 0.35 stretches each element's exit from 0.3 s to 0.3/0.35 ≈ 0.86 s.
            StartCoroutine("MenuBarAnimation", new BarAnimationOptions(PaintBar.transform, true, false, true, 0.35f));
            StartCoroutine("MenuBarAnimation", new BarAnimationOptions(DecalBar.transform, true, false, false, 0.35f));
            currentModel = DealerModel;
        }
        else if (CarDealerMenu.IsVisible)
        {
            StartCoroutine("MenuBarAnimation", new BarAnimationOptions(CarDealerBar.transform, true, false, true));
            StartCoroutine("OpacityAnimation", new OpacityOptions(ActionMenu, true));

            // Leaving the dealer points the scroll back at the equipped car. A car only browsed is
            // therefore not equipped, and the dealer model shown returns to the current car.
            CarDealerScroll.selectedIndex = Account.instance.CurrentCar;
            EquipCarInDealer();
        }
        else if (CarsOwnedMenu.IsVisible)
        {
            StartCoroutine("MenuBarAnimation", new BarAnimationOptions(CarsOwnedBar.transform, true, false, true));
            currentModel = DealerModel;
            // Fades back from the showroom to the dealer model.
            StartCoroutine(FadeAnimation());
        }
        Account.instance.Save();
    }

    /// <summary>
    /// The purchase needs Money ≥ Price. It deducts the price, unlocks the car, equips it and
    /// saves, and logs a store analytics event; if money is short, the go-to-shop prompt opens.
    /// </summary>
    public void BuyCar()
    {
        if (Account.instance.Money - Account.instance.Cars[currentCarSelected].Price >= 0)
        {
            Account.instance.Money -= Account.instance.Cars[currentCarSelected].Price;
            // currentCarSelected is the dealer selection, which Update keeps equal to the scroll
            // index, so this is the car the player is viewing.
            currentCar = Account.instance.Cars[currentCarSelected];

            currentCar.Unlocked = true;

            // Equipping makes the bought car current, so SelectCarInDealer hides the action menu.
            EquipCarInDealer();

            SetCredits();
            Account.instance.Save();

            Analytics.gua.sendEventHit("Store", "BuyCar", null, 0);
        }
        else
            OpenGoToShop();
    }

    public void SetCarsInShowroom()
    {

        // Requires a scene object named "Cars" whose children are the cars' MenuModel objects.
        Transform cars = GameObject.Find("Cars").transform;

        for (var i = 0; i < Account.instance.Cars.Count; i++)
        {


            // Each car's menu model is searched for among the children, so the work is cars ×
            // children; children matching no car are left untouched.
            foreach (Transform model in cars)
            {

                if (Account.instance.Cars[i].MenuModel == model.gameObject)
                {

                    // Each matching model must have "Normal" and "Silhouette" children; unlocked
                    // cars show the normal mesh and locked ones only the silhouette.
                    GameObject normal = model.transform.FindChild("Normal").gameObject;
                    GameObject silhouete = model.transform.FindChild("Silhouette").gameObject;

                    if (Account.instance.Cars[i].Unlocked)
                    {

                        normal.SetActive(true);
                        silhouete.SetActive(false);
                    }


                    else
                    {

                        normal.SetActive(false);
                        silhouete.SetActive(true);
                    }


                }


                else
                {

                    continue;
                }

            }

        }

    }

    /// <summary>
    /// Makes the dealer scroll's car the equipped one, refreshes the dealer view, and redraws the
    /// top bar.
    /// </summary>
    public void EquipCarInDealer()
    {

        // The scroll index is copied straight into CurrentCar, so a locked car would also become
        // current if this were called while it is selected.
        Account.instance.CurrentCar = CarDealerScroll.selectedIndex;
        currentCar = Account.instance.Cars[Account.instance.CurrentCar];
        SelectCarInDealer();

        Account.instance.topBar.UpdateTopBar();

    }

    /// <summary>
    /// Paints the dealer's selected car with the chosen swatch and stores the index in CarColor, so
    /// SetAllCarColors can reapply it later.
    /// </summary>
    void ChangeColor()
    {
        currentPaintSelected = CarPaintScroll.selectedIndex;

        Account.Car carnow = Account.instance.Cars[currentCarSelected];
        carnow.MenuMaterial.mainTexture = Account.instance.Colors[currentPaintSelected];
        carnow.CarColor = currentPaintSelected;
    }

    void SelectCarInDealer()
    {

        // The old model must be deactivated before currentCarSelected is overwritten, or its index
        // would be lost and two dealer models would show.
        Account.instance.Cars[currentCarSelected].DealerModel.SetActive(false);
        currentCarSelected = CarDealerScroll.selectedIndex;
        Account.instance.Cars[currentCarSelected].DealerModel.SetActive(true);

        // The equipped car needs no action; an owned car offers Equip and a locked one offers Buy
        // with its formatted price.
        if (Account.instance.CurrentCar == currentCarSelected)
        {

            ActionMenu.IsVisible = false;
        }
        else
        {
            if (Account.instance.Cars[currentCarSelected].Unlocked)
            {
                BuyButton.IsVisible = false;
                EquipButton.IsVisible = true;
            }
            else
            {
                BuyButton.Text = "Buy " + Account.instance.ConvertMoney(Account.instance.Cars[currentCarSelected].Price);
                BuyButton.IsVisible = true;
                EquipButton.IsVisible = false;
            }

            ActionMenu.IsVisible = true;
        }

        // Each bar reduces to (stat − offset) / range, since 1/(110/(x−100)) = (x−100)/110. The
        // stat is Start plus one fifth of (End − Start) per upgrade level, so level 5 reaches End.
        // Example: StartSpeed 150, EndSpeed 200, PowerUpgrade 2 gives 150 + 2·10 = 170, and
        // (170−100)/110 ≈ 0.64. If the stat equals the offset, the float division yields 1/∞ = 0
        // rather than an error.
        CarDealerPower.Value = 1f / (110f / (Account.instance.Cars[currentCarSelected].StartSpeed +
                                    (Account.instance.Cars[currentCarSelected].PowerUpgrade *
                                    ((Account.instance.Cars[currentCarSelected].EndSpeed - Account.instance.Cars[currentCarSelected].StartSpeed)) / 5f) -
                                     100));
        CarDealerTorque.Value = 1f / (110f / (Account.instance.Cars[currentCarSelected].StartTorque +
                                    (Account.instance.Cars[currentCarSelected].TorqueUpgrade *
                                    ((Account.instance.Cars[currentCarSelected].EndTorque - Account.instance.Cars[currentCarSelected].StartTorque)) / 5f) -
                                     150));
        CarDealerBrake.Value = 1f / (165f / (Account.instance.Cars[currentCarSelected].StartBrake +
                                    (Account.instance.Cars[currentCarSelected].BrakeUpgrade *
                                    ((Account.instance.Cars[currentCarSelected].EndBrake - Account.instance.Cars[currentCarSelected].StartBrake)) / 5f) -
                                     150));
        // Same form with a nitro offset of 5 and range 11, and for health below, an offset of 1
        // and range 9.
        CarDealerNitro.Value = 1f / (11f / (Account.instance.Cars[currentCarSelected].StartNitro +
                                    (Account.instance.Cars[currentCarSelected].NitroUpgrade *
                                    ((Account.instance.Cars[currentCarSelected].EndNitro - Account.instance.Cars[currentCarSelected].StartNitro)) / 5f) -
                                     5));
        CarDealerHealth.Value = 1f / (9f / (Account.instance.Cars[currentCarSelected].StartHealth +
                                    (Account.instance.Cars[currentCarSelected].HealthUpgrade *
                                    ((Account.instance.Cars[currentCarSelected].EndHealth - Account.instance.Cars[currentCarSelected].StartHealth)) / 5f) -
                                     1));


    }

    public void SelectLeft()
    {

        SelectCar(-1);

    }

    public void SelectRight()
    {

        SelectCar(1);

    }


    /// <summary>
    /// Moves CurrentCar by change and wraps at both ends. Example: with 4 cars, −1 from 0 becomes
    /// 3, and +1 from 3 gives 4, which wraps to 0. Only single steps wrap; a change of ±2 could
    /// leave the range.
    /// </summary>
    public void SelectCar(int change)
    {
        Account.instance.CurrentCar += change;
        if (Account.instance.CurrentCar < 0)
        {
            Account.instance.CurrentCar = Account.instance.Cars.Count - 1;
        }
        if (Account.instance.CurrentCar == Account.instance.Cars.Count)
        {
            Account.instance.CurrentCar = 0;
        }
        currentCar = Account.instance.Cars[Account.instance.CurrentCar];

    }



    /// <summary>
    /// Fills the five upgrade-screen bars for currentCar using the same (stat − offset)/range
    /// formula as the dealer preview.
    /// </summary>
    public void SetUpgrades()
    {

        Power.Value =  1f / (110f / (currentCar.StartSpeed + currentCar.PowerUpgrade * ((currentCar.EndSpeed - currentCar.StartSpeed) / 5f) - 100));
        Torque.Value = 1f / (110f / (currentCar.StartTorque + currentCar.TorqueUpgrade * ((currentCar.EndTorque - currentCar.StartTorque) / 5f) - 150));
        Brake.Value =  1f / (165f / (currentCar.StartBrake + currentCar.BrakeUpgrade * ((currentCar.EndBrake - currentCar.StartBrake) / 5f) - 150));
        Nitro.Value =  1f / (11f / (currentCar.StartNitro + currentCar.NitroUpgrade * ((currentCar.EndNitro - currentCar.StartNitro) / 5f) - 5));
        Health.Value = 1f / (9f / (currentCar.StartHealth + currentCar.HealthUpgrade * ((currentCar.EndHealth - currentCar.StartHealth) / 5f) - 1));
    }



    /// <summary>
    /// Power, torque, brake, turbo and body all follow one pattern. The price is (Start +
    /// (level+1)·(End − Start)/50) · PricePer&lt;stat&gt;. Example: StartSpeed 150, EndSpeed 200,
    /// level 2 gives 150 + 3·1 = 153, times PricePerSpeed. When Money covers it, the rounded price
    /// is deducted, the level goes up and the bars, credits and save are refreshed; otherwise the
    /// go-to-shop prompt opens.
    /// </summary>
    public void UpgradePower()
    {
        // The affordability check uses the unrounded price, while the deduction rounds it. This
        // method does not check the five-level cap itself; the Select* methods disable the upgrade
        // button at level 5.
        if (Account.instance.Money - (currentCar.StartSpeed + (currentCar.PowerUpgrade + 1) * ((currentCar.EndSpeed - currentCar.StartSpeed) / 10f / 5f)) * Account.instance.PricePerSpeed >= 0)
        {
            Account.instance.Money -= Mathf.RoundToInt((currentCar.StartSpeed + (currentCar.PowerUpgrade + 1) * ((currentCar.EndSpeed - currentCar.StartSpeed) / 10f / 5f)) * Account.instance.PricePerSpeed);

            currentCar.PowerUpgrade++;
            upgradeSound.Play();
            SetUpgrades();
            SetCredits();
            Account.instance.Save();

        }
        else
            OpenGoToShop();


    }

    public void UpgradeTorque()
    {
        if (Account.instance.Money - (currentCar.StartTorque + (currentCar.TorqueUpgrade + 1) * ((currentCar.EndTorque - currentCar.StartTorque) / 10f / 5f)) * Account.instance.PricePerTorque >= 0)
        {
            Account.instance.Money -= Mathf.RoundToInt((currentCar.StartTorque + (currentCar.TorqueUpgrade + 1) * ((currentCar.EndTorque - currentCar.StartTorque) / 10f / 5f)) * Account.instance.PricePerTorque);

            currentCar.TorqueUpgrade++;
            upgradeSound.Play();
            SetUpgrades();
            SetCredits();
            Account.instance.Save();

        }
        else
            OpenGoToShop();

    }

    public void UpgradeBrake()
    {
        if (Account.instance.Money - (currentCar.StartBrake + (currentCar.BrakeUpgrade + 1f) * ((currentCar.EndBrake - currentCar.StartBrake) / 10f / 5f)) * Account.instance.PricePerBrake >= 0)
        {
            Account.instance.Money -= Mathf.RoundToInt((currentCar.StartBrake + (currentCar.BrakeUpgrade + 1f) * ((currentCar.EndBrake - currentCar.StartBrake) / 10f / 5f)) * Account.instance.PricePerBrake);

            // A brake purchase raises BrakeUpgrade and HandBrakeUpgrade together, so both stay at
            // the same level.
            currentCar.BrakeUpgrade++;

            currentCar.HandBrakeUpgrade++;
            upgradeSound.Play();
            SetUpgrades();
            SetCredits();
            Account.instance.Save();

        }
        else
            OpenGoToShop();
    }

    public void UpgradeTurbo()
    {
        if (Account.instance.Money - (currentCar.StartNitro + (currentCar.NitroUpgrade + 1f) * ((currentCar.EndNitro - currentCar.StartNitro) / 10f / 5f)) * Account.instance.PricePerNitro >= 0)
        {
            Account.instance.Money -= Mathf.RoundToInt((currentCar.StartNitro + (currentCar.NitroUpgrade + 1f) * ((currentCar.EndNitro - currentCar.StartNitro) / 10f / 5f)) * Account.instance.PricePerNitro);

            currentCar.NitroUpgrade++;
            upgradeSound.Play();
            SetUpgrades();
            SetCredits();
            Account.instance.Save();

        }
        else
            OpenGoToShop();
    }

    public void UpgradeBody()
    {
        if (Account.instance.Money - (currentCar.StartHealth + (currentCar.HealthUpgrade + 1) * ((currentCar.EndHealth - currentCar.StartHealth) / 10f / 5f)) * Account.instance.PricePerHealth >= 0)
        {
            Account.instance.Money -= Mathf.RoundToInt((currentCar.StartHealth + (currentCar.HealthUpgrade + 1) * ((currentCar.EndHealth - currentCar.StartHealth) / 10f / 5f)) * Account.instance.PricePerHealth);

            currentCar.HealthUpgrade++;
            upgradeSound.Play();
            SetUpgrades();
            SetCredits();
            Account.instance.Save();
       }
       else
        OpenGoToShop();


       
    }

    /// <summary>
    /// Applies the upgrade for the selected tab, then reselects that tab. Reselecting refreshes the
    /// level text and price, and switches to "Maxed" once the level reaches 5. Upgrade* has already
    /// run SetUpgrades, so the preview bar is placed from the new values.
    /// </summary>
    public void Upgrade()
    {

        if (CurrentSelectedUpgrade == EngineButton)
        {
            UpgradePower();
            SelectEngine();

        }
        else if (CurrentSelectedUpgrade == IntakeButton)
        {
            UpgradeTorque();
            SelectIntake();


        }
        else if (CurrentSelectedUpgrade == WheelButton)
        {
            UpgradeBrake();
            SelectWheel();

        }
        else if (CurrentSelectedUpgrade == TurboButton)
        {
            UpgradeTurbo();
            SelectTurbo();

        }
        else if (CurrentSelectedUpgrade == BodyButton)
        {
            UpgradeBody();
            SelectBody();

        }


    }

    /// <summary>
    /// Body, Engine, Intake, Turbo and Wheel tabs share one pattern: highlight the tab, then either
    /// show the next level's price, the level text and a preview bar, or show "Maxed" and disable
    /// the button once the level reaches 5.
    /// </summary>
    public void SelectBody()
    {

        SelectUpgrade(BodyButton);

        if (currentCar.HealthUpgrade < 5)
        {

            // Same price formula as UpgradeBody, rounded, so the shown price matches what is
            // deducted.
            var price = Mathf.RoundToInt((currentCar.StartHealth + (currentCar.HealthUpgrade + 1) * ((currentCar.EndHealth - currentCar.StartHealth) / 10f / 5f)) * Account.instance.PricePerHealth);


            UpgradeAmount.Text = (currentCar.HealthUpgrade).ToString() + "/5";
            UpgradeAmount.Color = new Color(0.5f, 1f, 1f);

            UpgradePrice.Text = Account.instance.ConvertMoney(price);
            UpgradePrice.IsVisible = true;

            upgradeButton.Enable();

            // The preview bar starts 2 px past the filled part of Health. Example: a 200 px bar at
            // 0.333 gives round(66.7) + 2 = 69 px of left padding.
            HealthExtra.Padding.left = Mathf.RoundToInt(Health.Width * Health.Value) + 2;
            var targetHealth = 1f / (9f / (currentCar.StartHealth + (currentCar.HealthUpgrade + 1) * ((currentCar.EndHealth - currentCar.StartHealth) / 5f) - 1));
            var healthValue = targetHealth - Health.Value;
            // The preview length is the next level's fraction minus the current one, plus 0.05.
            // Example: StartHealth 3, EndHealth 8, level 1: current (4−1)/9 = 0.333, next (5−1)/9
            // = 0.444, preview 0.111 + 0.05 = 0.161.
            HealthExtra.Value = healthValue + 0.05f;
            HealthExtra.IsVisible = true;



        }
        else
        {
            // At level 5 the button is disabled, which is what keeps UpgradeBody from going past
            // the cap.
            upgradeButton.Disable();
            UpgradePrice.IsVisible = false;

            UpgradeAmount.Text = "Maxed";
            UpgradeAmount.Color = new Color(1f, 0.7f, 0f);
        }
    }

    /// <summary>
    /// Same as SelectBody for engine power; Power.Value must already be set by SetUpgrades, because
    /// the preview bar is placed from it.
    /// </summary>
    public void SelectEngine()
    {


        SelectUpgrade(EngineButton);

        if (currentCar.PowerUpgrade < 5)
        {
            

            var price = Mathf.RoundToInt((currentCar.StartSpeed + (currentCar.PowerUpgrade + 1) * ((currentCar.EndSpeed - currentCar.StartSpeed) / 10f / 5f)) * Account.instance.PricePerSpeed);


            UpgradeAmount.Text = (currentCar.PowerUpgrade).ToString() + "/5";
            UpgradeAmount.Color = new Color(0.5f, 1f, 1f);

            UpgradePrice.Text = Account.instance.ConvertMoney(price);
            UpgradePrice.IsVisible = true;
            upgradeButton.Enable();

            PowerExtra.Padding.left = Mathf.RoundToInt(Power.Width * Power.Value) + 2;
            var targetPower = 1f / (110f / (currentCar.StartSpeed + (currentCar.PowerUpgrade + 1) * ((currentCar.EndSpeed - currentCar.StartSpeed) / 5f) - 100));
            var powerValue = targetPower - Power.Value;
            PowerExtra.Value = powerValue + 0.05f;
            PowerExtra.IsVisible = true;
        }
        else
        {
            upgradeButton.Disable();
            UpgradePrice.IsVisible = false;

            UpgradeAmount.Text = "Maxed";
            UpgradeAmount.Color = new Color(1f, 0.7f, 0f);
        }
    }

    /// <summary>
    /// Same as SelectBody for torque; ShowUpgrade opens on this tab.
    /// </summary>
    public void SelectIntake()
    {

        SelectUpgrade(IntakeButton);

        if (currentCar.TorqueUpgrade < 5)
        {
            var price = Mathf.RoundToInt((currentCar.StartTorque + (currentCar.TorqueUpgrade + 1) * ((currentCar.EndTorque - currentCar.StartTorque) / 10f / 5f)) * Account.instance.PricePerTorque);


            UpgradeAmount.Text = (currentCar.TorqueUpgrade).ToString() + "/5";
            UpgradeAmount.Color = new Color(0.5f, 1f, 1f);

            UpgradePrice.Text = Account.instance.ConvertMoney(price);
            UpgradePrice.IsVisible = true;
            upgradeButton.Enable();

            TorqueExtra.Padding.left = Mathf.RoundToInt(Torque.Width * Torque.Value) + 2;
            var targetTorque = 1f / (110f / (currentCar.StartTorque + (currentCar.TorqueUpgrade + 1) * ((currentCar.EndTorque - currentCar.StartTorque) / 5f) - 150));
            var torqueValue = targetTorque - Torque.Value;
            TorqueExtra.Value = torqueValue + 0.05f;
            TorqueExtra.IsVisible = true;
        }
        else
        {
            upgradeButton.Disable();
            UpgradePrice.IsVisible = false;

            UpgradeAmount.Text = "Maxed";
            UpgradeAmount.Color = new Color(1f, 0.7f, 0f);
        }
    }

    /// <summary>
    /// Same as SelectBody for nitro, using the offset 5 and range 11.
    /// </summary>
    public void SelectTurbo()
    {


        SelectUpgrade(TurboButton);

        if (currentCar.NitroUpgrade < 5)
        {

            var price = Mathf.RoundToInt((currentCar.StartNitro + (currentCar.NitroUpgrade + 1f) * ((currentCar.EndNitro - currentCar.StartNitro) / 10f / 5f)) * Account.instance.PricePerNitro);


            UpgradeAmount.Text = (currentCar.NitroUpgrade).ToString() + "/5";
            UpgradeAmount.Color = new Color(0.5f, 1f, 1f);

            UpgradePrice.Text = Account.instance.ConvertMoney(price);
            UpgradePrice.IsVisible = true;

            upgradeButton.Enable();

            NitroExtra.Padding.left = Mathf.RoundToInt(Nitro.Width * Nitro.Value) + 2;
            var targetNitro = 1f / (11f / (currentCar.StartNitro + (currentCar.NitroUpgrade + 1) * ((currentCar.EndNitro - currentCar.StartNitro) / 5f) - 5));
            var NitroValue = targetNitro - Nitro.Value;
            NitroExtra.Value = NitroValue + 0.05f;
            NitroExtra.IsVisible = true;
        }
        else
        {
            upgradeButton.Disable();
            UpgradePrice.IsVisible = false;
            UpgradeAmount.Text = "Maxed";
            UpgradeAmount.Color = new Color(1f, 0.7f, 0f);
        }
    }

    /// <summary>
    /// Same as SelectBody for brakes, using the offset 150 and range 165.
    /// </summary>
    public void SelectWheel()
    {



        SelectUpgrade(WheelButton);

        if (currentCar.BrakeUpgrade < 5)
        {
            var price = Mathf.RoundToInt((currentCar.StartBrake + (currentCar.BrakeUpgrade + 1f) * ((currentCar.EndBrake - currentCar.StartBrake) / 10f / 5f)) * Account.instance.PricePerBrake);


            UpgradeAmount.Text = (currentCar.BrakeUpgrade).ToString() + "/5";
            UpgradeAmount.Color = new Color(0.5f, 1f, 1f);

            UpgradePrice.Text = Account.instance.ConvertMoney(price);
            UpgradePrice.IsVisible = true;
            upgradeButton.Enable();

            BrakeExtra.Padding.left = Mathf.RoundToInt(Brake.Width * Brake.Value) + 2;
            var targetBrake = 1f / (165f / (currentCar.StartBrake + (currentCar.BrakeUpgrade + 1) * ((currentCar.EndBrake - currentCar.StartBrake) / 5f) - 150));
            var BrakeValue = targetBrake - Brake.Value;
            BrakeExtra.Value = BrakeValue + 0.05f;
            BrakeExtra.IsVisible = true;
        }
        else
        {
            upgradeButton.Disable();
            UpgradePrice.IsVisible = false;

            UpgradeAmount.Text = "Maxed";
            UpgradeAmount.Color = new Color(1f, 0.7f, 0f);
        }
    }



    /// <summary>
    /// Moves the "Selection" highlight from the old tab to item; each tab button needs a child
    /// named "Selection" with a dfControl.
    /// </summary>
    public void SelectUpgrade(dfButton item)
    {

        

        // When switching tabs, every preview bar is hidden so only the new tab's Select* method
        // shows one.
        if (CurrentSelectedUpgrade != null)
        {

            CurrentSelectedUpgrade.transform.FindChild("Selection").GetComponent<dfControl>().IsVisible = false;

            PowerExtra.IsVisible = false;
            TorqueExtra.IsVisible = false;
            BrakeExtra.IsVisible = false;
            NitroExtra.IsVisible = false;
            HealthExtra.IsVisible = false;

        }
        else
        {
            // The upgrade button is revealed the first time any tab is chosen, when there was no
            // previous selection.
            upgradeButton.IsVisible = true;
        }

        CurrentSelectedUpgrade = item;
        CurrentSelectedUpgrade.transform.FindChild("Selection").GetComponent<dfControl>().IsVisible = true;







    }

    /// <summary>
    /// Fades the full-screen cover in, swaps which scene model is active while it is opaque, then
    /// fades it out. Fade-in takes about 0.6 s (dt/0.6 per frame; at 60 fps about 36 frames to
    /// reach 0.99), each pause 0.1 s and fade-out about 0.8 s, roughly 1.6 s in total.
    /// </summary>
    IEnumerator FadeAnimation()
    {


        dfControl item = FadeScreen;





        item.IsVisible = true;
        item.Opacity = 0f;
        item.IsVisible = true;

        // Opacity is raised by frame time, so the fade's duration doesn't depend on frame rate; it
        // stops just short of 1, and the line after it forces the exact value.
        while (item.Opacity <= .99f)
        {
            float speed = Time.deltaTime / .6f;

            item.Opacity += speed;
            yield return new WaitForEndOfFrame();

        }

        item.Opacity = 1f;



        yield return new WaitForSeconds(.1f);

        // Both models are turned off before currentModel is turned on, so only one is active,
        // whichever path set currentModel.
        ShowroomModel.SetActive(false);
        DealerModel.SetActive(false);

        currentModel.SetActive(true);

        // Silhouettes are refreshed when the showroom is shown, so cars unlocked since the last
        // visit appear in full.
        if (currentModel == ShowroomModel)
        {
            SetCarsInShowroom();
        }
        yield return new WaitForSeconds(.1f);

        item.Opacity = 1f;

        while (item.Opacity >= 0.01f)
        {
            float speed = Time.deltaTime / .8f;

            item.Opacity -= speed;
            yield return new WaitForEndOfFrame();
        }

        item.IsVisible = false;
        item.Opacity = 0;



        yield return null;
    }

    /// <summary>
    /// Fades a control out and hides it, or shows it and fades it in, over about 0.6 s; it gets its
    /// arguments through OpacityOptions because of the string-named StartCoroutine.
    /// </summary>
    IEnumerator OpacityAnimation(OpacityOptions parameters)
    {


        dfControl item = parameters.item;
        bool fadeOut = parameters.fadeOut;



        // The control is made visible even for a fade-out, so its fade is drawn before it is
        // hidden.
        item.IsVisible = true;

        if (fadeOut)
        {

            item.Opacity = 1f;

            while (item.Opacity >= 0.01f)
            {
                float speed = Time.deltaTime / .6f;

                item.Opacity -= speed;
                yield return new WaitForEndOfFrame();
            }

            item.IsVisible = false;

            yield return null;
        }
        else
        {

            item.Opacity = 0f;
            item.IsVisible = true;

            while (item.Opacity <= .99f)
            {
                float speed = Time.deltaTime / .6f;

                item.Opacity += speed;
                yield return new WaitForEndOfFrame();

            }

            yield return null;
        }


    }

    /// <summary>
    /// Animates a bar's children in or out one after another. The children named "AnchorTop" and
    /// "AnchorBot" mark the end positions and are not animated. Started by name with
    /// StartCoroutine, so renaming this method breaks every caller.
    /// </summary>
    IEnumerator MenuBarAnimation(BarAnimationOptions parameters)
    {

        Transform parent = parameters.item;
        bool inverse = parameters.inverse;
        bool horizontal = parameters.horizontal;
        bool endOfAnimation = parameters.endOfAnimation;
        float speed = parameters.speed;
        List<dfControl> Elements = new List<dfControl>();
        // Both anchor children are required; the bar's other dfControl children are the animated
        // elements.
        dfSprite AnchorTop = parent.transform.FindChild("AnchorTop").GetComponent<dfSprite>();
        dfSprite AnchorBot = parent.transform.FindChild("AnchorBot").GetComponent<dfSprite>();

        foreach (Transform child in parent)
        {

            dfControl item = child.GetComponent<dfControl>();

            // Entering elements jump to the bottom anchor (or, when horizontal, the anchor's x)
            // before any starts moving, so none flash at their resting spot.
            if (item != null && !item.gameObject.name.Contains("Anchor"))
            {

                Elements.Add(item);

                if (!horizontal && !inverse)
                    item.Position = new Vector3(item.Position.x, AnchorBot.Position.y);

                if (horizontal && !inverse)
                    item.Position = new Vector3(AnchorBot.Position.x, item.Position.y);
            }





        }

        // Elements start in left-to-right order of floored x. In horizontal entry all x values
        // were just set to AnchorBot's, so they tie, and List.Sort doesn't keep a fixed order
        // among equal keys.
        Elements.Sort(delegate(dfControl x, dfControl y)
        {

            return Mathf.FloorToInt(x.Position.x).CompareTo(Mathf.FloorToInt(y.Position.x));
        });



        // Exits are staggered twice as fast as entries.
        float modifier = (inverse) ? .5f : 1;

        // The stagger spreads starts over about one second. Example: 4 elements entering start
        // 0.25 s apart; exiting, 0.125 s apart. With no elements the loop doesn't run, and no
        // follow-up fires.
        float waitTime = (1f / Elements.Count) * modifier;

        for (int i = 0; i < Elements.Count; i++)
        {
            bool isLast = i == Elements.Count - 1 && endOfAnimation;
            // Only the last element in start order carries the follow-up flag, so
            // followUpAnimation fires once per bar, when that element finishes.
            StartCoroutine(ItemAnimation(Elements[i], AnchorTop, AnchorBot, horizontal, inverse, isLast, speed));
            yield return new WaitForSeconds(waitTime);



        }
    }



    /// <summary>
    /// Moves one element. Entering, it overshoots past the top anchor by a fifteenth of the travel
    /// with a sine ease, then settles back on the anchor. Exiting, it moves linearly to the bottom
    /// anchor in 0.3/customspeed seconds.
    /// </summary>
    IEnumerator ItemAnimation(dfControl item, dfSprite AnchorTop, dfSprite AnchorBot, bool horizontal, bool inverse, bool last, float customspeed)
    {


        if (horizontal)
        {

            if (!inverse)
            {
                // Entry movement works the same horizontally and vertically, only on different
                // axes.
                item.Position = new Vector2(AnchorBot.Position.x, item.Position.y);

                Vector2 startingPos = new Vector2(AnchorBot.Position.x, item.Position.y);
                // Overshoot target: 300 units of travel puts it 320 units from the start.
                Vector2 endPos = new Vector3(AnchorTop.Position.x + ((AnchorTop.Position.x - startingPos.x) / 15f), item.Position.y);

                float elapsedTime = 0f;




                // These are durations in seconds, scaled to distance. With 320 units, speed ≈ 1.70
                // s to the peak and speed2 ≈ 1.36.
                float speed = (Mathf.Abs(startingPos.x - endPos.x) / 187.73f);
                float speed2 = (Mathf.Abs(startingPos.x - endPos.x) / 234.67f);

                while (Mathf.Abs(item.Position.x - endPos.x) > .1f)
                {

                    Vector2 lastPos = item.Position;

                    // Example: elapsedTime/speed = 0.5 gives sin(π/4) ≈ 0.71 of the way to the
                    // overshoot.
                    item.Position = Vector3.Lerp(startingPos, endPos, Mathf.Sin((elapsedTime / speed) * Mathf.PI * .5f));
                    elapsedTime += Time.deltaTime;

                    // Once the sine passes its peak the element would start back toward the start;
                    // the first step that moves away from endPos ends this phase.
                    if (Mathf.Abs(Vector2.Distance(endPos, lastPos)) < Mathf.Abs(Vector3.Distance(endPos, item.Position)))
                    {

                        break;
                    }

                    yield return new WaitForEndOfFrame();


                }

                // The settle phase starts from wherever the overshoot ended.
                startingPos = item.Position;

                endPos = new Vector3(AnchorTop.Position.x, item.Position.y);

                while (Mathf.Abs(item.Position.x - endPos.x) > .1f)
                {

                    Vector2 lastPos = item.Position;
                    // elapsedTime isn't reset, so the sine carries on past its peak. Lerping from
                    // the anchor toward the overshoot point, the element slides back onto the
                    // anchor as the sine falls toward 0. Example: phase 2 starts near 1.70/1.36 ≈
                    // 1.25 (factor ≈ 0.92) and lands when elapsedTime reaches 2·1.36 ≈ 2.73 s.
                    item.Position = Vector3.Lerp(endPos, startingPos, Mathf.Sin((elapsedTime / speed2) * Mathf.PI * .5f));
                    elapsedTime += Time.deltaTime;

                    if (Mathf.Abs(Vector2.Distance(endPos, lastPos)) < Mathf.Abs(Vector3.Distance(endPos, item.Position)))
                    {

                        break;
                    }

                    yield return new WaitForEndOfFrame();
                }

                // The follow-up runs only after this element has settled, so the next menu appears
                // once the bar is in place.
                if (last && followUpAnimation != null)
                {
                    followUpAnimation();
                }

                yield return null;

            }
            else
            {

                // Exit: a straight linear move to the bottom anchor; customspeed below 1 makes it
                // slower.
                Vector2 startingPos = item.Position;
                Vector2 endPos = new Vector3(AnchorBot.Position.x, item.Position.y);

                float elapsedTime = 0f;

                while (Mathf.Abs(item.Position.x - endPos.x) > .1f)
                {
                    Vector2 lastPos = item.Position;

                    item.Position = Vector3.Lerp(startingPos, endPos, (elapsedTime / 0.3f) * customspeed);
                    elapsedTime += Time.deltaTime;

                    if (Mathf.Abs(Vector2.Distance(endPos, lastPos)) < Mathf.Abs(Vector3.Distance(endPos, item.Position)))
                    {

                        break;
                    }
                    yield return new WaitForEndOfFrame();
                }

                if (last && followUpAnimation != null)
                {
                    followUpAnimation();
                }

                yield return null;

            }



        }
        else
        {

            if (!inverse)
            {
                item.Position = new Vector2(item.Position.x, AnchorBot.Position.y);

                Vector2 startingPos = new Vector2(item.Position.x, AnchorBot.Position.y);
                Vector2 endPos = new Vector3(item.Position.x, AnchorTop.Position.y + ((AnchorTop.Position.y - startingPos.y) / 15f));

                float elapsedTime = 0f;
                float speed = (Mathf.Abs(startingPos.y - endPos.y) / 187.73f);
                float speed2 = (Mathf.Abs(startingPos.y - endPos.y) / 234.67f);

                while (Mathf.Abs(item.Position.y - endPos.y) > .1f)
                {
                    Vector2 lastPos = item.Position;
                    item.Position = Vector3.Lerp(startingPos, endPos, Mathf.Sin((elapsedTime / speed) * Mathf.PI * .5f));
                    elapsedTime += Time.deltaTime;

                    if (Mathf.Abs(Vector2.Distance(endPos, lastPos)) < Mathf.Abs(Vector3.Distance(endPos, item.Position)))
                    {

                        break;
                    }
                    yield return new WaitForEndOfFrame();
                }

                startingPos = item.Position;

                endPos = new Vector3(item.Position.x, AnchorTop.Position.y);

                // The vertical settle loop runs while y is above the top anchor's y instead of
                // testing a 0.1 tolerance; the move-away check still ends it.
                while (item.Position.y > endPos.y)
                {

                    Vector2 lastPos = item.Position;
                    item.Position = Vector3.Lerp(endPos, startingPos, Mathf.Sin((elapsedTime / speed2) * Mathf.PI * .5f));
                    elapsedTime += Time.deltaTime;

                    if (Mathf.Abs(Vector2.Distance(endPos, lastPos)) < Mathf.Abs(Vector3.Distance(endPos, item.Position)))
                    {

                        break;
                    }

                    yield return new WaitForEndOfFrame();
                }

                if (last && followUpAnimation != null)
                {
                    followUpAnimation();
                }

                yield return null;

            }
            else
            {

                Vector2 startingPos = item.Position;
                Vector2 endPos = new Vector3(item.Position.x, AnchorBot.Position.y);

                float elapsedTime = 0f;

                while (Mathf.Abs(item.Position.y - endPos.y) > .1f)
                {
                    Vector2 lastPos = item.Position;

                    item.Position = Vector3.Lerp(startingPos, endPos, (elapsedTime / 0.3f) * customspeed);
                    elapsedTime += Time.deltaTime;

                    if (Mathf.Abs(Vector2.Distance(endPos, lastPos)) < Mathf.Abs(Vector3.Distance(endPos, item.Position)))
                    {

                        break;
                    }
                    yield return new WaitForEndOfFrame();
                }

                if (last && followUpAnimation != null)
                {
                    followUpAnimation();
                }

                yield return null;

            }


        }
    }

    /// <summary>
    /// A popup version of the horizontal bar motion between PopUpTop and PopUpBot. Entry overshoots
    /// by a fiftieth of the travel, and both durations are scaled by 0.3 for a quicker pop. Exit
    /// slides linearly to PopUpBot over 0.75 s, then hides the popup.
    /// </summary>
    IEnumerator PopUpAnimation(PopUpOptions parameters)
    {
        dfSprite item = parameters.item;
        dfSprite AnchorTop = PopUpTop;
        dfSprite AnchorBot = PopUpBot;
        bool inverse = parameters.inverse;


        if (!inverse)
        {

            item.Position = new Vector2(AnchorBot.Position.x, item.Position.y);

            Vector2 startingPos = new Vector2(AnchorBot.Position.x, item.Position.y);
            Vector2 endPos = new Vector3(AnchorTop.Position.x + ((AnchorTop.Position.x - startingPos.x) / 50f), item.Position.y);

            float elapsedTime = 0f;


            // Example: 320 units of travel gives 320/187.73·0.3 ≈ 0.51 s to the peak.
            float speed = (Mathf.Abs(startingPos.x - endPos.x) / 187.73f) * .3f;
            float speed2 = (Mathf.Abs(startingPos.x - endPos.x) / 234.67f) * .3f;

            while (Mathf.Abs(item.Position.x - endPos.x) > .1f)
            {

                Vector2 lastPos = item.Position;

                item.Position = Vector3.Lerp(startingPos, endPos, Mathf.Sin((elapsedTime / speed) * Mathf.PI * .5f));
                elapsedTime += Time.deltaTime;

                if (Mathf.Abs(Vector2.Distance(endPos, lastPos)) < Mathf.Abs(Vector3.Distance(endPos, item.Position)))
                {

                    break;
                }

                yield return new WaitForEndOfFrame();


            }

            startingPos = item.Position;

            endPos = new Vector3(AnchorTop.Position.x, item.Position.y);

            while (Mathf.Abs(item.Position.x - endPos.x) > .1f)
            {

                Vector2 lastPos = item.Position;
                item.Position = Vector3.Lerp(endPos, startingPos, Mathf.Sin((elapsedTime / speed2) * Mathf.PI * .5f));
                
                elapsedTime += Time.deltaTime;

                if (Mathf.Abs(Vector2.Distance(endPos, lastPos)) < Mathf.Abs(Vector3.Distance(endPos, item.Position)))
                {

                    break;
                }

                yield return new WaitForEndOfFrame();
            }



            yield return null;

        }
        else
        {

            Vector2 startingPos = item.Position;
            Vector2 endPos = new Vector3(AnchorBot.Position.x, item.Position.y);

            float elapsedTime = 0f;

            while (Mathf.Abs(item.Position.x - endPos.x) > .1f)
            {
                Vector2 lastPos = item.Position;

                // Exit takes 0.75 s however far the popup travels.
                item.Position = Vector3.Lerp(startingPos, endPos, elapsedTime / 0.75f);
                elapsedTime += Time.deltaTime;

                if (Mathf.Abs(Vector2.Distance(endPos, lastPos)) < Mathf.Abs(Vector3.Distance(endPos, item.Position)))
                {

                    break;
                }
                yield return new WaitForEndOfFrame();
            }

            item.IsVisible = false;

            yield return null;

        }



    }

    /// <summary>
    /// Bundles MenuBarAnimation's arguments, because StartCoroutine started by method name passes a
    /// single object. speed defaults to 1; values below 1 slow the exit motion only.
    /// </summary>
    private class BarAnimationOptions
    {
        public Transform item;
        public bool inverse;
        public bool horizontal;
        public bool endOfAnimation;
        public float speed;



        public BarAnimationOptions(Transform _item, bool _inverse, bool _horizontal, bool _endOfAnimation, float _speed = 1f)
        {

            item = _item;
            inverse = _inverse;
            horizontal = _horizontal;
            endOfAnimation = _endOfAnimation;
            speed = _speed;

        }



    }

    /// <summary>
    /// PopUpAnimation's argument bundle: the popup and whether it slides out.
    /// </summary>
    private class PopUpOptions
    {
        public dfSprite item;
        public bool inverse;



        public PopUpOptions(dfSprite _item, bool _inverse)
        {

            item = _item;
            inverse = _inverse;

        }



    }

    /// <summary>
    /// OpacityAnimation's argument bundle: the control and whether it fades out.
    /// </summary>
    private class OpacityOptions
    {
        public dfControl item;
        public bool fadeOut;



        public OpacityOptions(dfControl _item, bool _fadeOut)
        {

            item = _item;

            fadeOut = _fadeOut;

        }
    }

    /// <summary>
    /// The signature followUpAnimation uses, matched by the Show*, Race, CheckTutorial and ShowMenu
    /// methods.
    /// </summary>
    delegate void FollowUpAnimation();
}
