// Stand-in for the engine (Unity 5): materials, lights, cameras, textures and audio. No renderer is
// rebuilt: Camera.Render draws nothing, so a texture read from it stays black.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine {
    public class Material : Object {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(string name) {
            this.name = name;
        }

        public bool HasProperty(string propertyName) {
            return floats.ContainsKey(propertyName) || colors.ContainsKey(propertyName);
        }

        public float GetFloat(string propertyName) { return floats.GetValueOrDefault(propertyName); }
        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public Color GetColor(string propertyName) { return colors.GetValueOrDefault(propertyName); }
        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
    }

    public class Renderer : Component {
        public Material[] materials = new Material[0];
        internal bool isVisible;
    }

    public class Light : Behaviour {
        public float range = 10f;
    }

    public class LensFlare : Behaviour {
        public float brightness;
    }

    public class Camera : Behaviour {
        public float nearClipPlane = 0.3f;
        public int cullingMask = -1;
        public float fieldOfView = 60f;
        public int pixelWidth;
        public int pixelHeight;
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera of an active object.</summary>
        public static Camera main {
            // Unity picks the first enabled camera tagged MainCamera; this stub needs no tag.
            get { return Engine.components.OfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy); }
        }

        public void Render() { }
    }

    public class RenderTexture : Object {
        public static RenderTexture active;

        /// <summary>
        /// The size and depth are ignored here, unlike Unity, where they set the texture's size.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { }
    }

    public enum TextureFormat { RGB24 }

    public class Texture2D : Object {
        private readonly int width;
        private readonly int height;
        private readonly byte[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 3];
        }

        /// <summary>Nothing is drawn into the active render texture, so the pixels stay black.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToPNG() {
            using (MemoryStream stream = new MemoryStream()) {
                new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }
    }

    public class AudioClip : Object {
        public readonly float length;

        public AudioClip(string name, float length) {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1f;
        public float maxDistance = 500f;
        private bool playing;
        private float startTime;

        /// <summary>False once a clip that does not loop has run its length.</summary>
        public bool isPlaying {
            get { return playing && clip != null && (loop || Time.timeSinceLevelLoad - startTime < clip.length); }
        }

        public void Play() {
            playing = true;
            startTime = Time.timeSinceLevelLoad;
        }

        public void Stop() {
            playing = false;
        }
    }
}
