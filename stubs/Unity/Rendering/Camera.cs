// Stand-in for UnityEngine's Camera (a plain perspective or orthographic projection over Screen), Light and Gizmos: nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { SolidColor = 2 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public RenderTexture targetTexture;

        public Camera() { s_All.Add(this); }

        // The enabled camera tagged MainCamera on an active object, else the first enabled one.
        public static Camera main
        {
            get
            {
                s_All.RemoveAll(c => c == null);
                Camera first = null;
                foreach (Camera c in s_All)
                {
                    if (!c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy) continue;
                    if (c.gameObject.CompareTag("MainCamera")) return c;
                    // Falling back to the first enabled camera when none is tagged MainCamera
                    // differs from Unity, whose Camera.main gives null in that case.
                    if (first == null) first = c;
                }
                return first;
            }
        }

        float Width => targetTexture != null ? targetTexture.width : Math.Max(1, Screen.width);
        float Height => targetTexture != null ? targetTexture.height : Math.Max(1, Screen.height);
        float Aspect => Width / Height;
        float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hx, hy;
            if (orthographic) { hy = orthographicSize; hx = hy * Aspect; }
            else
            {
                float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
                hy = TanHalf * z; hx = hy * Aspect;
            }
            return new Vector3(l.x / hx * 0.5f + 0.5f, l.y / hy * 0.5f + 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Width, v.y * Height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / Width, position.y / Height, position.z);

        public Ray ScreenPointToRay(Vector3 position)
        {
            float nx = position.x / Width * 2f - 1f, ny = position.y / Height * 2f - 1f;
            Quaternion rot = transform.rotation;
            if (orthographic)
            {
                Vector3 origin = transform.position + rot * new Vector3(nx * orthographicSize * Aspect, ny * orthographicSize, 0f);
                return new Ray(origin, rot * Vector3.forward);
            }
            return new Ray(transform.position, rot * new Vector3(nx * TanHalf * Aspect, ny * TanHalf, 1f));
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Draws nothing, whereas Unity draws a wire sphere in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
