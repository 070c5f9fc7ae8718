// Stand-in for the Unity engine's rendering, resources, audio, physics and WWW, and for Cinemachine's virtual
// camera. Plain: nothing is drawn or heard; each keeps the state a player would see or hear, and what the
// scripts read back (sizes, hits, playing clips, the camera's pose) is computed from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        public readonly int width;
        public readonly int height;
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// Does nothing in this stub; in Unity, Apply uploads the pixels set so far to the graphics
        /// card.
        /// </summary>
        public void Apply() { }

        /// <summary>A texture of a PNG's size, read from its header; the pixels are not decoded.</summary>
        internal static Texture2D FromPng(byte[] bytes)
        {
            int Read(int at) => bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
            return bytes.Length >= 24 ? new Texture2D(Read(16), Read(20)) : new Texture2D(8, 8);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is ignored in this stub, whereas Unity places the sprite around it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new() { texture = texture, rect = rect, name = texture.name };
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, which reports the current window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Engine.LiveComponents<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var direction = new Vector3((2f * position.x / Screen.width - 1f) * tan * Screen.width / Screen.height,
                (2f * position.y / Screen.height - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * direction);
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new();

        /// <summary>Loads path.png from the Resources folders copied beside the program; null when absent.</summary>
        public static T Load<T>(string path) where T : Object
        {
            // In this stub only a .png under a folder named Resources is found, and always as a
            // Sprite, so another T gives null where Unity would return the asset; a missing path
            // is remembered as null too.
            if (!loaded.TryGetValue(path, out Object asset))
            {
                string file = Directory.GetDirectories(AppContext.BaseDirectory, "Resources", SearchOption.AllDirectories)
                    .Select(folder => Path.Combine(folder, path + ".png"))
                    .FirstOrDefault(File.Exists);
                if (file != null)
                {
                    Texture2D texture = Texture2D.FromPng(File.ReadAllBytes(file));
                    texture.name = Path.GetFileNameWithoutExtension(file);
                    asset = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
                loaded[path] = asset;
            }
            return asset as T;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// In this stub channels and stream are ignored and no samples exist; only the name and the
        /// length in seconds are kept.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip assignedClip;
        public float time;
        private float playAt = -1f;
        private float startedFrom;

        /// <summary>Another clip starts from zero.</summary>
        public AudioClip clip
        {
            get => assignedClip;
            set
            {
                if (value != assignedClip) time = 0;
                assignedClip = value;
            }
        }

        public void PlayDelayed(float delay)
        {
            playAt = Time.time + delay;
            startedFrom = time;
        }

        /// <summary>From the end of the delay until the rest of the clip has played.</summary>
        public bool isPlaying => clip != null && playAt >= 0 && Time.time >= playAt && Time.time < playAt + clip.length - startedFrom;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component { }

    /// <summary>A box aligned with the world axes, of size scaled by the transform, around center.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>The nearest box on the mask's layers that the ray meets within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = maxDistance;
            // Only BoxCollider is tested here, as a box aligned to the world axes whatever its
            // rotation, unlike Unity's oriented boxes; a ray starting inside a box hits it at
            // distance 0, where Unity reports no hit for that collider.
            foreach (BoxCollider box in Engine.LiveComponents<BoxCollider>().Where(b => (layerMask & (1 << b.gameObject.layer)) != 0))
            {
                Vector3 center = box.transform.TransformPoint(box.center);
                Vector3 half = Vector3.Scale(box.size, box.transform.lossyScale) / 2f;
                float near = 0f, far = float.MaxValue;
                bool missed = false;
                foreach ((float origin, float direction, float middle, float extent) in new[]
                         {
                             (ray.origin.x, ray.direction.x, center.x, Math.Abs(half.x)),
                             (ray.origin.y, ray.direction.y, center.y, Math.Abs(half.y)),
                             (ray.origin.z, ray.direction.z, center.z, Math.Abs(half.z))
                         })
                {
                    if (Math.Abs(direction) < 1e-8f)
                    {
                        missed |= origin < middle - extent || origin > middle + extent;
                        continue;
                    }
                    float t1 = (middle - extent - origin) / direction, t2 = (middle + extent - origin) / direction;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (missed || near > far || near > nearest) continue;
                nearest = near;
                hitInfo = new RaycastHit { point = ray.origin + ray.direction * near, distance = near, collider = box };
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>A real HTTP GET; yield it to wait until the download is done. Dispose stops it.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new();
        private readonly CancellationTokenSource cancel = new();
        private readonly Task<byte[]> download;

        public WWW(string url)
        {
            download = client.GetByteArrayAsync(url, cancel.Token);
        }

        public override bool keepWaiting => !download.IsCompleted;
        public string error => download.IsFaulted || download.IsCanceled ? download.Exception?.InnerException?.Message ?? "canceled" : null;
        public void Dispose() => cancel.Cancel();
        public Texture2D texture => Texture2D.FromPng(download.IsCompletedSuccessfully ? download.Result : Array.Empty<byte>());
    }
}

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    /// <summary>Each LateUpdate it takes its Follow target's rotation, sits at target + rotation × offset and drives the main camera.</summary>
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow;
        public LensSettings m_Lens = new() { FieldOfView = 60f };
        public Vector3 m_FollowOffset = new(0, 10, -10);

        private void LateUpdate()
        {
            if (Follow != null)
            {
                transform.rotation = Follow.rotation;
                transform.position = Follow.position + Follow.rotation * m_FollowOffset;
            }
            Camera camera = Camera.main;
            if (camera == null) return;
            camera.transform.position = transform.position;
            camera.transform.rotation = transform.rotation;
            camera.fieldOfView = m_Lens.FieldOfView;
        }
    }
}
