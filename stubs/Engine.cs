// Stand-in for the engine (Unity 5): the frame loop, time, input and application that src/ calls.
// Engine is the host's side of it: the example sets a scene up, loads it and runs frames.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public static class Engine {
        internal static readonly List<Component> components = new List<Component>();
        private static readonly List<IEnumerator> routines = new List<IEnumerator>();
        private static bool loaded;

        /// <summary>Empties the scene and resets time, input and devices, ready to set a scene up.</summary>
        public static void NewScene() {
            components.Clear();
            routines.Clear();
            loaded = false;
            Time.timeSinceLevelLoad = 0f;
            Input.Clear();
            Application.quitRequested = false;
            SteamVR.instance = null;
            SteamVR_Fade.Reset();
            SteamVR_Controller.devices.Clear();
        }

        /// <summary>Awakes each active behaviour in creation order.</summary>
        public static void Load() {
            loaded = true;
            AwakeActive();
        }

        internal static void AwakeActive() {
            if (!loaded) {
                return;
            }
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray()) {
                if (!behaviour.awoken && behaviour.gameObject.activeInHierarchy) {
                    behaviour.awoken = true;
                    behaviour.Send("Awake");
                }
            }
        }

        /// <summary>Runs one frame of 1/90 s: Start, Update, coroutines, visibility, end of frame.</summary>
        public static void Frame() {
            Time.timeSinceLevelLoad += Time.deltaTime;
            foreach (MonoBehaviour behaviour in Running()) {
                if (!behaviour.started) {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
            }
            foreach (MonoBehaviour behaviour in Running()) {
                behaviour.Send("Update");
            }
            Resume(wait => wait == null || wait is WaitForSeconds seconds && Time.timeSinceLevelLoad >= seconds.until);
            Camera camera = Camera.main;
            foreach (Renderer renderer in components.OfType<Renderer>().ToArray()) {
                // Only the layer of Camera.main decides visibility in this stub, unlike Unity,
                // where any camera's view of the renderer counts.
                bool isVisible = camera != null && renderer.gameObject.activeInHierarchy && (camera.cullingMask & (1 << renderer.gameObject.layer)) != 0;
                if (isVisible != renderer.isVisible) {
                    renderer.isVisible = isVisible;
                    foreach (MonoBehaviour behaviour in renderer.gameObject.components.OfType<MonoBehaviour>().ToArray()) {
                        behaviour.Send(isVisible ? "OnBecameVisible" : "OnBecameInvisible");
                    }
                }
            }
            Resume(wait => wait is WaitForEndOfFrame);
            Input.Clear();
        }

        private static MonoBehaviour[] Running() {
            return components.OfType<MonoBehaviour>().Where(b => b.enabled && b.gameObject.activeInHierarchy).ToArray();
        }

        /// <summary>Runs the routine up to its next yield and keeps it while it goes on.</summary>
        internal static void Step(IEnumerator routine) {
            if (routine.MoveNext()) {
                if (routine.Current is WaitForSeconds seconds) {
                    seconds.until = Time.timeSinceLevelLoad + seconds.seconds;
                }
                routines.Add(routine);
            }
        }

        private static void Resume(System.Func<object, bool> isDue) {
            foreach (IEnumerator routine in routines.Where(r => isDue(r.Current)).ToArray()) {
                routines.Remove(routine);
                Step(routine);
            }
        }
    }

    public static class Time {
        public static float timeScale = 1f;
        public static float timeSinceLevelLoad { get; internal set; }
        /// <summary>
        /// A fixed 1/90 s scaled by timeScale in this stub, unlike Unity, where it is the measured
        /// time of the last frame.
        /// </summary>
        public static float deltaTime { get { return timeScale / 90f; } }
    }

    public enum KeyCode { P }

    /// <summary>Keys and buttons are down in the one frame of their press.</summary>
    public static class Input {
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly HashSet<string> buttons = new HashSet<string>();

        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        /// <summary>
        /// Any name is accepted here and gives false when not pressed, unlike Unity, which throws
        /// for a button not set up in the input manager.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return buttons.Contains(buttonName); }
        public static void PressKey(KeyCode key) { keys.Add(key); }
        public static void PressButton(string buttonName) { buttons.Add(buttonName); }

        internal static void Clear() {
            keys.Clear();
            buttons.Clear();
        }
    }

    public static class Application {
        public static string dataPath;
        public static bool quitRequested { get; internal set; }

        public static void Quit() {
            // Only sets the flag that Viewer.Run returns, unlike Unity, where a built player
            // closes.
            quitRequested = true;
        }
    }

    public class WaitForSeconds {
        internal readonly float seconds;
        internal float until;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame { }
}
