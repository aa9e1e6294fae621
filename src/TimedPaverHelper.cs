/*
 * Caches, on first use, the world position, local scale, mesh and material of every child under
 * the direct children named "First" and "Second". The two groups are kept as piece arrays at index
 * 0 and index 1. indexCount and GetPieces build this cache lazily and never rebuild it, so later
 * transform changes are not reflected. PlaySound plays a random wobble or collapse clip through a
 * caller-supplied AudioSource.
 */
using UnityEngine;

public class TimedPaverHelper : MonoBehaviour {
    public struct PaverPiece {
        public Vector3 position;

        public Vector3 scale;

        public Mesh mesh;

        public Material material;
    }

    public float lengthOfPaver = 1.5f;

    public AudioClip[] collapseSounds;

    public AudioClip[] wobbleSounds;

    public float soundVolume = 0.5f;

    protected PaverPiece[][] pieceList;

    public int indexCount {
        get {
            if (pieceList == null)
                MakePiecesList();
            return pieceList.Length;
        }
    }

    public PaverPiece[] GetPieces(int index) {
        if (pieceList == null)
            MakePiecesList();
        return pieceList[index];
    }

    protected void MakePiecesList() {
        GameObject[] halves = new GameObject[2]
        {
            gameObject.FindDirectChild("First"),
            gameObject.FindDirectChild("Second")
        };
        // Index 0 holds the "First" half and index 1 the "Second" half.
        pieceList = new PaverPiece[halves.Length][];
        for (int i = 0; i < halves.Length; i++) {
            pieceList[i] = new PaverPiece[halves[i].transform.childCount];
            for (int j = 0; j < halves[i].transform.childCount; j++) {
                Transform pieceTransform = halves[i].transform.GetChild(j);
                PaverPiece paverPiece = default(PaverPiece);
                // Position is taken in world space while scale is local.
                paverPiece.position = pieceTransform.position;
                paverPiece.scale = pieceTransform.localScale;
                // Every piece child needs both a MeshFilter and a MeshRenderer for these reads.
                paverPiece.mesh = pieceTransform.GetComponent<MeshFilter>().sharedMesh;
                paverPiece.material = pieceTransform.GetComponent<MeshRenderer>().sharedMaterial;
                pieceList[i][j] = paverPiece;
            }
        }
    }

    public void PlaySound(bool wobble, AudioSource source) {
        AudioClip[] clips = wobble ? wobbleSounds : collapseSounds;
        // The integer overload of Random.Range excludes its maximum, so the index falls between 0
        // and Length - 1.
        int index = Random.Range(0, clips.Length);
        // A clip whose audio data is not loaded is loaded before it is played.
        if (clips[index].loadState == AudioDataLoadState.Unloaded)
            clips[index].LoadAudioData();
        source.clip = clips[index];
        source.volume = soundVolume;
        source.Play();
    }
}
