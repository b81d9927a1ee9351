// Stand-in for the engine's VR module (Unity 5, UnityEngine.VR): no headset runtime is rebuilt; the
// host says whether a headset is present.
namespace UnityEngine.VR {
    public static class InputTracking {
        /// <summary>The tracking origin moves to the head: the main camera's local pose becomes zero.</summary>
        public static void Recenter() {
            Camera camera = Camera.main;
            if (camera != null) {
                camera.transform.localPosition = Vector3.zero;
                camera.transform.localRotation = Quaternion.identity;
            }
        }
    }

    public static class VRSettings {
        public static float renderScale = 1f;
        public static bool showDeviceView = true;
    }

    public static class VRDevice {
        public static bool isPresent;
    }
}
