/*
 * Base component whose virtual SetParentSlice hook does nothing unless overridden.
 */
using UnityEngine;

public class CharacterAttachement : MonoBehaviour
{
    public virtual void SetParentSlice(CharacterSlice slice)
    {

    }
}
