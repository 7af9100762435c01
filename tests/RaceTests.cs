/*
 * Drives the Stadium race scene through the host. Each test starts from a saved profile, opens the
 * level select from the garage and picks a mode. It then taps interface handlers, moves the
 * player's rigidbody with set commands, and sends collide, trigger and part events to check race
 * rules, damage, rewards, UI and saved progress. Race and Go give every test the same start, while
 * Finish, Wall and AICars find scene objects by component and Ram hits one of them. Commands name
 * objects, so AI cars are renamed before commands refer to them.
 */
using System;
using System.Linq;
using System.Net;
using UnityEngine;
using Xunit;

/// <summary>The race scene "Stadium", reached from the menu as a player does and driven through the host.</summary>
public class RaceTests : GameTest
{
    /// <summary>
    /// GameManager's player is read anew on each use, so it follows the new scene after Retry or a
    /// second Race.
    /// </summary>
    static GameObject Player { get { return GameManager.instance.Player; } }

    /// <summary>Opens the level select and picks the mode (an Account.GameState index).</summary>
    void Race(Account.GameState mode, Action save = null)
    {
        // TutorialState Complete is written before the caller's save runs, so no race test has to
        // close the tutorial window the way the garage's Play test does.
        StartWith(() =>
        {
            PlayerPrefs.SetInt("TutorialState", (int)Account.Tutorial.Complete);
            if (save != null)
                save();
        });
        // SelectMode takes the mode's integer value. Half a second later the race scene is loaded
        // with the mode's start description open.
        Run("tap Garage.PlayGame", "wait 2", "tap LevelSelect.SelectMode " + (int)mode, "wait 0.5");
    }

    /// <summary>Closes the mode's description and waits out the countdown.</summary>
    void Go()
    {
        // Closing the description starts the countdown. Four seconds covers it, since
        // EachModeStartsItsRace reaches GO after about 3.1 seconds.
        Run("tap InterfaceManager.CloseStartRace", "wait 4");
    }

    static string Finish()
    {
        // First throws when no finish zone is in the scene. Trigger commands refer to the zone by
        // the name returned here.
        return ((BrakeZone[])UnityEngine.Object.FindObjectsOfType(typeof(BrakeZone))).First(z => z.isFinish).name;
    }

    /// <summary>A roadblock that closes a road: active, solid and tagged "Wall".</summary>
    static GameObject Wall()
    {
        // The first BrakeZone whose BoxCollider is not a trigger is taken, so repeated calls can
        // return the same object.
        return ((BrakeZone[])UnityEngine.Object.FindObjectsOfType(typeof(BrakeZone))).First(z => !z.GetComponent<BoxCollider>().isTrigger).gameObject;
    }

    static SmartAICar[] AICars()
    {
        return (SmartAICar[])UnityEngine.Object.FindObjectsOfType(typeof(SmartAICar));
    }

    /// <summary>Sends the player's car at the object at that speed, as the physics engine would see it hit.</summary>
    void Ram(GameObject other, float speed)
    {
        // The player is placed 2 units from the target on the line it already lies on, then given
        // a velocity pointing straight at it. For a target at (0,0,0) and the player at (10,0,0),
        // the player moves to (2,0,0) and gets (−speed,0,0). The collide command then reports the
        // hit with that velocity already set.
        Player.transform.position = other.transform.position - (other.transform.position - Player.transform.position).normalized * 2;
        Vector3 v = (other.transform.position - Player.transform.position).normalized * speed;
        Run(string.Format("set {0} velocity {1},{2},{3}", Player.name, v.x, v.y, v.z), "collide " + Player.name + " " + other.name);
    }

    static string Text(string label)
    {
        return Control<dfLabel>(label).Text;
    }

    [Theory]
    [InlineData(Account.GameState.Race, 3, "TrafficCar(Clone)")]
    [InlineData(Account.GameState.TimedRace, 0, null)]
    [InlineData(Account.GameState.RoadRage, 0, null)]
    [InlineData(Account.GameState.MarkedMan, 0, null)]
    [InlineData(Account.GameState.GangTutorial, 3, "Alley Cats(Clone)")]
    [InlineData(Account.GameState.GangRace, 3, "Alley Cats(Clone)")]
    [InlineData(Account.GameState.GangTimed, 0, null)]
    [InlineData(Account.GameState.GangMarked, 0, null)]
    [InlineData(Account.GameState.BossRace, 1, "Alley Cats(Clone)")]
    public void EachModeStartsItsRace(Account.GameState mode, int opponents, string opponent)
    {
        Race(mode, () => PlayerPrefs.SetInt("FalconPowerUpgrade", 2));

        Assert.Equal(1, Application.loadedLevel);
        Assert.Equal((int)mode, PlayerPrefs.GetInt("GameState"));
        Assert.NotNull(LevelManager.instance);
        Assert.NotNull(PrefabPoolManager.instance);
        // Engine level 2, written through the save hook, must give a maxSpeed of 136. Starting a
        // race spends one unit of the default 10 fuel.
        Assert.Equal(136f, GameManager.instance.playerController.maxSpeed);
        Assert.Equal(9, Account.instance.Fuel);
        RaceManager.Race race = RaceManager.instance.currentRace;
        // The cast requires RaceType and GameState to share integer values for each of these
        // modes.
        Assert.Equal((RaceManager.RaceType)mode, race.raceType);
        Assert.True(Vector3.Distance(Player.transform.position, race.thisRace.transform.position) < 20f);
        Assert.Equal(opponents, AICars().Length);
        // Every AI car must carry the single clone name given. With 0 opponents the check passes
        // on an empty array, so the null name is never compared.
        Assert.All(AICars(), ai => Assert.Equal(opponent, ai.name));
        if (mode == Account.GameState.GangRace)
            Assert.Equal("Alley CatsMember", Account.instance.Career[0].Body.mainTexture.name);
        // The gang race dresses career entry 0 in the member texture, and the boss race in the
        // boss texture.
        if (mode == Account.GameState.BossRace)
            Assert.Equal("Alley CatsBoss", Account.instance.Career[0].Body.mainTexture.name);

        // Road rage shows no start description, so its countdown runs at once and 3.1 s reaches
        // GO. The other modes wait for the description to close, then read 3, then 2 after 1.1 s,
        // then GO after 2 s more.
        if (mode == Account.GameState.RoadRage)
        {
            Assert.True(Control<dfLabel>("CountDown").IsVisible);
            Run("wait 3.1");
        }
        else
        {
            Assert.NotEmpty(race.Waypoints);
            Assert.NotNull(Finish());
            // The first minimap piece flagged partOfRace must carry the race's colour from
            // GetColor.
            MinimapColor road = ((MinimapColor[])UnityEngine.Object.FindObjectsOfType(typeof(MinimapColor))).First(m => m.partOfRace);
            Assert.Equal(RaceManager.instance.GetColor(race.thisRace), road.renderer.material.color);
            Assert.Contains("startRaceDescription: " + RaceManager.instance.RaceDescriptions[(int)mode], Shown());
            Run("tap InterfaceManager.CloseStartRace");
            Assert.Equal("3", Text("CountDown"));
            Run("wait 1.1");
            Assert.Equal("2", Text("CountDown"));
            Run("wait 2");
        }
        Assert.Equal("GO", Text("CountDown"));
        Assert.True(RaceManager.instance.RaceStarted);
        // Every mode except the plain race runs the timer.
        Assert.Equal(mode != Account.GameState.Race, GameManager.instance.startTimer);
        if (opponents > 0)
        {
            // One second after GO, the first AI car must be more than 2 units closer to the first
            // waypoint than before.
            SmartAICar rival = AICars()[0];
            float distance = Vector3.Distance(rival.transform.position, race.Waypoints[0].position);
            Run("wait 1");
            Assert.True(Vector3.Distance(rival.transform.position, race.Waypoints[0].position) < distance - 2f);
        }
    }

    [Fact]
    public void FinishingShowsThePlaceThenRewardsAndReturnsToTheGarage()
    {
        Race(Account.GameState.Race);
        Go();
        // Both opponent triggers name TrafficCar(Clone), and the expected 2nd place shows that
        // only one opponent counts as finished ahead of the player.
        Run("trigger " + Finish() + " TrafficCar(Clone)", "trigger " + Finish() + " TrafficCar(Clone)", "trigger " + Finish() + " " + Player.name);
        Assert.Equal("You finished 2nd place!", Text("RaceEndedText"));

        // The end screen appears within three seconds. A 2nd place pays a track-time line and 310
        // for placement, with no third reward line.
        Run("wait 3");
        Assert.True(Control<dfSprite>("EndScreen").IsVisible);
        Assert.Equal(2, RaceManager.instance.currentRaceStats.Placement);
        Assert.StartsWith("Track Time: ", Text("Reward1"));
        Assert.Equal("Placement: 310", Text("Reward2"));
        Assert.False(Control<dfLabel>("Reward3").IsVisible);
        // The money saved in PlayerPrefs matches Account at once, and RateCounter counts the race.
        // LevelRace stays at 1 after this loss, while the next test's win raises it to 2.
        int money = Account.instance.Money;
        Assert.Equal("Total: " + Account.instance.ConvertMoney(money), Text("totalLabel"));
        Assert.Equal(money, PlayerPrefs.GetInt("Money"));
        Assert.Equal(1, PlayerPrefs.GetInt("RateCounter"));
        Assert.Equal(1, Account.instance.LevelRace);

        // Output is cleared first, so the ad line must come from closing the end screen. Closing
        // it also returns to scene 0 with the new money shown.
        output.Clear();
        Run("tap InterfaceManager.CloseEndScreen", "wait 0.1");
        Assert.Contains("AdmobAd: LoadInterstitialAd", output);
        Assert.Equal(0, Application.loadedLevel);
        Assert.Contains("Money: " + Account.instance.ConvertMoney(money), Shown());
    }

    [Fact]
    public void AWinRaisesTheModesLevelAndMarksTheRaceCompleted()
    {
        Race(Account.GameState.Race);
        Go();
        // The index is read before finishing, because the completion flag is saved under Race plus
        // that index.
        int index = RaceManager.instance.currentIndex;
        // The player crosses first, so the win pays a base reward of 1.500 and raises LevelRace to
        // 2.
        Run("trigger " + Finish() + " " + Player.name, "trigger " + Finish() + " TrafficCar(Clone)", "wait 3");

        Assert.Equal("You finished 1st place!", Text("RaceEndedText"));
        Assert.Equal("Base Reward: 1.500", Text("Reward1"));
        Assert.Equal(2, PlayerPrefs.GetInt("LevelRace"));
        Assert.Equal(1, PlayerPrefs.GetInt("Race" + index));
    }

    [Fact]
    public void TimedRaceIsLostWhenTheClockRunsOut()
    {
        Race(Account.GameState.TimedRace);
        Go();
        // The 0:SS timer format requires timeToComplete to be under a minute. Waiting it out plus
        // 3 s brings the loss and the end screen, with the timer at 00:00 and LevelTimed still 1.
        float length = RaceManager.instance.currentRace.timeToComplete;
        Assert.Matches("^0:[0-5][0-9]$", Text("Timer"));
        Assert.True(Control<dfSprite>("TimeBar").IsVisible);

        Run("wait " + (length + 3));
        Assert.True(Control<dfSprite>("EndScreen").IsVisible);
        Assert.False(RaceManager.instance.currentRaceStats.PlayerWon);
        Assert.Equal("00:00", Text("Timer"));
        Assert.Equal(1, Account.instance.LevelTimed);
    }

    [Fact]
    public void TimedRaceFinishedInTimeWinsTheTimeLeft()
    {
        // A gang timed race finished in time counts as a win. It pays the time left and raises
        // LevelCareer from 1 to 2.
        Race(Account.GameState.GangTimed);
        Go();
        Run("trigger " + Finish() + " " + Player.name, "wait 3");

        Assert.True(RaceManager.instance.currentRaceStats.PlayerWon);
        Assert.StartsWith("Time Left: ", Text("Reward2"));
        Assert.Equal(2, Account.instance.LevelCareer);
    }

    [Fact]
    public void RoadRageTakedownsEndTheRace()
    {
        Race(Account.GameState.RoadRage);
        // Road rage has no description, so 3.5 s passes the countdown. Driving ahead at 15 for 4.5
        // s brings four AI cars into the scene.
        Run("wait 3.5", "set " + Player.name + " velocity 0,0,15", "wait 4.5");
        Assert.Equal(4, AICars().Length);

        float[] pushes = new float[4];
        for (int i = 0; i < 4; i++)
        {
            SmartAICar target = null;
            // Each pass looks for an AI car not yet renamed Target, polling every 0.5 s up to 20
            // times. After a takedown, the first poll waits 3 s instead.
            for (int tries = 0; target == null && tries < 20; tries++)
            {
                Run(i > 0 && tries == 0 ? "wait 3" : "wait 0.5");
                target = AICars().FirstOrDefault(ai => !ai.name.StartsWith("Target"));
            }
            // The target is stopped and put 3 units ahead of the player, who faces yaw 0 and
            // drives at it along +z. The first hit is at 10 and the later ones at 30, so pushes[0]
            // < pushes[1] checks that a faster hit pushes harder.
            target.name = "Target" + i;
            target.rigidbody.velocity = Vector3.zero;
            target.transform.position = Player.transform.position + new Vector3(0, 0, 3);
            Run(string.Format("set {0} eulerAngles 0,0,0", Player.name), string.Format("set {0} velocity 0,0,{1}", Player.name, i == 0 ? 10 : 30));
            Run("collide " + Player.name + " Target" + i, "wait 0.1");
            pushes[i] = target.rigidbody.velocity.magnitude;
            // The first takedown shows its text, slows time below 1 and swings the car camera's
            // yaw away from 0. Eight seconds after the last one, all three are back to normal.
            if (i == 0)
            {
                Assert.True(Control<dfSprite>("TakeDownText").IsVisible);
                Assert.True(Time.timeScale < 1f);
                Assert.NotEqual(0f, GameManager.instance.carCamera.yawAngle);
            }
        }
        Run("wait 8");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Control<dfSprite>("TakeDownText").IsVisible);
        Assert.Equal(4, RaceManager.instance.currentRaceStats.TakeDowns);
        Assert.True(RaceManager.instance.currentRaceStats.PlayerWon);
        Assert.StartsWith("Time Left: ", Text("Reward2"));
        // Four takedowns pay 140, which fits the 35 that the single takedown in the next test
        // pays: 4 × 35 = 140.
        Assert.Equal("Takedowns: 140", Text("Reward3"));
        Assert.True(pushes[0] < pushes[1]);
        Assert.DoesNotContain(output, line => line.Contains("Exception"));
    }

    [Fact]
    public void RoadRageTimeUpPaysTheTakedownsAndEachAddsTime()
    {
        Race(Account.GameState.RoadRage);
        Run("wait 3.5", "set " + Player.name + " velocity 0,0,15", "wait 1.5");
        // Only the first AI car is taken down. It is renamed so the collide command can name it,
        // and stopped before the hit.
        AICars()[0].name = "Target";
        AICars()[0].rigidbody.velocity = Vector3.zero;
        // After the takedown the race is still running 40 s later and has ended 55 s later, lost,
        // paying 35 for one takedown.
        Run("collide " + Player.name + " Target", "wait 40");
        Assert.False(Control<dfSprite>("EndScreen").IsVisible);

        Run("wait 15");
        Assert.True(Control<dfSprite>("EndScreen").IsVisible);
        Assert.False(RaceManager.instance.currentRaceStats.PlayerWon);
        Assert.Equal("Takedowns: 35", Text("Reward1"));
    }

    [Fact]
    public void TrafficWaitsForSpeedAndCountsOnlySpawnedCars()
    {
        Race(Account.GameState.MarkedMan);
        Go();
        // Standing still for 3 s after the countdown spawns no traffic.
        Run("wait 3");
        Assert.Empty(AICars());

        float yaw = Player.transform.eulerAngles.y;
        // Turned 45 degrees off the start heading and moving at 15, the test polls every 0.02 s,
        // up to 200 times or 4 s, for the first car. That car must appear 5 units to one side of
        // the player in its local x.
        Run(string.Format("set {0} eulerAngles 0,{1},0", Player.name, yaw + 45), "set " + Player.name + " velocity 0,0,15");
        for (int tries = 0; AICars().Length == 0 && tries < 200; tries++)
            Run("wait 0.02");
        Assert.Equal(5f, Mathf.Abs(Player.transform.InverseTransformPoint(AICars()[0].transform.position).x), 0);
        // Back on the start heading at 15 for 4.5 s, the count must reach four cars.
        Run(string.Format("set {0} eulerAngles 0,{1},0", Player.name, yaw), "set " + Player.name + " velocity 0,0,15", "wait 4.5");
        Assert.Equal(4, AICars().Length);
    }

    [Fact]
    public void MarkedManDeathLosesAndTheFinishWins()
    {
        Race(Account.GameState.MarkedMan);
        Go();
        // A ram into a wall at 60 ends a marked-man race as a loss, and three seconds later the
        // destroyed text is gone.
        Ram(Wall(), 60);
        Run("wait 3");
        Assert.True(Control<dfSprite>("EndScreen").IsVisible);
        Assert.False(RaceManager.instance.currentRaceStats.PlayerWon);
        Assert.False(Control<dfSprite>("DestroyedText").IsVisible);

        // Calling Race again starts a new host on the same prefs file, so the second run begins
        // from the garage again.
        Race(Account.GameState.MarkedMan);
        Go();
        Run("trigger " + Finish() + " " + Player.name, "wait 3");
        Assert.True(RaceManager.instance.currentRaceStats.PlayerWon);
        Assert.Equal(2, Account.instance.LevelMarked);
    }

    [Fact]
    public void WallsAndSideHitsDamageTheCarAndADeathWrecksIt()
    {
        Race(Account.GameState.Race);
        Go();
        CarHealth health = Player.GetComponent<CarHealth>();
        GameObject wall = Wall();
        // A ram at 20 leaves health under 2 and turns on the sparks on at least one side.
        Ram(wall, 20);
        float hit = health.health;
        Assert.True(hit < 2f);
        Assert.True(health.SparksLeft.enableEmission || health.SparksRight.enableEmission);
        // While the contact lasts, health keeps falling over a second. The part command ends the
        // contact, after which health holds and the sparks stop.
        Run("wait 1");
        Assert.True(health.health < hit - 0.1f);
        Run("part " + Player.name + " " + wall.name);
        float parted = health.health;
        Run("wait 1");
        Assert.Equal(parted, health.health);
        Assert.False(health.SparksLeft.enableEmission || health.SparksRight.enableEmission);

        // The renamed rival is put 5 units along −x from the stopped player and sent at it along
        // +x at 10. This side hit must also lower health.
        SmartAICar rival = AICars()[0];
        rival.name = "Rival";
        Run(string.Format("set {0} velocity 0,0,0", Player.name));
        rival.transform.position = Player.transform.position - new Vector3(5, 0, 0);
        rival.transform.eulerAngles = Vector3.zero;
        rival.rigidbody.velocity = new Vector3(10, 0, 0);
        Run("collide " + Player.name + " Rival");
        Assert.True(health.health < parted);

        wall = Wall();
        // A ram at 60 wrecks the car and shows the destroyed text. 3.5 s after parting from the
        // wall, the text is hidden, health is back to 2, and the plain race has not ended.
        Ram(wall, 60);
        Assert.True(Control<dfSprite>("DestroyedText").IsVisible);
        Run("part " + Player.name + " " + wall.name, "wait 3.5");
        Assert.False(Control<dfSprite>("DestroyedText").IsVisible);
        Assert.Equal(2f, health.health);
        Assert.False(Control<dfSprite>("EndScreen").IsVisible);
    }

    [Fact]
    public void NitroBoostsWhileItLastsAndRefills()
    {
        Race(Account.GameState.Race);
        Go();
        GameManager game = GameManager.instance;
        // Nitro held for half a second must add more than 10 to the speed, use more than 2 units
        // and drop the arrow fill below 0.7. After release it must refill by more than 0.1 within
        // 2 s.
        float speed = game.playerController.Speed;
        Run("tap InterfaceManager.NitroPressed", "wait 0.5");
        Assert.True(game.carHealth.Nitro.activeSelf);
        Assert.True(game.CurrentCar.Nitro < game.maxNitro - 2f);
        Assert.True(game.playerController.Speed > speed + 10f);
        Assert.True(Control<dfSprite>("NitroArrow").FillAmount < 0.7f);

        Run("tap InterfaceManager.NitroReleased");
        Assert.False(game.carHealth.Nitro.activeSelf);
        float left = game.CurrentCar.Nitro;
        Run("wait 2");
        Assert.True(game.CurrentCar.Nitro > left + 0.1f);
    }

    [Fact]
    public void DrivingControlsMoveTheCar()
    {
        Race(Account.GameState.Race);
        Go();
        CarControllerV2 car = GameManager.instance.playerController;
        Run("tap InterfaceManager.ThrottlePressed", "wait 2");
        Assert.True(car.Speed > 30f);
        Assert.True(float.Parse(Text("Speed")) > 30f);
        // The minimap camera must sit more than 10 units above the player and within 1 unit of it
        // horizontally. The car camera must sit more than 3 units behind the player in the
        // player's local space.
        Vector3 above = GameManager.instance.minimapCamera.transform.position - Player.transform.position;
        Assert.True(above.y > 10f && Mathf.Abs(above.x) + Mathf.Abs(above.z) < 1f);
        Vector3 behind = Player.transform.InverseTransformPoint(GameManager.instance.carCamera.transform.position);
        Assert.True(behind.z < -3f);

        float yaw = Player.transform.eulerAngles.y;
        Run("tap InterfaceManager.RightPressed", "wait 0.5", "tap InterfaceManager.RightReleased");
        // LerpAngle with t = 1 wraps the yaw change into −180..180, so a turn across 0 still reads
        // right: 350 to 10 gives a raw −340 but 20 here. A right turn must give more than 5 and a
        // left turn less than −5.
        Assert.True(Mathf.LerpAngle(0, Player.transform.eulerAngles.y - yaw, 1) > 5f);
        yaw = Player.transform.eulerAngles.y;
        Run("tap InterfaceManager.LeftPressed", "wait 0.5", "tap InterfaceManager.LeftReleased");
        Assert.True(Mathf.LerpAngle(0, Player.transform.eulerAngles.y - yaw, 1) < -5f);

        float fast = car.Speed;
        // Braking for a second must take more than 20 off the speed. The handbrake must bring the
        // car under 1 within 3 s.
        Run("tap InterfaceManager.ThrottleReleased", "tap InterfaceManager.BrakePressed", "wait 1", "tap InterfaceManager.BrakeReleased");
        Assert.True(car.Speed < fast - 20f);
        Run("tap InterfaceManager.HandbrakePressed", "wait 3");
        Assert.True(car.Speed < 1f);

        // After switching to tilt controls, a tilt of 0.25 gives a steerInput of 0.5.
        Run("tap InterfaceManager.SwitchUseControls", "tilt 0.25", "wait 0.1");
        Assert.Equal(0.5f, car.steerInput);
        Run("key LeftShift", "wait 0.1");
        Assert.True(car.Speed > 40f);
    }

    [Fact]
    public void AnUpsideDownCarIsPutBackAndUnstuckResets()
    {
        Race(Account.GameState.Race);
        Go();
        GameManager.instance.carHealth.SparksLeft = GameManager.instance.carHealth.SparksRight = null;
        // Rolled 180 degrees at yaw 90, the car is off its wheels after 1.5 s. A second later it
        // is back on them, still facing yaw 90.
        Run(string.Format("set {0} eulerAngles 0,90,180", Player.name), "wait 1.5");
        Assert.False(GameManager.instance.playerController.AllWheelsOnGround());
        Run("wait 1");
        Assert.True(GameManager.instance.playerController.AllWheelsOnGround());
        Assert.Equal(90f, Player.transform.eulerAngles.y, 1);

        float height = Player.transform.position.y;
        // Unstuck from the pause screen lifts the car 1.5 units, closes the pause screen and sets
        // the time scale back to 1.
        Run("tap InterfaceManager.OpenPause", "tap InterfaceManager.Unstuck");
        Assert.Equal(height + 1.5f, Player.transform.position.y, 3);
        Assert.False(Control<dfSprite>("PauseScreen").IsVisible);
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain(output, line => line.Contains("Exception"));
    }

    [Fact]
    public void PauseFreezesTimeAndKeepsTheSettings()
    {
        Race(Account.GameState.Race);
        Go();
        // Pausing stops time at 0. The pause screen shows money 0 for this unseeded profile.
        Run("key Escape");
        Assert.True(Control<dfSprite>("PauseScreen").IsVisible);
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("Money: 0", Shown());

        // Each switch is saved at once: muteMusic and muteSound become 1, and UseControls becomes
        // 0.
        Run("tap InterfaceManager.ShowOptions", "tap InterfaceManager.SwitchMuteMusic", "tap InterfaceManager.SwitchMuteSound", "tap InterfaceManager.SwitchUseControls");
        Assert.True(Control<dfSprite>("PauseOptions").IsVisible);
        Assert.True(GameManager.instance.Music.mute && GameManager.instance.engineAudio.mute);
        Assert.True(Control<dfSprite>("MuteMusic").IsVisible && Control<dfSprite>("TiltControls").IsVisible);
        Assert.Equal(new[] { 1, 1, 0 }, new[] { PlayerPrefs.GetInt("muteMusic"), PlayerPrefs.GetInt("muteSound"), PlayerPrefs.GetInt("UseControls") });

        // Escape sent after 1.1 s closes the pause screen, and time runs again.
        Run("wait 1.1", "key Escape");
        Assert.False(Control<dfSprite>("PauseScreen").IsVisible);
        Assert.Equal(1f, Time.timeScale);
        // Tapping CloseObjectivesList after OpenPause leaves time at 1. A second tap shows the
        // Interface and turns the blur off.
        Run("tap InterfaceManager.OpenPause", "tap InterfaceManager.CloseObjectivesList");
        Assert.Equal(1f, Time.timeScale);
        Run("tap InterfaceManager.CloseObjectivesList");
        Assert.True(Control<dfSprite>("Interface").IsVisible);
        Assert.False(InterfaceManager.instance.blur.enabled);
    }

    [Fact]
    public void RetryReloadsTheRaceAndQuitReturnsToTheGarage()
    {
        Race(Account.GameState.Race);
        // Race is called without Go, so Retry runs while the start description is open. It reloads
        // the scene, which gives a new GameManager and puts the race back in warmup.
        GameManager first = GameManager.instance;
        Run("tap InterfaceManager.Retry", "wait 0.1");
        Assert.NotSame(first, GameManager.instance);
        Assert.True(RaceManager.instance.RaceWarmup);

        // Quit shows a confirmation screen first. Quitting back to the garage keeps fuel at 9, so
        // the unit spent on starting the race is not returned.
        Run("tap InterfaceManager.QuitConfirm");
        Assert.True(Control<dfSprite>("QuitConfirmScreen").IsVisible);
        Run("tap InterfaceManager.Quit", "wait 0.1");
        Assert.Equal(0, Application.loadedLevel);
        Assert.Equal(9, PlayerPrefs.GetInt("Fuel"));
    }

    [Fact]
    public void TheWorldMapShowsTheNetworkAndTheRoute()
    {
        // Race5 is saved as completed, so only race 5's icon shows its Completed child.
        Race(Account.GameState.Race, () => PlayerPrefs.SetInt("Race5", 1));
        Run("tap InterfaceManager.OpenWorldMap");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Control<dfSprite>("raceIcons").IsVisible);
        Assert.Equal(RaceManager.instance.RaceDescriptions[0], Text("raceDescription"));
        string[] colors = { "blue", "green", "red", "yellow" };
        // Every race except the current one must show the colour at its index modulo 4. Races 0, 4
        // and 8 are blue, and races 3 and 7 are yellow.
        for (int i = 0; i < RaceManager.instance.Races.Count; i++)
        {
            RaceManager.Race race = RaceManager.instance.Races[i];
            if (i != RaceManager.instance.currentIndex)
                Assert.Equal(colors[i % 4], race.WorldMapIcon.GetComponent<dfSprite>().SpriteName);
            Assert.Equal(i == 5, race.WorldMapIcon.transform.FindChild("Completed").GetComponent<dfControl>().IsVisible);
        }
        // The start icon must sit 16 pixels left of the current race's screen point, as seen by
        // the world-map camera.
        Vector3 start = InterfaceManager.instance.worldMapCamera.WorldToScreenPoint(RaceManager.instance.currentRace.thisRace.transform.position);
        Assert.Equal(start.x - 16, Control<dfSprite>("iconStart").Position.x, 2);

        Run("tap InterfaceManager.CloseWorldMap");
        Assert.Equal(1f, Time.timeScale);
        // Closing the map restores the time scale, and the countdown still reads 3.
        Assert.Equal("3", Text("CountDown"));
    }

    [Fact]
    public void WrongWayShowsWhileDrivingAwayFromTheNextWaypoint()
    {
        Race(Account.GameState.Race);
        Go();
        Vector3 ahead = RaceManager.instance.currentRace.Waypoints[0].position - Player.transform.position;
        // Atan2(x, z) gives the heading toward the first waypoint, with 0 along +z and 90 along
        // +x; for ahead = (1,0,0) it is 90. Facing 180 degrees away shows WrongWay within 0.2 s,
        // and facing the waypoint hides it.
        float yaw = (float)Math.Atan2(ahead.x, ahead.z) * Mathf.Rad2Deg;
        Run(string.Format("set {0} eulerAngles 0,{1},0", Player.name, yaw + 180), "wait 0.2");
        Assert.True(Control<dfSprite>("WrongWay").IsVisible);
        Run(string.Format("set {0} eulerAngles 0,{1},0", Player.name, yaw), "wait 0.2");
        Assert.False(Control<dfSprite>("WrongWay").IsVisible);
    }

    [Fact]
    public void ShareAndTheShopPopUps()
    {
        Race(Account.GameState.Race);
        Go();
        Run("tap InterfaceManager.ShareToFacebook");
        Account.Publication codes = Account.instance.publicationCodes;
        string address = output.Last(line => line.StartsWith("OpenURL ")).Substring("OpenURL ".Length);
        Assert.StartsWith(codes.FACEBOOK_URL + "?app_id=" + codes.FACEBOOK_APP_ID + "&", address);
        Assert.DoesNotContain(" ", address);
        string[] fields = address.Split('?')[1].Split('&');
        Assert.Equal(new[] { "app_id", "link", "name", "caption", "description", "picture", "redirect_uri" }, fields.Select(field => field.Split('=')[0]));
        foreach (string field in fields.Skip(1))
        {
            string value = field.Substring(field.IndexOf('=') + 1);
            Assert.Equal(WWW.EscapeURL(WebUtility.UrlDecode(value)), value);
        }
        // The link field, once decoded, must be a store page with a non-empty package id.
        string link = WebUtility.UrlDecode(fields[1].Substring("link=".Length));
        Assert.StartsWith("https://play.google.com/store/apps/details?id=", link);
        Assert.NotEqual("https://play.google.com/store/apps/details?id=", link);

        Run("tap InterfaceManager.OpenGoToShop");
        Assert.True(Control<dfSprite>("GoToShop").IsVisible);
        Run("tap InterfaceManager.CloseGoToShop", "tap InterfaceManager.OpenShop", "tap InterfaceManager.OpenRefillGas");
        Assert.True(Control<dfSprite>("ShopRefillGas").IsVisible);
        // At fuel 9, one unit below the full 10 after starting the race, the refill price is 50.
        Assert.Equal("50", Text("FuelPrice"));
        foreach (string popUp in new[] { "FreeCoins", "BuyCoins", "BuyMoney" })
        {
            // For each pop-up, Escape sent after 1.1 s closes what is open before the shop is
            // reopened and the next pop-up is chosen. At the end neither the refill pop-up nor the
            // pause screen shows.
            Run("wait 1.1", "key Escape", "tap InterfaceManager.OpenShop", "tap InterfaceManager.Open" + popUp);
            Assert.True(Control<dfSprite>("Shop" + popUp).IsVisible);
        }
        Assert.False(Control<dfSprite>("ShopRefillGas").IsVisible);
        Assert.False(Control<dfSprite>("PauseScreen").IsVisible);
    }

    [Fact]
    public void QuittingSavesTheNearestGarageForTheNextRace()
    {
        Race(Account.GameState.Race);
        Vector3 garage = LevelManager.instance.Garages[2].position;
        // The player is set 10 units along −z from garage 2 before quitting, so garage 2 is the
        // nearest one and is saved as lastGarage.
        Run(string.Format("set {0} position {1},0,{2}", Player.name, garage.x, garage.z - 10), "tap InterfaceManager.QuitGame");
        Assert.True(host.Quit);
        Assert.Equal(2, PlayerPrefs.GetInt("lastGarage"));

        // The next race then starts with race 14 as the closest race.
        Race(Account.GameState.Race);
        Assert.Same(RaceManager.instance.Races[14].thisRace, RaceManager.instance.closestRace);
    }
}
