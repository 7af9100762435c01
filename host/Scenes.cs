/*
 * Builds each scene in code when the engine asks for it by name. Build picks the Garage or Stadium
 * builder; these create objects with Make, fill a component's empty public fields with Wire, then
 * rearrange the results with Nest, Bar and Hide. Those helpers find objects through
 * GameObject.Find, so a builder must create every name before it looks it up. Wire makes this work
 * by naming each new object after the field it fills. BuildAccount and BuildTopBar are used by
 * both the Garage and the Stadium builder.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds each scene by name with the objects and children that the scripts' fields, FindChild names
/// and GameObject.Find names need, in place of the engine's scene files.
/// </summary>
public static partial class Scenes
{
    public static void Build(string name)
    {
        // Any other name builds nothing.
        if (name == "Garage")
            BuildGarage();
        else if (name == "Stadium")
            BuildStadium();
    }

    static GameObject Make(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // A null parent leaves the object at the root, as for the scene's top-level objects.
        go.transform.parent = parent;
        return go;
    }

    static T Make<T>(string name, Transform parent) where T : Component, new()
    {
        return Make(name, parent).AddComponent<T>();
    }

    static Component Add(GameObject go, Type type)
    {
        // The generic AddComponent is called through reflection because the component type is
        // known only at run time, from a field's type in Wire.
        return (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(go, null);
    }

    /// <summary>Gives each empty public object field of the component an object of its own, named after the field.</summary>
    static void Wire(Component owner, Transform parent, params string[] skip)
    {
        foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType;
            // Value-type fields box to a non-null value and are never replaced, so only empty
            // reference fields get an object. Fields set before Wire runs, such as Garage.GarageUI
            // or InterfaceManager.topBar, are kept.
            if (field.GetValue(owner) != null || skip.Contains(field.Name))
                continue;
            // A GameObject field gets a plain object, a Transform field that object's transform,
            // and a field of a Component subclass a new object carrying that component. Lists,
            // strings and fields typed exactly as Component are left alone. For example, a dfLabel
            // field named Speed gets an object "Speed" with a dfLabel, which Nest can later find
            // as "Speed".
            if (type == typeof(GameObject))
                field.SetValue(owner, Make(field.Name, parent));
            else if (type == typeof(Transform))
                field.SetValue(owner, Make(field.Name, parent).transform);
            else if (typeof(Component).IsAssignableFrom(type) && type != typeof(Component))
                field.SetValue(owner, Add(Make(field.Name, parent), type));
        }
    }

    /// <summary>
    /// The name must already exist in the scene.
    /// </summary>
    static Transform Child(string name) { return GameObject.Find(name).transform; }

    /// <summary>Puts the named objects under parent, keeping their order.</summary>
    static void Nest(string parent, params string[] children)
    {
        // Both the parent and each child are looked up by name, so all of them must already have
        // been created.
        foreach (string child in children)
            Child(child).parent = Child(parent);
    }

    static void Hide(params string[] names)
    {
        foreach (string name in names)
            Child(name).GetComponent<dfControl>().IsVisible = false;
    }

    /// <summary>A bar whose items slide between an AnchorTop and an AnchorBot (Garage.MenuBarAnimation).</summary>
    static void Bar(string name, bool horizontal, params string[] items)
    {
        Transform bar = Child(name);
        // The anchors are made under the bar and hidden below, so they mark end positions without
        // being drawn.
        dfSprite top = Make<dfSprite>("AnchorTop", bar), bottom = Make<dfSprite>("AnchorBot", bar);
        // With horizontal false the anchors lie 200 apart in y, at (0,-600) and (0,-800); with
        // true they lie 300 apart in x, at (0,-400) and (-300,-400).
        top.Position = horizontal ? new Vector3(0, -400) : new Vector3(0, -600);
        bottom.Position = horizontal ? new Vector3(-300, -400) : new Vector3(0, -800);
        top.IsVisible = bottom.IsVisible = false;
        for (int i = 0; i < items.Length; i++)
        {
            Child(items[i]).parent = bar;
            // With horizontal true each item is 30 lower than the one before, the fourth (i = 3)
            // at (0,-490); with false each is 120 further right, the third (i = 2) at (240,-600).
            Child(items[i]).GetComponent<dfControl>().Position = horizontal ? new Vector3(0, -400 - 30 * i) : new Vector3(120 * i, -600);
        }
    }

    /// <summary>
    /// One colour texture is made per name, in this order.
    /// </summary>
    static readonly string[] ColorNames = { "Red", "Blue", "Black", "White" };

    /// <summary>The profile with its cars (the first free), colours, gangs and upgrade prices.</summary>
    static Account BuildAccount()
    {
        Account account = Make<Account>("Account", null);
        account.publicationCodes = new Account.Publication
        {
            PackageName = "com.example.streetracing",
            InterstitialAndroid = "interstitial-unit",
            Supersonic = "rewarded-video-key",
            FACEBOOK_APP_ID = "1234567890",
            FACEBOOK_URL = "https://www.facebook.com/dialog/feed",
        };
        account.settings = new Account.Settings();
        // These materials and textures are empty objects that differ only by name.
        account.CarBody = new Material { name = "CarBody" };
        foreach (string color in ColorNames)
            account.Colors.Add(new Texture2D { name = color });
        account.PricePerSpeed = 10;
        account.PricePerTorque = 8;
        account.PricePerBrake = 6;
        account.PricePerNitro = 100;
        account.PricePerHealth = 300;

        // Name, price, then start and end of speed, torque, brake, hand brake, nitro and health,
        // within the spans that the dealer's bars show.
        object[][] cars =
        {
            new object[] { "Falcon", 0, 120f, 160f, 170f, 210f, 170f, 230f, 1f, 1.5f, 6f, 9f, 2f, 3f },
            new object[] { "Viper", 15000, 140f, 185f, 190f, 235f, 200f, 260f, 1.2f, 1.8f, 8f, 11f, 3f, 5f },
            new object[] { "Thunder", 40000, 165f, 210f, 215f, 260f, 240f, 315f, 1.5f, 2f, 10f, 16f, 5f, 10f },
        };
        // Each row's values are unboxed by exact type, so the price must stay an int literal and
        // the other numbers float literals with f, or the cast throws InvalidCastException.
        // Falcon, with price 0, is the free car.
        foreach (object[] c in cars)
        {
            // The name also serves as the Logo, and each car gets its own menu material named
            // after it, such as "ViperPaint".
            account.Cars.Add(new Account.Car
            {
                Name = (string)c[0], Logo = (string)c[0], Price = (int)c[1], scoreMultiplier = 1f,
                StartSpeed = (float)c[2], EndSpeed = (float)c[3], StartTorque = (float)c[4], EndTorque = (float)c[5],
                StartBrake = (float)c[6], EndBrake = (float)c[7], StartHandBrake = (float)c[8], EndHandBrake = (float)c[9],
                StartNitro = (float)c[10], EndNitro = (float)c[11], StartHealth = (float)c[12], EndHealth = (float)c[13],
                MenuMaterial = new Material { name = c[0] + "Paint" },
            });
        }

        // LevelCareer / 4 picks the gang, so MaxLevel 25 needs seven.
        foreach (string gang in new[] { "Alley Cats", "Night Owls", "Iron Wolves", "Red Vipers", "Dust Devils", "Black Crows", "Kings" })
        {
            // Gangs are added in the array's order, each with boss and member skins and a body
            // material named after it, such as "KingsBoss".
            account.Career.Add(new Account.Gang
            {
                Name = gang, BossSkin = new Texture2D { name = gang + "Boss" }, MemberSkin = new Texture2D { name = gang + "Member" },
                Body = new Material { name = gang + "Body" },
            });
        }
        return account;
    }

    static TopBar BuildTopBar()
    {
        // Both scenes build the top bar the same way, filling each empty public field with an
        // object under it.
        TopBar topBar = Make<TopBar>("TopBar", null);
        Wire(topBar, topBar.transform);
        return topBar;
    }

    static void BuildGarage()
    {
        Account account = BuildAccount();
        BuildTopBar();

        Garage garage = Make<Garage>("Garage", null);
        Transform ui = Make<dfSprite>("GarageUI", null).transform;
        // GarageUI is assigned before Wire, so Wire keeps it and hangs the garage's new objects
        // under it.
        garage.GarageUI = ui.GetComponent<dfSprite>();
        // CarOwnedScroll and CurrentSelectedUpgrade are skipped. The first is then pointed at the
        // same object as CarsOwnedScroll, and the second stays as it was.
        Wire(garage, ui, "CarOwnedScroll", "CurrentSelectedUpgrade");
        garage.CarOwnedScroll = garage.CarsOwnedScroll;

        // These Nest, Bar and Hide calls find the objects that Wire has just named after Garage's
        // fields, so they must come after it.
        Nest("CustomizeMenu", "PaintBar", "DecalBar", "CarPaintScroll");
        Nest("UpgradeMenu", "UpgradeBar", "CarStats", "UpgradeLevel", "Description");
        Nest("CarDealerMenu", "CarDealerBar", "ActionMenu", "CarDealerScroll");
        Nest("CarsOwnedMenu", "CarsOwnedBar", "CarsOwnedScroll");
        Nest("ActionMenu", "BuyButton", "EquipButton");
        Nest("ShopRefillGas", "FuelPrice");
        Bar("MenuBar", false, "RaceButton", "Facebook");
        Bar("PaintBar", false);
        Bar("DecalBar", false);
        Bar("UpgradeBar", false, "EngineButton", "IntakeButton", "WheelButton", "TurboButton", "BodyButton");
        Bar("CarStats", true, "Power", "PowerExtra", "Torque", "TorqueExtra", "Brake", "BrakeExtra", "Nitro", "NitroExtra", "Health", "HealthExtra");
        Bar("UpgradeLevel", true, "UpgradeAmount", "UpgradePrice", "upgradeButton");
        Bar("CarDealerBar", false, "VehicleName", "CarDealerPower", "CarDealerTorque", "CarDealerBrake", "CarDealerNitro", "CarDealerHealth");
        Bar("CarsOwnedBar", false, "VehicleLogo");
        // Each upgrade button gets a hidden "Selection" sprite child.
        foreach (string part in new[] { "EngineButton", "IntakeButton", "WheelButton", "TurboButton", "BodyButton" })
            Make<dfSprite>("Selection", Child(part)).IsVisible = false;
        foreach (string bar in new[] { "Power", "Torque", "Brake", "Nitro", "Health" })
            Child(bar).GetComponent<dfControl>().Size = new Vector2(200, 20);
        Hide("GoToShop", "GoToShopForFuel", "EarnMoney", "RateScreen", "EndGameScreen", "FullScreenHouseAd", "FadeScreen",
            "LoadingScreen", "PopUpTop", "PopUpBot", "upgradeButton", "LockedItems", "UnlockedItems", "Price");
        garage.HouseAdPlay.SetActive(false);
        garage.HouseAdClose.SetActive(false);

        // The dealer shows one model per car; the showroom's wheel holds the menu models, each at
        // its angle on the wheel and with a normal and a silhouette look.
        Transform showroomCars = Make("Cars", garage.ShowroomModel.transform).transform;
        for (int i = 0; i < account.Cars.Count; i++)
        {
            Account.Car car = account.Cars[i];
            // Dealer models start inactive.
            car.DealerModel = Make(car.Name + "Dealer", garage.DealerModel.transform);
            car.DealerModel.SetActive(false);
            car.MenuModel = Make(car.Name + "Menu", showroomCars);
            // The angle step is 360 / (Count + 1) in integer arithmetic. With three cars it is 90,
            // so the models stand at 0, 90 and 180 degrees.
            car.MenuModel.transform.localEulerAngles = new Vector3(0, 360 / (account.Cars.Count + 1) * i, 0);
            Make("Normal", car.MenuModel.transform);
            Make("Silhouette", car.MenuModel.transform);
        }
        // The owned-cars camera is moved under its plateau.
        garage.CarOwnedCamera.parent = garage.CarOwnedPlateau;

        LevelSelect levelSelect = Make<LevelSelect>("LevelSelect", null);
        // LevelSelect's fields are filled with objects under its own transform.
        Wire(levelSelect, levelSelect.transform);
    }
}
