// Stand-in for the SteamVR plug-in: no device runtime is rebuilt. The host says whether a runtime is
// present and gives each controller its buttons and axes every frame.
using System.Collections.Generic;
using UnityEngine;

public class SteamVR {
    /// <summary>Null when no runtime is present.</summary>
    public static SteamVR instance;
    public static bool enabled = true;
}

/// <summary>The colour laid over the headset's view, moving to a new colour over a time.</summary>
public static class SteamVR_Fade {
    private static Color from;
    private static Color to;
    private static float startTime;
    private static float duration;

    public static Color current {
        get { return duration <= 0f ? to : Color.Lerp(from, to, (Time.timeSinceLevelLoad - startTime) / duration); }
    }

    /// <summary>Only a runtime draws the overlay: with none this does nothing.</summary>
    public static void View(Color newColor, float seconds) {
        if (SteamVR.instance == null) {
            return;
        }
        from = current;
        to = newColor;
        startTime = Time.timeSinceLevelLoad;
        duration = seconds;
    }

    internal static void Reset() {
        to = Color.clear;
        duration = 0f;
    }
}

public class SteamVR_TrackedObject : MonoBehaviour {
    /// <summary>The device index; 0 while the object is not tracked.</summary>
    public int index;
}

public static class SteamVR_Controller {
    internal static readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();

    public static class ButtonMask {
        public const ulong Trigger = 1;
        public const ulong ApplicationMenu = 2;
        public const ulong Grip = 4;
        public const ulong Touchpad = 8;
    }

    public static Device Input(int deviceIndex) {
        if (!devices.TryGetValue(deviceIndex, out Device device)) {
            device = devices[deviceIndex] = new Device();
        }
        return device;
    }

    /// <summary>Holds the state that the host gave it this frame and the frame before: a button held
    /// counts as touched and pressed, Down is held now and not then, Up the reverse.</summary>
    public class Device {
        private ulong held;
        private ulong heldBefore;
        private Vector2 touchpadAxis;
        private Vector2 triggerAxis;

        public void SetState(ulong buttons, Vector2 touchpad, Vector2 trigger) {
            heldBefore = held;
            held = buttons;
            touchpadAxis = touchpad;
            triggerAxis = trigger;
        }

        public bool GetTouchDown(ulong buttonMask) { return (held & ~heldBefore & buttonMask) != 0; }
        public bool GetTouchUp(ulong buttonMask) { return (heldBefore & ~held & buttonMask) != 0; }
        public bool GetPressDown(ulong buttonMask) { return GetTouchDown(buttonMask); }
        public bool GetPressUp(ulong buttonMask) { return GetTouchUp(buttonMask); }

        public Vector2 GetAxis(Valve.VR.EVRButtonId buttonId) {
            return buttonId == Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad ? touchpadAxis : triggerAxis;
        }
    }
}

namespace Valve.VR {
    public enum EVRButtonId { k_EButton_SteamVR_Touchpad, k_EButton_SteamVR_Trigger }
}
