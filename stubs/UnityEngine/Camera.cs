// Stand-in for UnityEngine.Camera: keeps the values set on it and computes its projections from the
// transform (looking along +Z, viewport (0,0) at the bottom left); renders nothing.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Depth = 3 }

    [System.Flags]
    public enum DepthTextureMode { None = 0, Depth = 1 }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight == 0 ? 1f : pixelWidth / (float)pixelHeight;

        // Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
        float HalfHeight => orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight * (orthographic ? 1f : local.z);
            return new Vector3(0.5f + 0.5f * local.x / (h * aspect), 0.5f + 0.5f * local.y / h, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        // The ray starts on the near plane; the z of the point is ignored, as in Unity.
        public Ray ViewportPointToRay(Vector3 position)
        {
            float h = HalfHeight;
            Vector3 offset = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, 0f);
            Quaternion rot = transform.rotation;
            if (orthographic)
                return new Ray(transform.position + rot * (offset + new Vector3(0f, 0f, nearClipPlane)), rot * Vector3.forward);
            Vector3 dir = offset + Vector3.forward;
            return new Ray(transform.position + rot * (dir * nearClipPlane), rot * dir);
        }
    }

    public class Light : Behaviour { }
}
