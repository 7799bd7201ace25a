using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using H = GameHarness;

// The solo training round (catching, the end and the totals, leaving early), the location select and
// the two helpers (glasses and indicators) with their charges.
[Collection("engine")]
public class TrainingTests
{
    static CatchManager Cm => PhotonSingleton<CatchManager>.Instance;

    static Server.UserInfo User => Server.StandInServer.State.GetUser(APIManager.Instance.GetUserId());

    static void StartRound()
    {
        H.Launch();
        // A new player's charges arrive once the registration is done (a retried request).
        Assert.True(H.RunUntil(() => Cm.zoomStartCount == 5 && Cm.indicatorsStartCount == 5), H.Screen());
        H.Do("click StartScreenView.Training");
        // Training must bring up both the training view and its location select panel before Play
        // is pressed.
        Assert.True(H.RunUntil(() => H.Presented("LocalTrainingView") && H.Screen().Contains("panel LocationSelectView2")), H.Screen());
        H.Do("click LocalTrainingView.Play");
        Assert.True(H.RunUntil(() => H.Presented("CatchView")), H.Screen());
    }

    // The shown character's screen point, turning the camera with drags until one is in view.
    static Match Shown()
    {
        // Up to 8 drags of 600 pixels each; group 1 is the character name, groups 2 and 3 are its
        // x and y.
        for (int i = 0; i < 8; i++)
        {
            Match m = Regex.Match(H.Screen(), @"character (\S+) at (\d+) (\d+)");
            if (m.Success)
            {
                return m;
            }
            H.Do("drag 600 0");
            H.Do("wait 0.5");
        }
        throw new Xunit.Sdk.XunitException(H.Screen());
    }

    [Fact]
    public void TapOnTheShownCharacterCountsAndTheEndBringsBackTheTotals()
    {
        StartRound();
        Match m = Shown();
        H.Do("tap " + m.Groups[2] + " " + m.Groups[3]);
        Assert.True(H.RunUntil(() => H.Screen().Contains("CatchView/CatchCounter: 1"), 3), H.Screen());
        // Allows up to 65 for the round to run out and the training view to return with its
        // totals.
        Assert.True(H.RunUntil(() => H.Presented("LocalTrainingView"), 65), H.Screen());
        string screen = H.Screen();
        Assert.Contains("popup catchedCountView", screen);
        Assert.Contains("catchedCountView/Count: 1", screen);
        Assert.Contains("LocalTrainingView/totalGames: 1", screen);
        Assert.Contains("LocalTrainingView/catchedFixies: 1", screen);
        Assert.Contains("LocalTrainingView/score: 1", screen);
    }

    [Fact]
    public void HelpersRunOneAtATimeForTheirTimeoutAndAUsedUpOneShowsTheNoGadgetsPopup()
    {
        StartRound();
        H.Do("click CatchManager.ZoomEnabled true");
        H.Do("click CatchManager.IndicatorsEnabled true");
        // Turning on indicators while zoom runs is refused: only p1 drops from 5 to 4, p2 stays at
        // 5.
        Assert.True(H.RunUntil(() => User.p1 == 4, 2) && User.p2 == 5 && !Cm.IndicatorsEnabled, H.Screen());
        H.Do("wait 1");
        Assert.True(Cm.nightVision.enabled && Cm.nightVisionCamera.enabled && Cm.m_CatchItems.All(i => i.outline.enabled));
        // Zoom switches itself off once zoomTimeout passes, taking the night vision and outlines
        // with it.
        Assert.True(H.RunUntil(() => !Cm.ZoomEnabled, Cm.zoomTimeout));
        Assert.False(Cm.nightVision.enabled || Cm.m_CatchItems.Any(i => i.outline.enabled));

        H.Do("click CatchManager.IndicatorsEnabled true");
        Assert.True(H.RunUntil(() => User.p2 == 4, 2) && Cm.magneticCrosshair.show == 1f && Cm.m_CatchItems.All(i => i.particles.activeSelf));
        H.Do("click CatchManager.IndicatorsEnabled false");

        // Four more uses take p1 from 3 down to 0: the first pass expects 3 - 0 = 3, the last 3 -
        // 3 = 0.
        for (int i = 0; i < 4; i++)
        {
            H.Do("click CatchManager.ZoomEnabled true");
            H.Do("click CatchManager.ZoomEnabled false");
            Assert.True(H.RunUntil(() => User.p1 == 3 - i, 2));
        }
        Assert.Contains("Helpers/ZoomCount: 0", H.Screen());
        Assert.DoesNotContain("popup noGadgetsView", H.Screen());
        // With no zoom charges left the switch stays off and the no-gadgets popup appears instead.
        H.Do("click CatchManager.ZoomEnabled true");
        Assert.False(Cm.ZoomEnabled);
        Assert.True(H.RunUntil(() => H.Screen().Contains("noGadgetsView/time1: "), 2), H.Screen());
        Assert.Contains("popup noGadgetsView", H.Screen());
    }

    [Fact]
    public void LocationSelectScenariosPeekOutFreezeDragAndEscape()
    {
        H.Launch();
        H.Do("click StartScreenView.Training");
        Assert.True(H.RunUntil(() => H.Presented("LocalTrainingView")), H.Screen());
        LocationSelectView2 select = Object.FindObjectOfType<LocationSelectView2>();
        // The second location is selected by default and is the one the catch manager wants.
        Assert.True(select.locations[1].IsSelected && select.locations[1].loc_name == Cm.DesiredLocation);
        CatchView catchView = Cm.catchView;
        foreach (string name in select.locations.Select(l => l.loc_name).Append("dimon_room"))
        {
            Assert.Contains(catchView.catchScenarios, s => s.name == name && s.placers.childCount > 0);
        }

        // A locked location only shows the popup.
        LocationSelectView2Item locked = select.locations.First(l => l.IsLocked);
        H.Do("click LocationSelectView2.onLocationClick " + locked.name);
        Assert.Contains("popup locationLockedView", H.Screen());
        Assert.Equal(select.locations[1].loc_name, Cm.DesiredLocation);

        H.Do("click ViewsManager.PresentView SelectGameView");
        Assert.True(H.RunUntil(() => H.Presented("SelectGameView")), H.Screen());
        // Single from the game select plays dimon_room, with placers taken from that scenario.
        H.Do("click SelectGameView.Single");
        Assert.True(H.RunUntil(() => H.Presented("CatchView")), H.Screen());
        Assert.Equal("dimon_room", catchView.catchScenario.name);
        Assert.Equal(catchView.catchScenario.placers.GetChild(0), Cm.m_ItemPlacers[0]);

        // A peek-out freezes the characters for freezeDuration.
        while (Cm.m_CatchItems.First(i => i.gameObject.activeSelf)._placer.placerType >= CatchPlacer.PlacerType.run)
        {
            Cm.Reload();
        }
        Assert.True(H.RunUntil(() => Cm.freeze, 3));
        Assert.True(Cm.m_CatchItems.All(i => i.m_CharacterAnimator.speed == 0));
        Assert.True(H.RunUntil(() => !Cm.freeze, Cm.freezeDuration + 0.5f));

        Match m = Shown();
        H.Do("drag 200 0");
        // A 200-pixel drag moves the character off its old screen point.
        Assert.DoesNotContain("character " + m.Groups[1] + " at " + m.Groups[2] + " ", H.Screen());
        Assert.True(Cm.GameTimer < Cm.gameTime && Cm.gameTimerIsOn && catchView.dcpSoundsManager.timer > 0);
        H.Do("key Escape");
        Assert.True(H.RunUntil(() => H.Presented("StartScreenView")), H.Screen());
        Assert.False(Cm.gameTimerIsOn);
        // Leaving early with Escape stops the timer and leaves the stored local training count at
        // 0.
        Assert.Equal(0, PlayerPrefs.GetInt(LocalTrainingView.localTrainings, 0));
    }

    [Fact]
    public void GyroTurnedOnInTheSettingsAimsTheCameraAsAStartWithTheGyroDoes()
    {
        string data = H.NewDataFolder();
        System.Environment.SetEnvironmentVariable("GAME_GYRO", "1");
        try
        {
            H.Launch(data);
            H.Do("wait 1");
            // Records the camera aim while the gyro is on from the start, as the reference for the
            // second launch.
            Quaternion gyroStart = Cm.m_Camera.transform.rotation;
            H.Do("click MainCamera.SetGyroEnabled false");

            H.Launch(data);
            // The gyro-off choice from the first launch survives the restart.
            Assert.False(Input.gyro.enabled);
            H.Do("click MainCamera.SetGyroEnabled true");
            H.Do("wait 1");
            Assert.True(Input.gyro.enabled);
            // Turning the gyro on from the settings must aim within one degree of the start-up
            // aim.
            Assert.True(Quaternion.Angle(gyroStart, Cm.m_Camera.transform.rotation) < 1, gyroStart + " " + Cm.m_Camera.transform.rotation);
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("GAME_GYRO", null);
        }
    }
}
