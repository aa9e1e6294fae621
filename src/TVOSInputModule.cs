/*
 * Turns touch-surface drags and remote buttons into UI navigation, submit, cancel and pause for
 * the scene's EventSystem. Each Update first makes sure a valid selection exists, searching with
 * LookForSelecable after a frame countdown. It then integrates drag or coasting velocity into
 * m_uiMovementOffset, lets AttemptMove spend whole units of that offset as move events, and stamps
 * the selection's time into the history LookForSelecable ranks by. canExecuteInDirection is
 * indexed axis * 2 + (positive ? 1 : 0), so 0 left, 1 right, 2 down, 3 up; a new touch re-allows
 * all four. ignoreHeldButtonUntilLetGo is shared by button polling and AttemptMove, so a press
 * held through a block or a move does not submit.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TVOSInputModule : BaseInputModule
{
    /// <summary>
    /// Set by ActivateModule; the static Limit methods act through it and do nothing while it is
    /// null.
    /// </summary>
    static public TVOSInputModule current;
    /// <summary>
    /// Fraction of coasting velocity kept per 1/60 s. Update uses its natural log as the decay
    /// rate, so it must lie strictly between 0 and 1; at 1 the log is zero and the coasting
    /// formulas divide by it.
    /// </summary>
    public float friction = 0.95f;
    /// <summary>
    /// Per-1/60 s factor that shrinks an axis of the offset toward zero once the coast is predicted
    /// to settle within 1.5 units, so small drags that will not reach a step fade away.
    /// </summary>
    public float restfulPullback = 0.95f;
    bool ignoreHeldButtonUntilLetGo;

    /// <summary>
    /// Drag accumulated in steps: each whole unit on an axis becomes one move event. It is not
    /// clamped here; the public getter clamps.
    /// </summary>
    Vector2 m_uiMovementOffset;
    /// <summary>
    /// Offset change per 1/60 s, set from the drag while touching and decayed by friction after
    /// release.
    /// </summary>
    Vector2 m_uiMovementVelocity;
    Vector3 previousMousePosition;

    public class PreviouslySelectedItem
    {
        public Selectable selectable;
        /// <summary>
        /// -100 matches the value GetLastSelectedAtTime returns for unknown selectables, so a new
        /// entry ranks like one never selected.
        /// </summary>
        public float lastSelectedAtTime = -100;
    };

    List<PreviouslySelectedItem> previouslySelectedItems = new List<PreviouslySelectedItem>();

    public const float selectedMoveIntoPlaceLag = 0.5f;
    public const float unselectedRevertToPlaceLag = 0.85f;
    bool[] canExecuteInDirection = new bool[4];

    bool hasBeenUsedSinceLetGo;
    bool wasTouchDown;

    public override bool IsModuleSupported()
    {
        return false;
    }

    public override void ActivateModule()
    {
        if (IsModuleSupported())
        {
            current = this;
            eventSystem.GetComponent<StandaloneInputModule>().enabled = false;
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    bool hasStarted = false;

    public PreviouslySelectedItem GetPreviouslySelectedItem(Selectable selectable, bool createIfNotThere = false)
    {
        // Entries whose Selectable was destroyed compare equal to null and are pruned during the
        // scan; --i revisits the slot the next entry shifted into. Only entries before a match get
        // pruned.
        for (int i = 0; i < previouslySelectedItems.Count; i++)
        {
            if (previouslySelectedItems[i].selectable == null)
            {
                previouslySelectedItems.RemoveAt(i);
                --i;
            }
            else if (previouslySelectedItems[i].selectable == selectable)
            {
                return previouslySelectedItems[i];
            }
        }

        // A null selectable is never recorded, so the result is null and Update's time stamp is
        // skipped.
        if (createIfNotThere && selectable != null)
        {
            PreviouslySelectedItem item = new PreviouslySelectedItem();
            item.selectable = selectable;
            previouslySelectedItems.Add(item);
            return item;
        }

        return null;
    }

    public float GetLastSelectedAtTime(Selectable selectable)
    {
        PreviouslySelectedItem item = GetPreviouslySelectedItem(selectable, false);
        if (item != null)
        {
            return item.lastSelectedAtTime;
        }

        return -100;
    }

    public bool IsValidSelectable(Selectable selectable)
    {
        return selectable != null
               && selectable.interactable
               && selectable.enabled
               && selectable.gameObject.activeInHierarchy
               && Utils.MinAbsElement(selectable.transform.lossyScale) > 0;
    }

    public Selectable activeValidSelectable
    {
        get
        {
            Selectable selectable = null;
            if (eventSystem.currentSelectedGameObject != null)
            {
                selectable = eventSystem.currentSelectedGameObject.GetComponent<Selectable>();
                // A selected object lacking a Selectable or failing IsValidSelectable reads as
                // null, which Update treats as no selection.
                if (selectable != null && !IsValidSelectable(selectable))
                {
                    selectable = null;
                }
            }

            return selectable;
        }
    }

    public override void Process()
    {
    }

    public bool IsButtonPushPressed
    {
        get
        {
            bool playTap = Input.GetKey(KeyCode.Joystick1Button14) || (Input.GetKey(KeyCode.Space) && !Input.GetKey(KeyCode.LeftShift));
            bool blocked = Game.BlockInput;
            // The getter has side effects: a press held while input is blocked is latched as
            // ignored until the button is released, so lifting the block mid-press does not count
            // as a press. AttemptMove sets the same latch after a successful move.
            if (!playTap)
            {
                ignoreHeldButtonUntilLetGo = false;
            }
            else if (blocked)
            {
                ignoreHeldButtonUntilLetGo = true;
            }

            return !ignoreHeldButtonUntilLetGo
                && !blocked
                && playTap;
        }
    }

    /// <summary>
    /// Last polled push state, changed only in Update; its falling edge is what submits.
    /// </summary>
    public bool wasButtonPushPressed { get; private set; }

    static public void LimitExtraVerticalMovement()
    {
        if (current != null)
        {
            // Indices 2 and 3 are down and up. They stay cleared until the next touch begins, when
            // Update re-allows all directions.
            current.canExecuteInDirection[2] = false;
            current.canExecuteInDirection[3] = false;
        }
    }

    static public void LimitExtraMovement()
    {
        if (current != null)
        {
            for (int i = 0; i < current.canExecuteInDirection.Length; i++)
            {
                current.canExecuteInDirection[i] = false;
            }
        }
    }

    public Vector2 uiMovementOffset
    {
        get
        {
            // Each component is clamped to [-1, 1] for readers, e.g. a raw offset of (2.3, -0.4)
            // reads as (1, -0.4).
            return Vector2.Max(Vector2.one * -1, Vector2.Min(m_uiMovementOffset, Vector2.one));
        }
    }

    public Vector2 uiMovementVelocity
    {
        get
        {
            return m_uiMovementVelocity;
        }
    }
    public int lookForSelectableTimer { get; set; }
    public void WaitAtLeastThisManyFramesBeforeAttemptingToFindSelectable(int frames)
    {
        // Max keeps a longer pending wait from being shortened by a shorter request, e.g. a
        // pending 5 and a request of 2 leaves 5.
        lookForSelectableTimer = Mathf.Max(frames, lookForSelectableTimer);
    }

    public void ClearSelection()
    {
        eventSystem.SetSelectedGameObject(null);
    }

    public void SetSelectedGameObject(GameObject go)
    {
        eventSystem.SetSelectedGameObject(go);
    }

    public GameObject LookForSelecable(Transform onlyAcceptChildrenOf = null, GameObject preferred = null)
    {
        GameObject result = null;
        float bestScore = float.MinValue;

        for (int i = 0; i < Selectable.allSelectables.Count; i++)
        {
            Selectable s = Selectable.allSelectables[i];
            // Selectables that fail the checks keep float.MinValue, which never beats the initial
            // bestScore under the strict comparison. The same holds for a valid one with
            // navigation mode None that is not preferred.
            float score = float.MinValue;
            if (IsValidSelectable(s)
                && (onlyAcceptChildrenOf == null
                    || onlyAcceptChildrenOf == s.transform
                    || s.transform.IsChildOf(onlyAcceptChildrenOf)))
            {
                if (s.navigation.mode != Navigation.Mode.None)
                {
                    // Navigable candidates score by when they were last selected (-100 if never),
                    // so the most recent one wins; ties keep the first in allSelectables order.
                    score = GetLastSelectedAtTime(s);
                }

                // StealFocusWhenEnabled or the preferred object is lifted to at least 0.1, above
                // never-selected candidates at -100.
                if (s.HasComponent<StealFocusWhenEnabled>() || preferred == s.gameObject)
                {
                    score = Mathf.Max(score, 0.1f);
                }
            }

            if (score > bestScore)
            {
                bestScore = score;
                result = s.gameObject;
            }
        }

        if (result != null)
        {
            eventSystem.SetSelectedGameObject(result);
        }
        else
        {
            // With the timer at 1, Update's decrement reaches 0 on the next frame and the search
            // runs again.
            lookForSelectableTimer = 1;
        }

        return result;
    }

    public void ClearSelectionHistoryOnChildren(Transform transform)
    {
        for (int i = 0; i < previouslySelectedItems.Count; i++)
        {
            if (previouslySelectedItems[i].selectable == null
                || previouslySelectedItems[i].selectable.transform.IsChildOf(transform))
            {
                previouslySelectedItems.RemoveAt(i);
                --i;
            }
        }
    }

    public void Update()
    {
        if (!IsModuleSupported())
        {
            return;
        }

        // Elapsed time in 60 Hz frames (2 at 30 fps), so per-frame factors like friction are
        // raised to dt. Unscaled time keeps this independent of the time scale.
        float dt = Time.unscaledDeltaTime * 60;
        float dragPower = Mathf.Log(friction);
        Vector2 dragDelta = Vector2.zero;
        bool isTouchDown = false;

        Selectable currentSelection = activeValidSelectable;
        if (currentSelection == null)
        {
            // Clearing a stale or invalid selection keeps move and submit events from going to it.
            eventSystem.SetSelectedGameObject(null);
            if (!Game.Instance.CanPause)
            {
                // The search is counted down only while the game cannot pause;
                // WaitAtLeastThisManyFramesBeforeAttemptingToFindSelectable pushes it back.
                lookForSelectableTimer--;
                if (lookForSelectableTimer <= 0)
                {
                    LookForSelecable(null, null);
                }
            }
        }
        else
        {
            lookForSelectableTimer = 0;
        }

        if (Input.touchCount > 0 && !Game.BlockInput)
        {
            // Drag is measured in fractions of the screen times 4.5, so a swipe across the full
            // width adds 4.5 to x, about four move steps.
            dragDelta = Vector2.Scale(Input.touches[0].deltaPosition, new Vector2(4.5f / Screen.width, 4.5f / Screen.height));
            isTouchDown = true;
        }

        bool blocked = Game.BlockInput;

        if (blocked)
        {
            isTouchDown = false;
        }

        if (isTouchDown)
        {
            if (!wasTouchDown)
            {
                // A new touch starts from zero offset and re-allows every direction that
                // AttemptMove or the Limit methods closed.
                m_uiMovementOffset = Vector2.zero;
                for (int i = 0; i < canExecuteInDirection.Length; i++)
                {
                    canExecuteInDirection[i] = true;
                }
            }

            m_uiMovementOffset += dragDelta;
            // Velocity is stored per 60 Hz frame, e.g. a 0.3 delta over dt = 2 gives 0.15.
            m_uiMovementVelocity = dragDelta * (1 / dt);
        }
        else
        {
            // After release the velocity decays as v·e^(k t) with k = ln(friction), and the offset
            // gains its exact integral v(e^(k dt) − 1)/k. With friction 0.95 and dt 1, that adds
            // about 0.975·v while v falls to 0.95·v.
            m_uiMovementOffset += m_uiMovementVelocity * (Mathf.Pow(Mathf.Exp(1), dragPower * dt) / dragPower - 1 / dragPower);
            m_uiMovementVelocity *= Mathf.Pow(Mathf.Exp(1), dragPower * dt);
            for (int i = 0; i < 2; i++)
            {
                // -velocity / dragPower is the distance still to coast, so this is where the
                // offset would come to rest. E.g. offset 0.4 and velocity 0.02 predict about 0.79,
                // which is within 1.5, so the offset shrinks to 0.38 this frame.
                float predictMovement = m_uiMovementOffset[i] - m_uiMovementVelocity[i] * (1 / dragPower);
                if (Utils.Abs(predictMovement) <= 1.5f)
                {
                    m_uiMovementOffset[i] *= Mathf.Pow(restfulPullback, dt);
                }
            }
        }

        // Stored before the move step, so AttemptMove's wasTouchDown test sees this frame's touch
        // state.
        wasTouchDown = isTouchDown;

        bool push = IsButtonPushPressed;
        // A submit fires on the release edge, not the press. After AttemptMove latches
        // ignoreHeldButtonUntilLetGo, the push reads false while still held, which fails the latch
        // check here. The real release then makes no further edge, so a press that caused a move
        // never submits.
        if (wasButtonPushPressed != push)
        {
            wasButtonPushPressed = push;
            if (!blocked)
            {
                if (!push && !ignoreHeldButtonUntilLetGo && eventSystem.currentSelectedGameObject != null)
                {
                    BaseEventData baseEventData = new BaseEventData(eventSystem);
                    ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, baseEventData, ExecuteEvents.submitHandler);
                }
            }
        }

        if (!blocked)
        {
            if (eventSystem.currentSelectedGameObject != null)
            {
                // The horizontal axis is tried first; the vertical is tried only when no
                // horizontal move happened this frame.
                if (!AttemptMove(0, ref m_uiMovementOffset))
                {
                    AttemptMove(1, ref m_uiMovementOffset);
                }
            }

            if (Input.GetKeyDown(KeyCode.Joystick1Button0) || Input.GetKeyDown(KeyCode.Escape))
            {
                if (eventSystem.currentSelectedGameObject != null)
                {
                    // Selections carrying a MeshButton are left out of the cancel event.
                    MeshButton mb = eventSystem.currentSelectedGameObject.GetComponent<MeshButton>();
                    if (mb == null)
                    {
                        BaseEventData baseEventData = new BaseEventData(eventSystem);
                        ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, baseEventData, ExecuteEvents.cancelHandler);
                    }
                }
            }


            if (Input.GetKeyDown(KeyCode.Joystick1Button15) || Input.GetKeyDown(KeyCode.Return))
            {
                if (Game.Instance.CanPause)
                {
                    Game.Instance.IsPaused = true;
                }
                else
                {
                    // FindObjectsOfType returns objects in no guaranteed order, so with several
                    // eligible buttons which one activates is not fixed; only one activates per
                    // press.
                    MeshButton[] buttons = MeshButton.FindObjectsOfType<MeshButton>();
                    foreach (MeshButton button in buttons)
                    {
                        if (button.canBeActivatedByPlayButton && button.interactable && button.IsInViewOfMainCamera)
                        {
                            button.ActivateFromKey();
                            break;
                        }
                    }
                }
            }
        }

        Debug.DrawLine(Vector3.up * 10, Vector3.up * 10 + new Vector3(m_uiMovementOffset.x, m_uiMovementOffset.y, 0));

        // Stamped every frame the selection is valid, so the history holds when each selectable
        // was last focused, and LookForSelecable picks the most recent.
        PreviouslySelectedItem item = GetPreviouslySelectedItem(activeValidSelectable, true);
        if (item != null)
        {
            item.lastSelectedAtTime = Game.unscaledTime;
        }
    }

    bool AttemptMove(int axis, ref Vector2 direction)
    {
        float offset = direction[axis];
        // Below one whole unit nothing happens and the offset is left as it is.
        if (Utils.Abs(offset) >= 1.0f)
        {
            AxisEventData axisEventData = new AxisEventData(eventSystem);
            axisEventData.moveVector = direction;
            axisEventData.moveDir = axis == 0 ? (offset > 0 ? MoveDirection.Right : MoveDirection.Left) : (offset > 0 ? MoveDirection.Up : MoveDirection.Down);

            // Same layout as canExecuteInDirection, e.g. axis 1 with a negative offset gives index
            // 2 (down) and opposite 3 (up).
            int index = axis * 2 + (offset > 0 ? 1 : 0);
            int oppositeIndex = axis * 2 + (offset <= 0 ? 1 : 0);
            GameObject originalGO = eventSystem.currentSelectedGameObject;

            if (canExecuteInDirection[index])
            {
                ExecuteEvents.Execute(originalGO, axisEventData, ExecuteEvents.moveHandler);
            }

            // The move counts as done when a handler used the event or the selection changed. A
            // closed direction skips the handler and so falls through.
            if (axisEventData.used || originalGO != eventSystem.currentSelectedGameObject)
            {
                ignoreHeldButtonUntilLetGo = true;
                canExecuteInDirection[oppositeIndex] = true;
                // One unit is spent per step, e.g. 2.3 becomes 1.3 and steps again next frame,
                // while the other axis is halved to damp diagonal drift. The button latch stops
                // the held push from submitting, and the reverse direction is reopened.
                direction[axis] -= Mathf.Sign(offset);
                direction[axis == 1 ? 0 : 1] *= .5f;
                return true;
            }
            else if (wasTouchDown)
            {
                // During a touch a failed direction is closed until the next touch begins, so the
                // edge is not retried every frame.
                canExecuteInDirection[index] = false;
            }

            // Clamps a failed axis to ±1, e.g. 2.3 becomes 1, so a drag against an edge does not
            // pile up offset.
            direction[axis] = Mathf.Sign(offset);
        }
        return false;
    }
}
