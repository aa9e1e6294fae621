using UnityEngine;

/// <summary>
/// Builds the web an obstacle lays over a crack.
/// </summary>
public static class WebBuilder
{
	// Half the web's width across the street and half its depth along it.
	const float HalfWidth = 0.25f;
	const float HalfDepth = 0.1f;
	// Where the feet meet the web: the right foot on +x, as ObstacleObject's solePos.x test reads.
	const float FootX = 0.1f;

	/// <summary>
	/// Returns the web object under parent, with the bones ObstacleObject looks up: "Base" (shaken
	/// when a foot lands), "FootR" and "FootL" (pulled up with a stuck foot).
	/// </summary>
	public static GameObject CreateWeb(Transform parent)
	{
		var web = new GameObject("Web");
		web.transform.SetParent(parent, false);

		var baseBone = Bone(web.transform, "Base", Vector3.zero);
		// A flat sheet over the hole, two triangles, drawn with the web material.
		var mesh = new Mesh();
		mesh.vertices = new[] { new Vector3(-HalfWidth, 0f, -HalfDepth), new Vector3(HalfWidth, 0f, -HalfDepth), new Vector3(HalfWidth, 0f, HalfDepth), new Vector3(-HalfWidth, 0f, HalfDepth) };
		mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
		baseBone.AddComponent<MeshFilter>().sharedMesh = mesh;
		baseBone.AddComponent<MeshRenderer>().sharedMaterial = GlobalReferences.Instance.webMaterial;

		Bone(web.transform, "FootR", new Vector3(FootX, 0f, 0f));
		Bone(web.transform, "FootL", new Vector3(-FootX, 0f, 0f));
		return web;
	}

	static GameObject Bone(Transform web, string name, Vector3 localPosition)
	{
		var bone = new GameObject(name);
		bone.transform.SetParent(web, false);
		bone.transform.localPosition = localPosition;
		return bone;
	}
}
