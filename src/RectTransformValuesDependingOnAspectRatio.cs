/*
 * Picks one entry from a serialized table according to the current aspect ratio and copies its
 * anchors, offsets and pivot onto a RectTransform. The copy runs on validation, on enable, and
 * whenever the screen-change receiver calls back. The callback is registered in Awake and removed
 * in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class RectTransformValuesDependingOnAspectRatio : MonoBehaviour
{
    public RectTransform rectTransform;

    [Serializable]
    public struct RectTransformValues
    {
        public float minAspectRatio;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 offsetMin;
        public Vector2 offsetMax;
        public Vector2 pivot;
        public Vector3 eulerAngle;
    }
    public RectTransformValues[] values;

    public ScreenChangeReciever reciever = new ScreenChangeReciever();

    public void OnValidate()
    {
        UpdateValues();
    }
    public void OnEnable()
    {
        UpdateValues();
    }
    private void Awake()
    {
        reciever.Register(UpdateValues);
    }
    private void OnDestroy()
    {
        reciever.UnRegister();
    }
    public void UpdateValues()
    {
        // Falls back to the RectTransform on the same object when none is assigned.
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }

        if (values != null && values.IsNullOrEmpty() == false && rectTransform != null)
        {
            float aspectRatio = Game.aspectRatio;

            // Expects entries sorted by ascending minAspectRatio. The chosen entry is the last one
            // below the current ratio. For example, with minima {0, 0.6, 1.2} and a ratio of 0.75,
            // entry 1 is used. If the first minimum is already at or above the ratio, entry 0 is
            // used. If no minimum reaches the ratio, the last entry is used.
            int indexToRead = 0;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].minAspectRatio >= aspectRatio)
                {
                    break;
                }
                else
                {
                    indexToRead = i;
                }
            }

            var vals = values[indexToRead];
            rectTransform.anchorMin = vals.anchorMin;
            rectTransform.anchorMax = vals.anchorMax;
            rectTransform.offsetMin = vals.offsetMin;
            rectTransform.offsetMax = vals.offsetMax;
            rectTransform.pivot = vals.pivot;
        }
    }
}
