/*
 * Builds the race scene. It makes the account and top bar as the garage does, a player prefab for
 * each car, an AI prefab for each gang and one for traffic, and a level manager with a spawn point
 * and three garages; then come the interface, the road grid and the remaining managers. BuildRoads
 * lays a junction with a race entry and spawn points at each grid point and joins neighbours with
 * roads. Connect puts a roadblock at each end of every road and records the link on the junction
 * it starts from. Junction numbers match indices in RaceManager.Races, which Connect reads by
 * index.
 */
using UnityEngine;

public static partial class Scenes
{
    /// <summary>Junctions of the road network stand on a Grid by Grid square, Spacing metres apart.</summary>
    const int Grid = 4;
    const float Spacing = 160f;

    /// <summary>
    /// Nine descriptions, copied in this order into RaceManager.RaceDescriptions.
    /// </summary>
    static readonly string[] RaceDescriptions =
    {
        "Race: beat three rivals to the finish.",
        "Timed Race: reach the finish before the clock runs out.",
        "Road Rage: take down the traffic before the clock runs out.",
        "Marked Man: reach the finish alive.",
        "Gang Tutorial: beat the gang to the finish.",
        "Gang Race: beat the gang to the finish.",
        "Gang Timed: reach the finish before the clock runs out.",
        "Gang Marked: reach the finish alive.",
        "Boss Race: beat the gang's boss to the finish.",
    };

    static void BuildStadium()
    {
        // A fresh account and top bar are built for this scene as well.
        Account account = BuildAccount();
        TopBar topBar = BuildTopBar();

        // Each car of the profile races as a prefab with its physics, controls, health and damage.
        foreach (Account.Car car in account.Cars)
        {
            GameObject model = Engine.Prefab(Make(car.Name, null));
            // Each car prefab is tagged "Player" and given a 1500 kg Rigidbody, a BoxCollider and
            // the controller, health and damage scripts.
            model.tag = "Player";
            model.AddComponent<Rigidbody>().mass = 1500f;
            model.AddComponent<BoxCollider>();
            model.AddComponent<CarControllerV2>();
            CarHealth health = model.AddComponent<CarHealth>();
            CarDamage damage = model.AddComponent<CarDamage>();
            health.Nitro = Make("Nitro", model.transform);
            // Health and damage share the same two spark systems, placed one metre to each side
            // and 0.3 m up.
            health.SparksLeft = damage.SparksLeft = Make<ParticleSystem>("SparksLeft", model.transform);
            health.SparksRight = damage.SparksRight = Make<ParticleSystem>("SparksRight", model.transform);
            health.SparksLeft.transform.position = new Vector3(-1, 0.3f, 0);
            health.SparksRight.transform.position = new Vector3(1, 0.3f, 0);
            car.Model = model;
        }
        foreach (Account.Gang gang in account.Career)
            gang.CarType = AICar(gang.Name);

        PrefabPoolManager pool = Make<PrefabPoolManager>("PrefabPoolManager", null);
        // The traffic pool holds one AI prefab, tagged "AI" like the gang cars.
        pool.AICars.Add(AICar("TrafficCar").transform);

        LevelManager levelManager = Make<LevelManager>("LevelManager", null);
        levelManager.Spawn = Make("Spawn", levelManager.transform).transform;
        // Three garages stand at fixed places: with Spacing 160 and Grid 4 they are at
        // (-40,0,-40), (640,0,-40) and (320,0,640).
        foreach (Vector3 place in new[] { new Vector3(-40, 0, -40), new Vector3(Spacing * Grid, 0, -40), new Vector3(Spacing * 2, 0, Spacing * Grid) })
        {
            // The name uses the count before this garage is added, giving Garage0, Garage1 and
            // Garage2.
            Transform garage = Make("Garage" + levelManager.Garages.Count, levelManager.transform).transform;
            garage.position = place;
            levelManager.Garages.Add(garage);
        }

        BuildInterface(topBar);
        BuildRoads();
        Make<RoadManager>("RoadManager", null);

        GameManager gameManager = Make<GameManager>("GameManager", null);
        // These four fields are skipped, so Wire creates no objects for them and they keep
        // whatever value the component gave them.
        Wire(gameManager, gameManager.transform, "Player", "playerController", "playerRigidbody", "carHealth");
    }

    /// <summary>An AI car prefab: tag "AI", a Rigidbody and a SmartAICar with its two force points.</summary>
    static GameObject AICar(string name)
    {
        GameObject car = Engine.Prefab(Make(name, null));
        car.tag = "AI";
        // At 1200 kg, AI cars are lighter than the player's 1500 kg.
        car.AddComponent<Rigidbody>().mass = 1200f;
        car.AddComponent<BoxCollider>();
        SmartAICar smart = car.AddComponent<SmartAICar>();
        smart.forcePosRight = Make("ForcePosRight", car.transform).transform;
        smart.forcePosLeft = Make("ForcePosLeft", car.transform).transform;
        // The two force points sit diagonally: one metre right and 1.5 m ahead of the centre, and
        // one metre left and 1.5 m behind it.
        smart.forcePosRight.localPosition = new Vector3(1, 0, 1.5f);
        smart.forcePosLeft.localPosition = new Vector3(-1, 0, -1.5f);
        return car;
    }

    static void BuildInterface(TopBar topBar)
    {
        InterfaceManager ui = Make<InterfaceManager>("InterfaceManager", null);
        // topBar is set before Wire so Wire keeps it; it is later nested under PauseScreen.
        ui.topBar = topBar;
        for (int i = 1; i <= 5; i++)
            ui.RewardEntries.Add(Make<dfLabel>("Reward" + i, null));
        Wire(ui, ui.transform);

        // Most of these names come from InterfaceManager fields that Wire has just created, so the
        // Nest and Hide calls must follow it.
        Nest("Interface", "NitroTilt", "NitroArrow", "TiltControls", "ArrowControls", "Speed", "Street", "TimeBar", "FuelBar", "WrongWay");
        Nest("TimeBar", "Timer");
        Nest("FuelBar", "FuelProgress");
        Nest("PauseScreen", "PauseRetry", "PauseGarageButton", "PauseOptions");
        Nest("PauseOptions", "UseControlsBox", "UseTiltBox", "MuteMusic", "MuteSound");
        Nest("EndScreen", "RaceType", "totalLabel", "Reward1", "Reward2", "Reward3", "Reward4", "Reward5");
        Nest("worldMapInterface", "raceIcons", "WorldIcons", "iconPlayer", "raceDescription");
        Nest("raceIcons", "iconStart", "iconEnd");
        Nest("startRaceInterface", "startRaceDescription");
        Nest("ShopRefillGas", "FuelPrice");
        Nest("RaceEnded", "RaceEndedText");
        Nest("PauseScreen", "TopBar");
        Hide("StartRaceButton", "RaceCompleted", "StopToStartRace", "NotEnoughFuel", "LicenseUpgradeWindow", "TimeBar", "WrongWay",
            "RaceEnded", "CountDown", "TakeDownText", "DestroyedText", "QuitConfirmScreen", "QuitGameConfirmScreen", "GoToShop",
            "ShopIntro", "ShopBuyCoins", "ShopBuyMoney", "ShopRefillGas", "ShopFreeCoins", "startRaceInterface", "Fade");

        // The template icon that ShowWorldMapIcons copies for each "Race" marker.
        dfSprite icon = Make<dfSprite>("Race", ui.WorldIcons.transform);
        icon.Size = new Vector2(32, 32);
        icon.IsVisible = false;
        Make<dfSprite>("Completed", icon.transform);
        foreach (dfControl control in new dfControl[] { ui.worldMapInterface, ui.iconStart, ui.iconEnd, ui.iconPlayer })
            control.Size = control == ui.worldMapInterface ? new Vector2(1024, 768) : new Vector2(32, 32);

        // The world map camera looks straight down on the whole network.
        ui.worldMapCamera.transform.position = new Vector3(Spacing * (Grid - 1) / 2, 500, Spacing * (Grid - 1) / 2);
        ui.worldMapCamera.transform.eulerAngles = new Vector3(90, 0, 0);
        // An orthographic size of 160 × 4 / 2 = 320 shows 640 m from edge to edge, wider than the
        // 480 m from the first junction to the last.
        ui.worldMapCamera.orthographicSize = Spacing * Grid / 2;
    }

    /// <summary>
    /// The road network: a junction (RaceObject.Race, a "Race" radar marker, four spawn points) at each
    /// grid point, a road with a minimap colour between neighbours, and at each end of a road a roadblock
    /// under RoadBlocks: a "Wall" with a BoxCollider, a BrakeZone and the visible block as first child.
    /// </summary>
    static void BuildRoads()
    {
        RaceManager raceManager = Make<RaceManager>("RaceManager", null);
        raceManager.RaceDescriptions.AddRange(RaceDescriptions);
        raceManager.RoadBlocks = Make("RoadBlocks", raceManager.transform).transform;
        raceManager.RoadBlockModel = Make("RoadBlockModel", raceManager.transform);
        Transform roads = Make("Roads", null).transform;

        // Race types cycle through these four by junction number.
        RaceManager.RaceType[] types = { RaceManager.RaceType.Race, RaceManager.RaceType.TimedRace, RaceManager.RaceType.RoadRage, RaceManager.RaceType.MarkedMan };
        for (int i = 0; i < Grid * Grid; i++)
        {
            GameObject junction = Make("Junction" + i, roads);
            // Junctions are laid out row by row. Junction 6 stands at x = 6 % 4 × 160 = 320 and z
            // = 6 / 4 × 160 = 160, and gets types[6 % 4], RoadRage.
            junction.transform.position = new Vector3(i % Grid * Spacing, 0, i / Grid * Spacing);
            RaceObject.Race race = junction.AddComponent<RaceObject.Race>();
            race.junctionObject = junction;
            Minimap(junction);
            junction.AddComponent<dfRadarMarker>().markerType = "Race";

            RaceManager.Race data = new RaceManager.Race { thisRace = race, raceType = types[i % types.Length] };
            for (int s = 0; s < 4; s++)
            {
                Transform spawn = Make("SpawnPoint" + s, junction.transform).transform;
                // The spawn points form two rows of two behind the junction: s = 0 and 1 at
                // (-3,0,-4) and (3,0,-4), s = 2 and 3 at (-3,0,-12) and (3,0,-12).
                spawn.localPosition = new Vector3(s % 2 == 0 ? -3 : 3, 0, s / 2 * -8 - 4);
                data.SpawnPoints.Add(spawn);
            }
            // The race's index in Races equals the junction number i, which the road loop and
            // Connect depend on.
            raceManager.Races.Add(data);
        }

        for (int i = 0; i < Grid * Grid; i++)
        {
            // Each junction joins its right neighbour unless it is in the last column, and the
            // neighbour a row up unless it is in the last row. Each pair is therefore joined once,
            // giving 24 roads on a 4 by 4 grid.
            foreach (int j in new[] { i % Grid < Grid - 1 ? i + 1 : -1, i + Grid < Grid * Grid ? i + Grid : -1 })
            {
                if (j < 0)
                    continue;
                Transform a = raceManager.Races[i].thisRace.transform, b = raceManager.Races[j].thisRace.transform;
                GameObject road = Make("Road" + i + "-" + j, roads);
                // The road stands at the midpoint: between junctions 0 and 1 that is (80,0,0).
                road.transform.position = (a.position + b.position) / 2;
                Minimap(road);
                // Both directions are connected, each with its own roadblock, so every road has
                // two blocks and both end junctions record the link.
                Connect(raceManager, i, j, road);
                Connect(raceManager, j, i, road);
            }
        }
    }

    static void Minimap(GameObject go)
    {
        // Each minimap object gets a Renderer with its own material named after the object.
        go.AddComponent<Renderer>().material = new Material { name = go.name };
        go.AddComponent<MinimapColor>();
    }

    static void Connect(RaceManager raceManager, int from, int to, GameObject road)
    {
        Transform a = raceManager.Races[from].thisRace.transform, b = raceManager.Races[to].thisRace.transform;
        GameObject block = Make("Block" + from + "-" + to, raceManager.RoadBlocks);
        block.tag = "Wall";
        // The block stands 15 m from the from junction toward the other one and faces it. From
        // junction 0 to junction 1 it is at (15,0,0), looking along +x.
        block.transform.position = a.position + (b.position - a.position).normalized * 15f;
        block.transform.LookAt(b.position);
        block.AddComponent<BoxCollider>();
        block.AddComponent<BrakeZone>();
        // "Barrier" is the only child made here, so it is the block's first child.
        Make("Barrier", block.transform);
        // The link is recorded only on the from junction, with the to index, this block and the
        // road.
        raceManager.Races[from].thisRace.connections.Add(new RaceObject.Race.Connection { connection = to, roadblock = block.transform, roadObject = road });
    }
}
