/*
 * Wraps Graphics.DrawMesh so that draw calls can either render normally or be turned into
 * persistent scene objects. Every DrawMesh overload fills in defaults and funnels into
 * DrawMesh_Internal. While capture is on, each call builds a GameObject with a MeshFilter and
 * MeshRenderer under a "meshes" child of a root object instead of drawing. LateUpdate, when
 * invoked during capture, snapshots the live particles of mesh-mode particle systems under a
 * "particles" child. Turning CaptureFlag on first clears earlier captures. Turning it off only
 * stops capturing and leaves the captured objects in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public static class SceneRender
{
    /// <summary>
    /// Changed only through CaptureFlag, which does the clearing before capture starts.
    /// </summary>
    static bool captureMeshes = false;
    public static bool CaptureFlag
    {
        set
        {
            // Each child is detached before being destroyed, so childCount drops on every pass.
            // Without the detach, the loop would keep finding the same child at index 0.
            if (value)
            {
                while (MeshRoot.transform.childCount > 0)
                {
                    var child = MeshRoot.transform.GetChild(0);
                    child.parent = null;
                    child.gameObject.DestroyObject();
                }

                while (ParticleRoot.transform.childCount > 0)
                {
                    var child = ParticleRoot.transform.GetChild(0);
                    child.parent = null;
                    child.gameObject.DestroyObject();
                }

                // These are the per-renderer material instances created during capture. They are
                // not children of the root, so they are destroyed here explicitly.
                foreach (var material in capturedMaterials)
                {
                    Object.Destroy(material);
                }
                capturedMaterials.Clear();
            }
            captureMeshes = value;
        }
    }

    /// <summary>
    /// Holds the material instances made when a property block was passed during capture.
    /// </summary>
    static List<Material> capturedMaterials = new List<Material>();

    static GameObject rootCaptureObject;
    static GameObject Root
    {
        get
        {
            // Created lazily on first use, and again once destroyed. The "meshes" and "particles"
            // children are found again by name on every access, and recreated if they are gone.
            if (rootCaptureObject == null)
            {
                rootCaptureObject = new GameObject("rootCapture");
            }
            return rootCaptureObject;
        }
    }
    static GameObject MeshRoot
    {
        get
        {
            var found = Root.FindDirectChild("meshes");
            if (found == null)
            {
                found = new GameObject("meshes");
                found.transform.parent = Root.transform;
            }
            return found;
        }
    }
    static GameObject ParticleRoot
    {
        get
        {
            var found = Root.FindDirectChild("particles");
            if (found == null)
            {
                found = new GameObject("particles");
                found.transform.parent = Root.transform;
            }
            return found;
        }
    }

    /// <summary>
    /// Uses unit scale, a null camera, submesh 0, shadows cast and shadows received.
    /// Graphics.DrawMesh with a null camera draws in all cameras.
    /// </summary>
    public static void DrawMesh(
        Mesh mesh,
        Vector3 position,
        Quaternion rotation,
        Material material,
        int layer)
    {
        DrawMesh_Internal(mesh, Matrix4x4.TRS(position, rotation, Vector3.one), material, layer, null, 0, null, ShadowCastingMode.On, true);
    }

    public static void DrawMesh(
        Mesh mesh,
        Matrix4x4 matrix,
        Material material,
        int layer,
        Camera camera,
        int submeshIndex)
    {
        DrawMesh_Internal(mesh, matrix, material, layer, camera, submeshIndex, null, ShadowCastingMode.On, true);
    }

    public static void DrawMesh(
        Mesh mesh,
        Matrix4x4 matrix,
        Material material,
        int layer,
        Camera camera,
        int submeshIndex,
        MaterialPropertyBlock properties)
    {
        DrawMesh_Internal(mesh, matrix, material, layer, camera, submeshIndex, properties, ShadowCastingMode.On, true);
    }

    public static void DrawMesh(
        Mesh mesh,
        Matrix4x4 matrix,
        Material material,
        int layer,
        Camera camera,
        int submeshIndex,
        MaterialPropertyBlock properties,
        bool castShadows)
    {
        // The bool overloads map to ShadowCastingMode On or Off. The overload that takes
        // ShadowCastingMode directly allows the other modes.
        DrawMesh_Internal(mesh, matrix, material, layer, camera, submeshIndex, properties, castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off, true);
    }

    public static void DrawMesh(
        Mesh mesh,
        Matrix4x4 matrix,
        Material material,
        int layer,
        Camera camera,
        int submeshIndex,
        MaterialPropertyBlock properties,
        bool castShadows,
        bool receiveShadows)
    {
        DrawMesh_Internal(mesh, matrix, material, layer, camera, submeshIndex, properties, castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off, receiveShadows);
    }

    public static void DrawMesh(
        Mesh mesh,
        Matrix4x4 matrix,
        Material material,
        int layer,
        Camera camera,
        int submeshIndex,
        MaterialPropertyBlock properties,
        ShadowCastingMode castShadows,
        bool receiveShadows)
    {
		DrawMesh_Internal(mesh, matrix, material, layer, camera, submeshIndex, properties, castShadows, receiveShadows);
	}

    public static void DrawMesh(
        Mesh mesh,
        Vector3 position,
        Quaternion rotation,
        Material material,
        int layer,
        Camera camera,
        int submeshIndex,
        MaterialPropertyBlock properties,
        bool castShadows,
        bool receiveShadows)
    {
        DrawMesh_Internal(mesh, Matrix4x4.TRS(position, rotation, Vector3.one), material, layer, camera, submeshIndex, properties, castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off, receiveShadows);
    }

    /// <summary>
    /// In capture mode only the mesh, the matrix, the material and the colour and texture of the
    /// property block are used. Layer, camera, submesh index and shadow settings only affect the
    /// live Graphics.DrawMesh path.
    /// </summary>
    private static void DrawMesh_Internal(
        Mesh mesh,
        Matrix4x4 matrix,
        Material material,
        int layer,
        Camera camera,
        int submeshIndex,
        MaterialPropertyBlock properties,
        ShadowCastingMode castShadows,
        bool receiveShadows)
    {
        if (captureMeshes)
        {
            // The name is numbered from the current child count before this object is parented.
            // With two captures already present, the new one is named "mesh3".
            GameObject go = new GameObject("mesh" + (MeshRoot.transform.childCount + 1));
            MeshFilter meshFilter = go.GetOrCreateComponent<MeshFilter>();
            meshFilter.sharedMesh = mesh;
            // The transform is set while the object has no parent, so the matrix is its world
            // placement. Assigning the parent later keeps that world pose.
            go.transform.SetLocalTransformMatrix(matrix);
            MeshRenderer renderer = go.GetOrCreateComponent<MeshRenderer>();
            renderer.sharedMaterial = material;

            // The material property block is not carried over to the captured object. Only _Color
            // and _MainTex are copied onto a per-renderer material instance, and the colour hex is
            // added to its name so tinted copies can be told apart. A block that sets no colour
            // reads it as zero: the material keeps its own then. The instances are destroyed with
            // the next capture's clearing.
            if (properties != null)
            {
                capturedMaterials.Add(renderer.material);
                Color color = properties.GetVector("_Color");
                if (color != Color.clear)
                {
                    renderer.material.SetColor("_Color", color);
                    renderer.material.name += "_color_" + color.ToRGBHex();
                }
                if (properties.GetTexture("_MainTex") != null)
                {
                    renderer.material.SetTexture("_MainTex", properties.GetTexture("_MainTex"));
                }
            }

            go.transform.parent = MeshRoot.transform;
        }
        else
        {
            Graphics.DrawMesh(mesh, matrix, material, layer, camera, submeshIndex, properties, castShadows, receiveShadows);
        }
    }

    /// <summary>
    /// The class is static, so Unity does not call this itself. It does work only when invoked
    /// while capture is on, and it adds one snapshot per call.
    /// </summary>
    public static void LateUpdate()
    {
        if (captureMeshes)
        {
            // Scans the scene for active particle systems. Only alive systems using Mesh render
            // mode are captured, and the other render modes are skipped.
            ParticleSystem[] systems = Object.FindObjectsOfType<ParticleSystem>();
            for (int i = 0; i < systems.Length; i += 1)
            {
                if (systems[i].IsAlive())
                {
                    ParticleSystemRenderer rendererParent = systems[i].GetComponent<ParticleSystemRenderer>();
                    if (rendererParent.renderMode == ParticleSystemRenderMode.Mesh)
                    {
                        // Produces names such as "particle3 (systemName)". The number comes from
                        // the particle root's child count before this object is added.
                        GameObject psGameObject = new GameObject(string.Format("particle{0} ({1})", ParticleRoot.transform.childCount + 1, systems[i].name));
                        psGameObject.transform.SetLocalTransformMatrix(systems[i].transform.localToWorldMatrix);

                        // The buffer is sized to maxParticles. GetParticles returns how many live
                        // particles it filled, and only those are walked.
                        var particles = new ParticleSystem.Particle[systems[i].maxParticles];
                        int numAlive = systems[i].GetParticles(particles);
                        for (int j = 0; j < numAlive; j += 1)
                        {
                            GameObject particleGo = new GameObject("p" + j);
                            Matrix4x4 particleMatrix =
                                Matrix4x4.TRS(particles[j].position, Quaternion.Euler(particles[j].rotation3D), particles[j].GetCurrentSize3D(systems[i]));

                            // Local-space particle positions are converted to world space with the
                            // system's matrix. World-space ones are used as is, so every particle
                            // object ends up with a world placement before parenting.
                            if(systems[i].simulationSpace == ParticleSystemSimulationSpace.Local)
                            {
                                particleMatrix = systems[i].transform.localToWorldMatrix * particleMatrix;
                            }

                            particleGo.transform.SetLocalTransformMatrix(particleMatrix);
                            MeshFilter meshFilter = particleGo.GetOrCreateComponent<MeshFilter>();
                            meshFilter.sharedMesh = rendererParent.mesh;
                            MeshRenderer renderer = particleGo.GetOrCreateComponent<MeshRenderer>();
                            // The material is looked up by the particle's current colour, not
                            // taken from the particle renderer.
                            renderer.sharedMaterial = GlobalReferences.Instance.GetMaterialForColor(particles[j].GetCurrentColor(systems[i]));

                            particleGo.transform.parent = psGameObject.transform;
                        }

                        psGameObject.transform.parent = ParticleRoot.transform;
                    }
                }
            }
        }
    }
}
