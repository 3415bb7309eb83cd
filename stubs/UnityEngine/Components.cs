// Stand-in for UnityEngine's colours, rendering, audio, camera, animation and asset types (values held, nothing drawn or played).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new(0, 0, 0, 1);
        public static Color blue => new(0, 0, 1, 1);
        public static Color cyan => new(0, 1, 1, 1);
        public static Color gray => new(0.5f, 0.5f, 0.5f, 1);
        public static Color grey => gray;
        public static Color green => new(0, 1, 0, 1);
        public static Color magenta => new(1, 0, 1, 1);
        public static Color red => new(1, 0, 0, 1);
        public static Color white => new(1, 1, 1, 1);
        public static Color yellow => new(1, 0.92156863f, 0.015686275f, 1);
        public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    [Serializable]
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class ColorUtility
    {
        private static int Byte(float f) => (int)MathF.Round(Mathf.Clamp(f, 0, 1) * 255);

        public static string ToHtmlStringRGBA(Color color) => $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}{Byte(color.a):X2}";
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public class TextAsset : Object
    {
        private readonly string _text;

        public TextAsset(string text) => _text = text;

        public string text => _text;
    }

    public class Renderer : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        [SerializeField] internal Material m_Material;
        [SerializeField] internal int m_SortingOrder;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public Material sharedMaterial
        {
            get => m_Material;
            set => m_Material = value;
        }

        public Material material
        {
            // This returns the shared material itself; Unity first gives this renderer its own
            // copy.
            get => m_Material ??= new Material();
            set => m_Material = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class Canvas : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        public string CurrentState { get; private set; }

        public void Play(string stateName) => CurrentState = stateName;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        /// <summary>The clip last played once, with its volume (the stand-in plays no sound).</summary>
        public AudioClip LastOneShot { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop; in Unity it turns false when the clip ends.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale) => LastOneShot = clip;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect = 16f / 9f;

        public static Camera main
        {
            get
            {
                foreach (var c in Engine.Live<Camera>())
                    if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = transform.position;
            // This works for an orthographic, unrotated camera only, unlike Unity. With size 5 and
            // aspect 16/9, a point 8.89 to the right of the camera maps to 1.
            return new Vector3((position.x - p.x) / (2 * orthographicSize * aspect) + 0.5f,
                (position.y - p.y) / (2 * orthographicSize) + 0.5f, position.z - p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(p.x + (position.x - 0.5f) * 2 * orthographicSize * aspect,
                p.y + (position.y - 0.5f) * 2 * orthographicSize, p.z + position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new(position.x / Screen.width, position.y / Screen.height, position.z);
    }

    public class WWW
    {
        /// <summary>Reads a local file (a path or a file:// address); there is no network.</summary>
        public WWW(string url)
        {
            var path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            try
            {
                text = System.IO.File.ReadAllText(path);
            }
            catch (Exception e)
            {
                error = e.Message;
                text = "";
            }
        }

        public string text { get; }
        public string error { get; }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Art and sound are not shipped: every load gives a blank placeholder of the asked type.</summary>
        public static T Load<T>(string path) where T : Object
        {
            // This never gives null, unlike Unity, which gives null for a path with no asset.
            var asset = (T)System.Activator.CreateInstance(typeof(T), true);
            asset.name = path;
            return asset;
        }
    }
}
