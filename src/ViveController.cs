/*
 * Polls two SteamVR tracked controllers once per frame and exposes their state as fields on the
 * static Instance, which CameraController reads. The trigger and touchpad-click Down/Up pairs are
 * latched: each stays set until the opposite event arrives. Menu, grip and touchpad-touch flags
 * are true only on the frame of their event. Axes hold readings only while the matching input is
 * active, and are zero otherwise.
 */
using UnityEngine;

class ViveController : MonoBehaviour {
    [SerializeField] internal Transform Right;
    [SerializeField] internal Transform Left;
    /// <summary>
    /// Set in Awake; if several instances exist, the last one to wake wins.
    /// </summary>
    public static ViveController Instance { get; private set; } // Singleton
    // Variables
    private SteamVR_TrackedObject ViveControllerRightTracker;
    private SteamVR_TrackedObject ViveControllerLeftTracker;
    private SteamVR_Controller.Device RightDevice;
    private SteamVR_Controller.Device LeftDevice;
    internal int LeftIndex;
    internal int RightIndex;
    internal bool RightTriggerDown;
    internal bool RightTriggerUp;
    internal bool RightApplicationMenuUp;
    internal bool RightApplicationMenuDown;
    internal bool RightGripDown;
    internal bool RightGripUp;
    internal bool RightTouchpadClickDown;
    internal bool RightTouchpadClickUp;
    internal bool RightTouchpadTouchDown;
    internal bool RightTouchpadTouchUp;
    internal Vector2 RightTouchpadAxis;
    internal Vector2 RightTriggerAxis;
    internal Vector2 LeftTouchpadAxis;
    internal Vector2 LeftTriggerAxis;
    internal bool LeftTriggerDown;
    internal bool LeftTriggerUp;
    internal bool LeftApplicationMenuUp;
    internal bool LeftApplicationMenuDown;
    internal bool LeftGripDown;
    internal bool LeftGripUp;
    internal bool LeftTouchpadClickDown;
    internal bool LeftTouchpadClickUp;
    internal bool LeftTouchpadTouchDown;
    internal bool LeftTouchpadTouchUp;

    private void Awake() {
        Instance = this;
        // Left and Right must each carry a SteamVR_TrackedObject.
        ViveControllerLeftTracker = Left.GetComponent<SteamVR_TrackedObject>();
        ViveControllerRightTracker = Right.GetComponent<SteamVR_TrackedObject>();
    }

    private void Update() {
        // Device index 0 is the headset and invalid indices are negative, so only a positive index
        // is read as a controller. A controller that is not tracked keeps its last flag values.
        if ( ( int ) ViveControllerLeftTracker.index > 0 ) {
            LeftIndex = ( int ) ViveControllerLeftTracker.index;
            LeftDevice = SteamVR_Controller.Input( LeftIndex );
            // This latches on trigger touch, not press: LeftTriggerDown stays true every frame
            // until a touch-up event.
            if ( LeftDevice.GetTouchDown( SteamVR_Controller.ButtonMask.Trigger ) ) {
                LeftTriggerDown = true;
                LeftTriggerUp = false;
            } else if ( LeftDevice.GetTouchUp( SteamVR_Controller.ButtonMask.Trigger ) ) {
                LeftTriggerDown = false;
                LeftTriggerUp = true;
            }
            // These are one-frame flags, set again on every tracked update.
            LeftApplicationMenuDown = LeftDevice.GetTouchDown( SteamVR_Controller.ButtonMask.ApplicationMenu );
            LeftApplicationMenuUp = LeftDevice.GetTouchUp( SteamVR_Controller.ButtonMask.ApplicationMenu );
            LeftGripDown = LeftDevice.GetTouchDown( SteamVR_Controller.ButtonMask.Grip );
            LeftGripUp = LeftDevice.GetTouchUp( SteamVR_Controller.ButtonMask.Grip );
            LeftTouchpadTouchDown = LeftDevice.GetTouchDown( SteamVR_Controller.ButtonMask.Touchpad );
            LeftTouchpadTouchUp = LeftDevice.GetTouchUp( SteamVR_Controller.ButtonMask.Touchpad );
            if (LeftDevice.GetPressDown( SteamVR_Controller.ButtonMask.Touchpad ) ) {
                LeftTouchpadClickDown = true;
                LeftTouchpadClickUp = false;
            } else if ( LeftDevice.GetPressUp( SteamVR_Controller.ButtonMask.Touchpad ) ) {
                LeftTouchpadClickDown = false;
                LeftTouchpadClickUp = true;
            }
            // Because the click flag is latched, the touchpad axis is read for the whole time the
            // pad stays clicked. A touch without a click gives a reading only on its first frame.
            if ( LeftTouchpadClickDown || LeftTouchpadTouchDown ) {
                LeftTouchpadAxis = LeftDevice.GetAxis( Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad );
            } else {
                LeftTouchpadAxis = Vector2.zero;
            }

            // The trigger pull amount is in x, from 0 to 1; it is zero whenever the latched
            // trigger flag is off.
            if ( LeftTriggerDown ) {
                LeftTriggerAxis = LeftDevice.GetAxis( Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger );
            } else {
                LeftTriggerAxis = Vector2.zero;
            }
        }
        // Same polling as the left controller, applied to the right one.
        if ( ( int ) ViveControllerRightTracker.index > 0 ) {
            RightIndex = ( int ) ViveControllerRightTracker.index;
            RightDevice = SteamVR_Controller.Input( RightIndex );
            if ( RightDevice.GetTouchDown( SteamVR_Controller.ButtonMask.Trigger ) ) {
                RightTriggerDown = true;
                RightTriggerUp = false;
            } else if ( RightDevice.GetTouchUp( SteamVR_Controller.ButtonMask.Trigger ) ) {
                RightTriggerDown = false;
                RightTriggerUp = true;
            }
            RightApplicationMenuDown = RightDevice.GetTouchDown( SteamVR_Controller.ButtonMask.ApplicationMenu );
            RightApplicationMenuUp = RightDevice.GetTouchUp( SteamVR_Controller.ButtonMask.ApplicationMenu );
            RightGripDown = RightDevice.GetTouchDown( SteamVR_Controller.ButtonMask.Grip );
            RightGripUp = RightDevice.GetTouchUp( SteamVR_Controller.ButtonMask.Grip );
            RightTouchpadTouchDown = RightDevice.GetTouchDown( SteamVR_Controller.ButtonMask.Touchpad );
            RightTouchpadTouchUp = RightDevice.GetTouchUp( SteamVR_Controller.ButtonMask.Touchpad );
            if ( RightDevice.GetPressDown( SteamVR_Controller.ButtonMask.Touchpad ) ) {
                RightTouchpadClickDown = true;
                RightTouchpadClickUp = false;
            } else if ( RightDevice.GetPressUp( SteamVR_Controller.ButtonMask.Touchpad ) ) {
                RightTouchpadClickDown = false;
                RightTouchpadClickUp = true;
            }
            if ( RightTouchpadClickDown || RightTouchpadTouchDown ) {
                RightTouchpadAxis = RightDevice.GetAxis( Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad );
            } else {
                RightTouchpadAxis = Vector2.zero;
            }

            if ( RightTriggerDown ) {
                RightTriggerAxis = RightDevice.GetAxis( Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger );
            } else {
                RightTriggerAxis = Vector2.zero;
            }
        }
    }
}
