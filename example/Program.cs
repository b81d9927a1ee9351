// The start: does the engine's part for the scripts in src/. It sets the scene up in code with the
// scripts' own classes, loads it, then reads one command a line from standard input, feeds the
// headset and controllers and runs frames.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Holds the objects the scene is built from, so that Run can drive the controllers and Show can
/// report the state the scripts leave behind.
/// </summary>
public class Viewer {
    /// <summary>
    /// Same order as Sounds; each name is also the CameraController field that gets that source,
    /// and index 0 is the source whose pitch and range Show prints.
    /// </summary>
    public static readonly string[] SoundNames = { "sound1701", "sound1701Bridge", "sound1701D", "sound1701DBridge", "sound1701JJ", "soundWarpFlash", "soundWarpOut" };
    /// <summary>
    /// Index 0 is left and 1 is right, the same index as in Controllers and triggers; the SteamVR
    /// device of a hand is its index plus 1.
    /// </summary>
    private static readonly string[] Hands = { "left", "right" };
    public readonly Transform Ships;
    /// <summary>
    /// Ship i and its bussard and beacon sit on layer 8 + i, so one culling mask bit shows or hides
    /// all three, and Show finds the ship on view from that bit.
    /// </summary>
    public readonly Transform[] ShipList = new Transform[8];
    public readonly Transform Stars;
    public readonly Transform Spinner;
    public readonly Transform Player;
    public readonly Transform[] Controllers = new Transform[2];
    public readonly GameObject ViveRig;
    public readonly GameObject OculusRig;
    public readonly GameObject Intro;
    public readonly IntroScreen IntroScreen;
    public readonly AudioSource[] Sounds = new AudioSource[7];
    /// <summary>
    /// Trigger values kept between commands; a value above zero holds the Trigger button down in
    /// every frame until a later trigger command sets it to 0.
    /// </summary>
    private readonly float[] triggers = new float[2];
    private readonly TextWriter output;

    /// <summary>Sets the scene up and loads it; with oculus no SteamVR runtime is present.</summary>
    public Viewer(bool oculus, string dataPath, TextWriter output) {
        this.output = output;
        // Must come first: it clears the components, coroutines, input and devices, and it resets
        // SteamVR.instance, which the next line then sets.
        Engine.NewScene();
        SteamVR.instance = oculus ? null : new SteamVR();
        UnityEngine.VR.VRDevice.isPresent = true;
        Application.dataPath = dataPath;

        Ships = new GameObject("Ships").transform;
        Ships.localPosition = new Vector3(0f, 1.6f, 0.5f);
        Ships.localRotation = Quaternion.Euler(10f, 0f, 15f);
        Ships.gameObject.AddComponent<ResetRotationSlowly>();
        // Each ship gets a light, a warp material and two pulsing parts.
        for (int i = 0; i < 8; i++) {
            ShipList[i] = Child(Ships, "Ship " + i, 8 + i);
            ShipList[i].gameObject.AddComponent<Light>();
            // The warp material's gain of 2 is what Show prints as glow for ship 0.
            Glowing(ShipList[i], "Warp " + i).SetFloat("_EmissionGain", 2f);
            Transform bussard = Child(ShipList[i], "Bussard", 8 + i);
            Glowing(bussard, "Bussard").SetColor("_EmissionColor", new Color(1f, 0.5f, 0.2f));
            bussard.gameObject.AddComponent<PulseBussard>();
            Transform beacon = Child(ShipList[i], "Beacon", 8 + i);
            Glowing(beacon, "Beacon").SetColor("_EmissionColor", new Color(1f, 0f, 0f));
            beacon.gameObject.AddComponent<PulseLight>();
        }
        // Disabled and on layer 0; Show reads its brightness through GetComponentInChildren, which
        // finds it only while Ships is active.
        Child(Ships, "Flare", 0).gameObject.AddComponent<LensFlare>().enabled = false;
        Stars = new GameObject("Stars").transform;
        Stars.gameObject.AddComponent<Stars>();
        Spinner = new GameObject("Spinner").transform;
        Spinner.gameObject.AddComponent<Rotate>();

        // ViveController comes first so that CameraController reads the controllers of this frame.
        Player = new GameObject("Player").transform;
        // The type is looked up by name in the assembly that holds CameraController.
        Component viveController = Player.gameObject.AddComponent(typeof(CameraController).Assembly.GetType("ViveController"));
        CameraController cameraController = Player.gameObject.AddComponent<CameraController>();
        for (int i = 0; i < Sounds.Length; i++) {
            Sounds[i] = Player.gameObject.AddComponent<AudioSource>();
            Sounds[i].clip = new AudioClip(SoundNames[i], 1f);
            // Only soundWarpFlash plays once; with a clip length of 1 s and a frame of 1/90 s at
            // time scale 1, it shows as stopped 90 frames after Play.
            Sounds[i].loop = SoundNames[i] != "soundWarpFlash";
            Sounds[i].maxDistance = 2f;
            // The field is found by the sound's name, so each entry of SoundNames must match a
            // CameraController field.
            Set(cameraController, SoundNames[i], Sounds[i]);
        }
        Set(cameraController, "ships", ShipList);
        Set(cameraController, "allShips", Ships);

        // Both rigs start inactive, so until one is picked no camera is active and Camera.main is
        // null.
        ViveRig = Rig("Vive");
        for (int i = 0; i < 2; i++) {
            // The controllers hang under the Vive rig and so are active only with it.
            Controllers[i] = Child(ViveRig.transform, i == 0 ? "Left" : "Right", 0);
            Controllers[i].localPosition = new Vector3(i == 0 ? -0.2f : 0.2f, 1f, 0.3f);
            // Device index i + 1 matches the SteamVR_Controller.Input(i + 1) that Frame feeds.
            Controllers[i].gameObject.AddComponent<SteamVR_TrackedObject>().index = oculus ? 0 : i + 1; // no runtime tracks nothing
            // Show reports these two children as on, off or gone.
            Child(Controllers[i], "Model", 0);
            Child(Controllers[i], "Labels", 0);
        }
        Set(viveController, "Left", Controllers[0]);
        Set(viveController, "Right", Controllers[1]);
        OculusRig = Rig("Oculus");

        Intro = Inactive("Intro");
        IntroScreen = new GameObject("Intro Screen").AddComponent<IntroScreen>();
        Set(IntroScreen, "introObject", Intro);
        Set(IntroScreen, "vivePlayer", ViveRig);
        Set(IntroScreen, "oculusPlayer", OculusRig);
        Set(IntroScreen, "viveObjects", Inactive("Vive Objects"));
        Set(IntroScreen, "oculusObjects", Inactive("Oculus Objects"));
        // Last, so every serialized field above is set before Awake; behaviours under inactive
        // objects awake only later, when SetActive makes them active.
        Engine.Load();
    }

    public static void Main(string[] args) {
        // --oculus may stand anywhere among the arguments.
        Viewer viewer = new Viewer(args.Contains("--oculus"), Path.Combine(Environment.CurrentDirectory, "Data"), Console.Out);
        string line;
        // Stops at the end of input or once a command has led to a quit.
        while ((line = Console.ReadLine()) != null && viewer.Run(line)) { }
    }

    /// <summary>Runs one command a user types; false once the viewer has quit.</summary>
    public bool Run(string line) {
        // Repeated spaces give no empty words; for "pad right 0.5" the command is pad, the hand is
        // 1 and the numbers are [0.5].
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0] : "";
        // -1 when the second word is neither left nor right, which each hand command rejects.
        int hand = words.Length > 1 ? Array.IndexOf(Hands, words[1]) : -1;
        // A word that does not parse becomes NaN, so one bad number fails numbersGiven rather than
        // throwing.
        float[] numbers = words.Skip(2).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        // True for an empty list too, so each branch also checks the count of numbers.
        bool numbersGiven = !numbers.Any(float.IsNaN);
        // A count of zero or below runs no frame.
        if (command == "wait" && words.Length == 2 && int.TryParse(words[1], out int frames)) {
            for (int i = 0; i < frames; i++) {
                Frame();
            }
        } else if (command == "trigger" && hand >= 0 && numbers.Length == 1 && numbersGiven) {
            // Held from now on: "trigger left 0" releases it.
            triggers[hand] = numbers[0];
            Frame();
        } else if (command == "menu" && hand >= 0 && words.Length == 2) {
            // The menu button is down for this one frame only.
            Frame(hand, SteamVR_Controller.ButtonMask.ApplicationMenu);
        } else if (command == "pad" && hand >= 0 && numbers.Length == 1 && numbersGiven) {
            // The number is the touchpad's x axis, given with the Touchpad button for one frame.
            Frame(hand, SteamVR_Controller.ButtonMask.Touchpad, numbers[0]);
        } else if (command == "move" && hand >= 0 && numbers.Length == 3 && numbersGiven) {
            // The position is local to the Vive rig that holds the controllers.
            Controllers[hand].localPosition = new Vector3(numbers[0], numbers[1], numbers[2]);
            Frame();
        } else if (command == "key" && words.Length == 2 && words[1] == "P") {
            // Down for one frame only, since Frame clears input at its end.
            Input.PressKey(KeyCode.P);
            Frame();
        } else if (command == "button" && words.Length == 2 && (words[1] == "Orientation" || words[1] == "Cancel")) {
            Input.PressButton(words[1]);
            Frame();
        } else if (command == "show" && words.Length == 1) {
            // Show runs no frame, so it reports the state after the last command.
            Show();
        } else {
            output.WriteLine("unknown command: " + line);
        }
        return !Application.quitRequested;
    }

    /// <summary>One frame: the held triggers, plus a button of one hand held for this frame alone.</summary>
    private void Frame(int hand = -1, ulong button = 0, float touchpadX = 0f) {
        for (int i = 0; i < 2; i++) {
            // With the left trigger at 0.7 and "menu right", the left hand holds Trigger and the
            // right holds ApplicationMenu, plus Trigger if its own value is above 0.
            ulong held = (triggers[i] > 0f ? SteamVR_Controller.ButtonMask.Trigger : 0) | (i == hand ? button : 0);
            // Every frame both hands are set, so a button given in an earlier frame is released
            // here; the trigger value goes into the x of the second vector.
            SteamVR_Controller.Input(i + 1).SetState(held, new Vector2(i == hand ? touchpadX : 0f, 0f), new Vector2(triggers[i], 0f));
        }
        Engine.Frame();
    }

    private void Show() {
        Camera camera = Camera.main;
        // The lowest i from 0 to 7 whose layer bit 8 + i is in the mask, or -1; Rig's mask sets
        // bit 9, so this gives 1 until the scripts change the mask.
        int shown = Enumerable.Range(0, 8).FirstOrDefault(i => (camera.cullingMask & 1 << (8 + i)) != 0, -1);
        // The name of whichever rig holds the main camera.
        Print("rig", camera.transform.parent.gameObject.name);
        Print("ships.position", Ships.position);
        Print("ships.scale", Ships.localScale);
        Print("ships.rotation", Ships.rotation.eulerAngles);
        Print("ships.parent", Ships.parent == null ? "none" : Ships.parent.gameObject.name);
        Print("player.position", Player.position);
        Print("camera.position", camera.transform.localPosition);
        Print("camera.near", camera.nearClipPlane);
        Print("camera.ship", shown < 0 ? "none" : shown);
        Print("stars.position", Stars.position);
        Print("stars.rotation", Stars.rotation.eulerAngles);
        for (int i = 0; i < 2; i++) {
            foreach (string part in new[] { "Model", "Labels" }) {
                // Null when the child was removed; the bool conversion below also gives gone for a
                // destroyed object.
                GameObject shownPart = Controllers[i].FindChild(part)?.gameObject;
                Print(Hands[i] + "." + part.ToLower(), shownPart ? (shownPart.activeSelf ? "on" : "off") : "gone");
            }
        }
        for (int i = 0; i < Sounds.Length; i++) {
            Print(SoundNames[i], Sounds[i].isPlaying ? "playing" : "stopped");
        }
        Print("sound1701.pitch", Sounds[0].pitch);
        Print("sound1701.maxDistance", Sounds[0].maxDistance);
        // With no ship on view, the light range, bussard and beacon print "-".
        Transform ship = shown < 0 ? null : ShipList[shown];
        Print("light.range", ship ? ship.GetComponent<Light>().range : "-");
        Print("flare.brightness", Ships.GetComponentInChildren<LensFlare>().brightness);
        // Always ship 0, whatever ship is on view.
        Print("glow", ShipList[0].GetComponent<Renderer>().materials[0].GetFloat("_EmissionGain"));
        Print("bussard", ship ? Emission(ship.FindChild("Bussard")) : "-");
        Print("beacon", ship ? Emission(ship.FindChild("Beacon")) : "-");
        Print("spinner.rotation", Spinner.rotation.eulerAngles);
        Print("fade", SteamVR_Fade.current);
        Print("intro", Intro.activeSelf ? "on" : "off");
        Print("quit", Application.quitRequested ? "yes" : "no");
    }

    private static object Emission(Transform part) {
        return part.GetComponent<Renderer>().materials[0].GetColor("_EmissionColor");
    }

    private void Print(string key, object value) {
        string text;
        if (value is float number) {
            // At most three decimals, with a dot whatever the culture.
            text = number.ToString("0.###", CultureInfo.InvariantCulture);
        } else if (value is Vector3 v) {
            text = Format(v.x, v.y, v.z);
        } else if (value is Color c) {
            text = Format(c.r, c.g, c.b, c.a);
        } else {
            text = value.ToString();
        }
        output.WriteLine(key + "=" + text);
    }

    private static string Format(params float[] values) {
        // Adding 0.0 turns a rounded -0 into 0, so (0.0004, -0.0001, 1.23456) prints as
        // "(0,0,1.235)".
        return "(" + string.Join(",", values.Select(f => (Math.Round(f, 3) + 0.0).ToString("0.###", CultureInfo.InvariantCulture))) + ")";
    }

    /// <summary>
    /// SetParent keeps the world pose, so a new child at the world origin stays there: under Ships,
    /// placed at (0, 1.6, 0.5) and tilted, the ships get a local offset and rotation that cancel
    /// the parent's.
    /// </summary>
    private static Transform Child(Transform parent, string name, int layer) {
        GameObject child = new GameObject(name);
        child.layer = layer;
        child.transform.SetParent(parent);
        return child.transform;
    }

    private static GameObject Inactive(string name) {
        GameObject inactive = new GameObject(name);
        inactive.SetActive(false);
        return inactive;
    }

    /// <summary>Gives part a renderer with one material of that name, returned to set its properties.</summary>
    private static Material Glowing(Transform part, string materialName) {
        Material material = new Material(materialName);
        part.gameObject.AddComponent<Renderer>().materials = new[] { material };
        return material;
    }

    /// <summary>A rig under the player, inactive until IntroScreen picks it, with a head camera.</summary>
    private GameObject Rig(string name) {
        Transform rig = Child(Player, name, 0);
        Camera camera = Child(rig, "Camera", 0).gameObject.AddComponent<Camera>();
        camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        // The Default layer plus layer 9, the layer of ship 1.
        camera.cullingMask = LayerMask.GetMask("Default") | 1 << 9;
        camera.pixelWidth = 640;
        camera.pixelHeight = 480;
        // Inactive, Camera.main skips this camera until the rig is picked.
        rig.gameObject.SetActive(false);
        return rig.gameObject;
    }

    /// <summary>Sets a field the way the engine sets a serialized one, whatever its access.</summary>
    private static void Set(Component component, string field, object value) {
        // A name the type lacks makes GetField return null and SetValue then throw, so the setup
        // stops there.
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
    }
}
