// Stand-in for UnityEngine.Graphics and GL: every draw call is accepted and draws nothing;
// SetRenderTarget only makes the texture the active one, as Unity does.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Graphics
    {
        /// <summary>
        /// Unity's Blit also leaves dest as the active render target; this stub leaves
        /// RenderTexture.active unchanged.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera,
            int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera,
            int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows) { }

        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder,
            int topBorder, int bottomBorder, Color color) { }

        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
    }

    public class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void LoadIdentity() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
    }
}
