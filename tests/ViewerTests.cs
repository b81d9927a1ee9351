// The viewer's jobs and the rules they rest on, through the example's scene and the commands a user types.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh instance (xUnit constructs the class per test), so the constructor builds
/// a non-Oculus viewer and Dispose removes the temporary folder after every test; the
/// assembly-level attribute keeps tests sequential because the viewer drives shared static state
/// such as Camera.main and SteamVR_Controller.devices.
/// </summary>
public class ViewerTests : IDisposable {
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly StringWriter output = new StringWriter();
    private Viewer viewer;

    public ViewerTests() {
        Start(false);
    }

    public void Dispose() {
        Directory.Delete(folder, true);
    }

    private void Start(bool oculus) {
        // The viewer's data path lies under the temporary folder, while screenshots are looked for
        // in the folder itself.
        viewer = new Viewer(oculus, Path.Combine(folder, "Data"), output);
    }

    /// <summary>Runs the commands, then show, and returns what show printed.</summary>
    private Dictionary<string, string> Run(params string[] lines) {
        foreach (string line in lines) {
            viewer.Run(line);
        }
        // Clearing first drops whatever the earlier commands printed, so only show's own lines are
        // parsed. Each line is split at its first '=' only, so "a=b=c" gives key "a" and value
        // "b=c". A line without '=' or a repeated key would make ToDictionary throw.
        output.GetStringBuilder().Clear();
        viewer.Run("show");
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim().Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
    }

    private static float[] Numbers(string shown) {
        // Turns a shown vector such as "(0,1.6,0)" into [0, 1.6, 0], parsing invariantly so a
        // comma is never read as a decimal mark.
        return shown.Trim('(', ')').Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
    }

    private static void AssertNear(float[] expected, string shown, float tolerance = 0.01f) {
        float[] actual = Numbers(shown);
        // Zip stops at the shorter array, so numbers beyond the expected count are not checked.
        Assert.True(expected.Zip(actual, (e, a) => Math.Abs(e - a) <= tolerance).All(near => near), shown);
    }

    private static bool IsLevel(float degrees) {
        // Accepts angles near 0 or near 360: 359.995 gives min(359.995, 0.005) = 0.005, which
        // counts as level.
        return Math.Min(degrees, 360f - degrees) < 0.01f;
    }

    private string Playing(Dictionary<string, string> shown) {
        // Only the first five sound names are checked, joined in SoundNames order, so the expected
        // strings must keep that order.
        return string.Join(" ", Viewer.SoundNames.Take(5).Where(n => shown[n] == "playing"));
    }

    private Color Emission(int ship, string part) {
        return viewer.ShipList[ship].FindChild(part).GetComponent<Renderer>().materials[0].GetColor("_EmissionColor");
    }

    [Theory]
    [InlineData(false, "Vive")]
    [InlineData(true, "Oculus")]
    public void StartUpKeepsOneRigShowsTheIntroAndFadesIn(bool oculus, string rig) {
        Start(oculus);
        Dictionary<string, string> started = Run("wait 1");
        Assert.Equal(rig, started["rig"]);
        // Exactly one rig must exist: the chosen one is set and the other is not.
        Assert.Equal(oculus, viewer.OculusRig && !viewer.ViveRig);
        Assert.Equal(!oculus, viewer.ViveRig && !viewer.OculusRig);
        Assert.Equal("on", started["intro"]);
        // Each Run adds to the waits already done, so the fade is opaque after 1, half-way after
        // 135 and clear after 271.
        if (!oculus) {
            Assert.Equal("(0,0,0,1)", started["fade"]);
            Assert.Equal(0.5f, Numbers(Run("wait 134")["fade"])[3], 2);
            Assert.Equal("(0,0,0,0)", Run("wait 136")["fade"]);
        }
    }

    [Theory]
    [InlineData("left", "right")]
    [InlineData("right", "left")]
    public void ATriggerHoldsTheShipsAtThatControllerUntilLetGo(string hand, string other) {
        Dictionary<string, string> held = Run("trigger " + hand + " 1", "move " + hand + " 0.5 1.5 0.3");
        Assert.Equal(hand, held["ships.parent"].ToLower());
        Assert.Equal("off off on on", string.Join(" ", held[hand + ".model"], held[hand + ".labels"], held[other + ".model"], held[other + ".labels"]));
        // Moving the controller to (0.5, 1.5, 0.3) puts the ships at 0.5 + 0.2 on the left hand or
        // 0.5 − 0.2 on the right, 0.6 higher and 0.2 further forward.
        AssertNear(new[] { hand == "left" ? 0.7f : 0.3f, 2.1f, 0.5f }, held["ships.position"]);
        Dictionary<string, string> dropped = Run("trigger " + hand + " 0", "move " + hand + " 0 0 0");
        Assert.Equal("none", dropped["ships.parent"]);
        Assert.Equal("on on", dropped[hand + ".model"] + " " + dropped[hand + ".labels"]);
        // Once dropped, the ships stay where they were let go even though the controller then
        // moves to the origin.
        Assert.Equal(held["ships.position"], dropped["ships.position"]);
    }

    [Fact]
    public void TheMenuButtonTogglesActualSizeAboutTheCameraAndBack() {
        Dictionary<string, string> start = Run();
        Dictionary<string, string> actual = Run("menu left");
        AssertNear(new[] { 0f, 1.6f, 250f }, actual["ships.position"]);
        Assert.Equal("(500,500,500)", actual["ships.scale"]);
        Assert.Equal("1000", actual["sound1701.maxDistance"]);
        Assert.Equal("5000", actual["light.range"]);
        Dictionary<string, string> back = Run("menu right");
        foreach (string key in new[] { "ships.position", "ships.scale", "sound1701.maxDistance", "light.range" }) {
            Assert.Equal(start[key], back[key]);
        }
        // After a warp made at actual size the light range is still 5000, and toggling back
        // restores the starting 10.
        Assert.Equal("5000", Run("menu left", "pad left 1", "wait 460")["light.range"]);
        Assert.Equal("10", Run("menu right")["light.range"]);
    }

    [Theory]
    [InlineData("left", "1", 100f)]
    [InlineData("left", "0.8", 40f)]
    [InlineData("right", "1", 100f)]
    [InlineData("right", "0.8", 40f)]
    public void ATriggerFliesThePlayerAtActualSizeFasterAtFullPull(string hand, string pull, float distance) {
        // A 0.8 pull covers 40, not 80 percent of the full-pull distance of 100.
        AssertNear(new[] { 0f, 0f, distance }, Run("menu left", "trigger " + hand + " " + pull, "wait 99")["player.position"]);
    }

    [Fact]
    public void TheNearClipFollowsTheDistanceToTheShips() {
        Assert.Equal("0.01", Run("wait 1")["camera.near"]);
        Assert.Equal("1", Run("menu left", "wait 1")["camera.near"]);
        // After flying 100 forward at actual size the near clip drops from 1 to 0.1.
        Assert.Equal("0.1", Run("trigger left 1", "wait 99")["camera.near"]);
    }

    [Fact]
    public void ATouchpadClickWarpsToTheNextShipAndBringsTheShipsBack() {
        // The waits add up: the glow reads 0.6 after 374, the ships are stretched along z at 424,
        // the flare is bright and the glow is 2 at 535, and the camera has arrived at 785.
        Dictionary<string, string> start = Run("wait 300");
        Assert.Equal("0.6", Run("pad right 0.5", "wait 74")["glow"]);
        float[] stretched = Numbers(Run("wait 50")["ships.scale"]);
        Assert.True(stretched[2] > 10f * stretched[0]);
        Dictionary<string, string> flash = Run("wait 111");
        Assert.True(float.Parse(flash["flare.brightness"], CultureInfo.InvariantCulture) > 0.75f);
        Assert.Equal("2", flash["glow"]);
        Dictionary<string, string> arrived = Run("wait 250");
        Assert.Equal("2", arrived["camera.ship"]);
        Assert.Equal("sound1701D", Playing(arrived));
        AssertNear(Numbers(start["ships.position"]), arrived["ships.position"]);
        AssertNear(Numbers(start["ships.scale"]), arrived["ships.scale"]);
    }

    [Fact]
    public void WarpsWrapAroundTheEightShipsAndPlayEachShipsSounds() {
        string[] sounds = { "sound1701", "sound1701 sound1701Bridge", "sound1701D", "sound1701D", "sound1701D",
            "sound1701D sound1701DBridge", "sound1701D", "sound1701 sound1701D sound1701JJ" };
        // Eight forward warps return to the starting ship, so the start is ship 1 and the order
        // runs 2 to 7, then wraps to 0 and 1; sounds is indexed by ship number.
        foreach (int layer in new[] { 2, 3, 4, 5, 6, 7, 0, 1 }) {
            Dictionary<string, string> arrived = Run("pad left 1", "wait 460");
            Assert.Equal(layer.ToString(), arrived["camera.ship"]);
            Assert.Equal(sounds[layer], Playing(arrived));
        }
        // A negative touchpad x warps backward, wrapping from 0 to 7.
        Assert.Equal("0", Run("pad right -1", "wait 460")["camera.ship"]);
        Assert.Equal("7", Run("pad right -1", "wait 460")["camera.ship"]);
    }

    [Fact]
    public void AWarpDimsOnlyTheWarpMaterialsThatHaveAnEmissionGain() {
        // Only the material with "WARP" in its name and a gain set is expected to dim; "Hull" has
        // a gain but keeps it, and "Warp Plain" must not gain the property at all.
        Material nacelle = new Material("Nacelle WARP Field");
        Material hull = new Material("Hull");
        Material plain = new Material("Warp Plain");
        nacelle.SetFloat("_EmissionGain", 2f);
        hull.SetFloat("_EmissionGain", 2f);
        plain.SetColor("_EmissionColor", Color.black);
        GameObject part = new GameObject("Part");
        // The part sits under the viewer's ships so that the warp reaches its renderer.
        part.transform.SetParent(viewer.Ships);
        part.AddComponent<Renderer>().materials = new[] { nacelle, hull, plain };
        Run("pad right 1", "wait 74");
        Assert.Equal(0.6f, nacelle.GetFloat("_EmissionGain"), 3);
        Assert.Equal(2f, hull.GetFloat("_EmissionGain"));
        Assert.False(plain.HasProperty("_EmissionGain"));
    }

    [Fact]
    public void TheStarsFollowTheFreeShipsWhoseTiltEasesLevel() {
        Dictionary<string, string> eased = Run("wait 300");
        Assert.Equal(eased["ships.position"], eased["stars.position"]);
        float[] tilt = Numbers(eased["ships.rotation"]);
        Assert.True(IsLevel(tilt[0]) && IsLevel(tilt[2]), eased["ships.rotation"]);
        Dictionary<string, string> held = Run("trigger right 1", "move right 1 1 1");
        // While a trigger holds the ships, the stars stay where they were.
        Assert.Equal(eased["stars.position"], held["stars.position"]);
        Dictionary<string, string> dropped = Run("trigger right 0", "wait 1");
        Assert.Equal(dropped["ships.position"], dropped["stars.position"]);
        // After the ships are dropped, a warp moves the stars away from their resting position.
        Assert.NotEqual(dropped["stars.position"], Run("pad right 1", "wait 150")["stars.position"]);
    }

    [Fact]
    public void PTakesAScreenshotUnderTheNextFreeNumber() {
        // An empty file already takes number 001, so the screenshot must go to 002.
        File.WriteAllBytes(Path.Combine(folder, "Enterprises 001.png"), new byte[0]);
        Run("key P", "wait 1");
        byte[] png = File.ReadAllBytes(Path.Combine(folder, "Enterprises 002.png"));
        // By the PNG standard a file starts with byte 0x89 and "PNG", and the IHDR chunk holds the
        // width at byte 16 and the height at byte 20, both big-endian.
        Assert.Equal("\x89PNG", new string(png.Take(4).Select(b => (char) b).ToArray()));
        Assert.Equal(1280, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
        Assert.Equal(480, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
    }

    [Fact]
    public void OrientationRecentersAndCancelQuits() {
        Assert.Equal("(0,1.6,0)", Run()["camera.position"]);
        Assert.Equal("(0,0,0)", Run("button Orientation")["camera.position"]);
        // Run returns true while the viewer keeps going and false once Cancel asks it to quit.
        Assert.True(viewer.Run("wait 1"));
        Assert.False(viewer.Run("button Cancel"));
    }

    [Fact]
    public void RotateSpinsItsObjectByItsVectorEachFrame() {
        // Ten waits turn the spinner to 50 degrees about z.
        Assert.Equal("(0,0,50)", Run("wait 10")["spinner.rotation"]);
    }

    [Fact]
    public void PulseBussardPulsesOnlyAVisibleBussard() {
        float[] pulsed = Numbers(Run("wait 20")["bussard"]);
        Assert.Equal(0.753f, pulsed[0], 2);
        Assert.Equal(0.664f, pulsed[1], 2);
        // Ship 0's bussard material keeps its own emission colour.
        Assert.Equal(new Color(1f, 0.5f, 0.2f), Emission(0, "Bussard"));
    }

    [Fact]
    public void PulseLightLightsOnlyAVisibleBeaconInTheLastThreeTenthsOfEachCycle() {
        // The waits add up to 99, 234, 252 and 279: the beacon is dark at the first two, red at
        // 252 and dark again at 279.
        Assert.Equal("(0,0,0,1)", Run("wait 99")["beacon"]);
        Assert.Equal("(0,0,0,1)", Run("wait 135")["beacon"]);
        Assert.Equal("(1,0,0,1)", Run("wait 18")["beacon"]);
        Assert.Equal("(0,0,0,1)", Run("wait 27")["beacon"]);
        Assert.Equal(new Color(1f, 0f, 0f), Emission(0, "Beacon"));
    }

    [Fact]
    public void TriggerAndTouchpadClickLatchWhileTheMenuButtonLastsOneFrame() {
        // Device index 2 drives the controller's Right properties here.
        ViveController controller = ViveController.Instance;
        Run("trigger right 0.5", "wait 5");
        Assert.True(controller.RightTriggerDown);
        Assert.Equal(0.5f, controller.RightTriggerAxis.x);
        Run("menu right");
        // The menu press shows only in its own frame and is gone after the next command's frame.
        Assert.True(controller.RightApplicationMenuDown);
        Run("trigger right 0");
        Assert.False(controller.RightApplicationMenuDown);
        Assert.True(controller.RightTriggerUp && !controller.RightTriggerDown);
        Assert.Equal(0f, controller.RightTriggerAxis.x);
        // The touchpad is held over two frames, so in the second frame the device no longer
        // reports a press-down; ClickDown still stays true, which shows that it latches while
        // TouchDown does not.
        for (int frame = 0; frame < 2; frame++) {
            SteamVR_Controller.Input(2).SetState(SteamVR_Controller.ButtonMask.Touchpad, new Vector2(0.5f, 0f), Vector2.zero);
            Engine.Frame();
        }
        Assert.True(controller.RightTouchpadClickDown && !controller.RightTouchpadTouchDown);
        Assert.Equal(0.5f, controller.RightTouchpadAxis.x);
        // On release the host still sends 0.5 on the touchpad, but the axis is expected to read 0
        // once the click is up.
        SteamVR_Controller.Input(2).SetState(0, new Vector2(0.5f, 0f), Vector2.zero);
        Engine.Frame();
        Assert.True(controller.RightTouchpadClickUp && !controller.RightTouchpadClickDown);
        Assert.Equal(0f, controller.RightTouchpadAxis.x);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DoViveTeleportPutsTheCameraOnTheTargetUprightUnlessToAGalleon(bool toGalleon) {
        Transform galleon = new GameObject("Galleon").transform;
        galleon.position = new Vector3(10f, 0f, 5f);
        galleon.rotation = Quaternion.Euler(0f, 30f, 0f);
        Transform target = new GameObject("Target").transform;
        target.SetParent(galleon);
        target.localPosition = new Vector3(1f, 2f, 3f);
        target.localRotation = Quaternion.Euler(20f, 40f, 0f);
        // Recentring first zeroes the camera's local pose, so the camera should then sit exactly
        // on the target.
        Run("button Orientation");
        viewer.IntroScreen.StartCoroutine(viewer.IntroScreen.DoViveTeleport(target, toGalleon));
        Run("wait 1");
        Assert.True(Vector3.Distance(target.position, Camera.main.transform.position) < 0.001f);
        Transform rig = viewer.ViveRig.transform;
        // The rig is parented to the galleon only for a galleon teleport; otherwise it has no
        // parent and is kept upright about x.
        Assert.Equal(toGalleon ? galleon : null, rig.parent);
        Assert.Equal(!toGalleon, IsLevel(rig.rotation.eulerAngles.x));
    }
}
