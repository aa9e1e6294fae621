/*
 * Once per enable, tries each frame to focus a selectable under this object through the current
 * TVOS input module, preferring initial, and stops once one is found. It waits while any local
 * scale axis is zero or while no module exists. ClearHistoryBeforeNextEnable makes the next
 * attempt first wipe the children's selection history and set initial's last-selected time to 0.1.
 */
using UnityEngine;

public class FocusChildSelectableWhenEnabled : MonoBehaviour
{
	bool hasFocusedChild;
	public GameObject initial;

    bool m_clearHistoryBeforeNextEnable;
    public void ClearHistoryBeforeNextEnable(){
        m_clearHistoryBeforeNextEnable = true;
    }

	public void OnEnable()
	{
		hasFocusedChild = false;
	}

	void Update()
	{
		if( !hasFocusedChild && TVOSInputModule.current != null && Utils.MinAbsElement(transform.localScale) > 0 )
		{
			if( TVOSInputModule.current != null )
			{
                if( m_clearHistoryBeforeNextEnable ){
                    m_clearHistoryBeforeNextEnable = false;

                    TVOSInputModule.current.ClearSelectionHistoryOnChildren(transform);

                    if( initial != null ){
                        TVOSInputModule.PreviouslySelectedItem lastSelected = TVOSInputModule.current.GetPreviouslySelectedItem(initial.GetComponent<UnityEngine.UI.Selectable>(), true);
                        if( lastSelected != null ){
                            lastSelected.lastSelectedAtTime = 0.1f;
                        }
                    }
                }
				if( TVOSInputModule.current.LookForSelecable( transform, initial ) != null )
				{
					hasFocusedChild = true;
				}
			}
		}
	}
}
