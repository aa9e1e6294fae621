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

    /// <summary>
    /// Built lazily from the "First" and "Second" children; the outer index is 0 or 1.
    /// </summary>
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
        GameObject[] array = new GameObject[2]
        {
            gameObject.FindDirectChild("First"),
            gameObject.FindDirectChild("Second")
        };
        pieceList = new PaverPiece[array.Length][];
        for (int i = 0; i < array.Length; i++) {
            pieceList[i] = new PaverPiece[array[i].transform.childCount];
            for (int j = 0; j < array[i].transform.childCount; j++) {
                Transform transform = array[i].transform.GetChild(j);
                PaverPiece paverPiece = default(PaverPiece);
                // Stores world position but local scale.
                paverPiece.position = transform.position;
                paverPiece.scale = transform.localScale;
                paverPiece.mesh = transform.GetComponent<MeshFilter>().sharedMesh;
                paverPiece.material = transform.GetComponent<MeshRenderer>().sharedMaterial;
                PaverPiece paverPiece2 = paverPiece;
                pieceList[i][j] = paverPiece2;
            }
        }
    }

    /// <summary>
    /// The chosen array must be non-empty, or the index below is out of range.
    /// </summary>
    public void PlaySound(bool wobble, AudioSource source) {
        AudioClip[] array = wobble ? wobbleSounds : collapseSounds;
        int num = Random.Range(0, array.Length);
        // Loads the clip data first when it is still unloaded.
        if (array[num].loadState == AudioDataLoadState.Unloaded)
            array[num].LoadAudioData();
        source.clip = array[num];
        source.volume = soundVolume;
        source.Play();
    }
}
