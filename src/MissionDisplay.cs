/*
 * Drives the in-game mission toast, which shows the remaining count or a wrong-world notice and,
 * after completion, a tick and a coin payout. Each LateUpdate picks a state from Mission and Game
 * (no mission, completed, dead, paused or in gameplay), and each state handler adjusts
 * cooldownTime. That countdown, as a fraction of onScreenTime, sets how far the toast is scaled
 * in. TriggerCompleted arms the completion sequence, which MissionComplete plays once no mission
 * is active any more. The lastShownToast and lastShownProgress times limit how often the toast
 * reappears during play.
 */
using UnityEngine;
using System;

public class MissionDisplay : MonoBehaviour
{
    /// <summary>
    /// While false, the next LateUpdate with an active mission rebuilds the toast text, counter and
    /// timers.
    /// </summary>
    private bool trackingMission = false;
    private bool showCompleted = false;
    /// <summary>
    /// Limits the show-or-hide decision in MissionInGame to once per life, because MissionDead and
    /// a new mission reset it.
    /// </summary>
    private bool shownAfterStep = false;

    // Toast Details
    public FontRendererExtended toastBody;

    // Counter Details
    public NumericCounter counter;
    public TranslationReference counterTranslation;
    public FontRenderer preCounter;
    public FontRenderer postCounter;
    public GameObject counterContainer;
    public FontRenderer wrongWorld;

    // Tick Details
    public Transform questTick = null;
    public float tickSize = 0.1f;
    public float tickTimeStart = 0.65f;
    public float tickTimeFull = 0.55f;

    public Color toastColour;
    public Color completedColour;

    public AudioSource toastNormalAudio;
    public AudioSource toastCompleteAudio;

    /// <summary>
    /// Compared each frame with Mission.LastMissionUpdateIndex to redraw the text only after a
    /// change; the checkpoint index remembers the update that caused the last progress toast.
    /// </summary>
    protected int lastUpdateIndex = -1;
    protected int lastUpdateCheckPointIndex = -1;
    /// <summary>
    /// Both limits are in seconds and are measured with DateTime.Now.
    /// </summary>
    public float minSecToWaitForProgress = 20;
    public float maxSecToWaitForToast = 120;

    public float onScreenTime = 2.75f;
    public float OnScreenCompleteTime = 1.5f;
    public float zoomSpeed = 0.06666667f;

    public MeshButton cancelQuest;

    /// <summary>
    /// Counts down the toast's time on screen, and its ratio to onScreenTime drives the scale curve
    /// in LateUpdate.
    /// </summary>
    private float cooldownTime = 0f;
    private float currScale = 0f;
    private float tickScale = 0f;

    private DateTime lastShownProgress;
    private DateTime lastShownToast;
    
    private bool reShowDisplay;
    private int completedReward;
    private string counterText;

    public bool IsOnScreen
    {
        get { return currScale > 0f; }
    }

    public Vector3 CoinSpawnPoint
    {
        // A point 4.3 units from the camera in the direction of the tick, where reward coins
        // appear.
        get { return MainCamera.Instance.transform.position + (questTick.position - MainCamera.Instance.transform.position).normalized * 4.3f; }
    }

    public void Awake()
    {
        // The starting colour is kept because completion recolours the body, and a new mission
        // restores it.
        toastColour = toastBody.color;
    }

    public void TriggerCompleted(int reward)
    {
        // The reward is only stored here, and MissionComplete pays it out later in the countdown.
        cooldownTime = OnScreenCompleteTime;
        counterContainer.SetActive(false);
        wrongWorld.gameObject.SetActive(false);
        showCompleted = true;
        completedReward = reward;
        tickScale = 0f;
    }

    public void LateUpdate()
    {
        if (!Mission.Instance.HasActiveMission)
        {
            // The completion animation runs only after the mission has stopped being active and
            // TriggerCompleted has set showCompleted.
            if (showCompleted)
            {
                MissionComplete();
            }
            else
            {
                MissionEmpty();
            }
        }
        else
        {
            counter.desiredValue = Mission.Instance.ActiveMission.Remaining;
            bool isValid = Mission.Instance.ActiveMission.IsWorldMatch && !Mission.Instance.ActiveMission.IsWorldExcluded;
            counterContainer.SetActive(isValid && Mission.Instance.ActiveMission.ShowProgress);
            wrongWorld.gameObject.SetActive(!isValid);

            // Rebuilds when tracking begins or when the counter's translated text has changed
            // since it was last split.
            if(!trackingMission || !counterText.Equals(counterTranslation.Translation))
            {
                toastBody.objectToInsert = Mission.Instance.ActiveMission;
                toastBody.formatProvider = Mission.FormatProvider;
                toastBody.translationKey = Mission.Instance.ActiveMission.mission.startStr;

                toastBody.color = toastColour;
                counter.Reset();

                counterText = counterTranslation.Translation;
                // The counter template is split on braces around the number slot. Three parts mean
                // text before and after it. With one side missing, a leading "0" part means the
                // slot comes first and only the text after it, if any, is shown.
                string[] counterTextSplit = counterTranslation.Translation.Split(new char[] { '{', '}' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (counterTextSplit.Length == 3)
                {
                    preCounter.SetActualText(counterTextSplit[0]);
                    preCounter.gameObject.SetActive(true);
                    postCounter.SetActualText(counterTextSplit[2]);
                    postCounter.gameObject.SetActive(true);
                }
                else if (counterTextSplit[0] != "0")
                {
                    preCounter.SetActualText(counterTextSplit[0]);
                    preCounter.gameObject.SetActive(true);
                    postCounter.SetActualText(string.Empty);
                    postCounter.gameObject.SetActive(false);
                }
                else
                {
                    preCounter.SetActualText(string.Empty);
                    preCounter.gameObject.SetActive(false);
                    postCounter.SetActualText(counterTextSplit.Length > 1 ? counterTextSplit[1] : string.Empty);
                    postCounter.gameObject.SetActive(true);
                }
                
                trackingMission = true;

                // MinValue makes the elapsed time since the last toast exceed any limit, so the
                // first gameplay step shows the toast.
                lastShownProgress = lastShownToast = DateTime.MinValue;
                lastUpdateIndex = -1;
                lastUpdateCheckPointIndex = -1;
                cooldownTime = onScreenTime;
                shownAfterStep = false;
            }

            // The text is marked for redrawing only when the mission's update index differs from
            // the one seen last frame.
            toastBody.SetDirty = !(lastUpdateIndex == Mission.Instance.LastMissionUpdateIndex);

            if (Game.Instance.HasPlayerDied)
            {
                MissionDead();
            }
            else if (Game.Instance.IsPaused)
            {
                MissionPaused();
            }
            else if (Game.Instance.IsInGameplay)
            {
                MissionInGame();
            }

            lastUpdateIndex = Mission.Instance.LastMissionUpdateIndex;
        }

        float desiredScale = 0f;
        if (Game.Instance.inGameMenuState == InGameMenuState.None)
        {
            if (Game.Instance.IsInGameplay || Game.Instance.IsPaused)
            {
                // Above a fraction of 0.2 the toast grows in as the fraction falls from 0.9 to
                // 0.8, and below it shrinks away: with onScreenTime 2.75, a cooldown of 2.2 gives
                // full scale and 0.275 gives 0.5.
                float timeFraction = cooldownTime / onScreenTime;
                desiredScale = timeFraction > 0.2f ? Mathf.InverseLerp(0.9f, 0.8f, timeFraction) : Mathf.InverseLerp(0f, 0.2f, timeFraction);
            }
        }
        // Eases the current scale toward the target instead of jumping to it.
        currScale = Utils.MoveTowards(currScale, desiredScale, zoomSpeed, 1f);
        this.transform.localScale = Game.Instance.mainButtons.GetScaleForInAmount(currScale);
    }

    private void MissionEmpty()
    {
        trackingMission = false;
        showCompleted = false;
        lastUpdateIndex = -1;
        cooldownTime = 0f;
        currScale = 0f;
        // Snaps to zero with no easing, so nothing is left on screen without a mission.
        this.transform.localScale = Vector3.zero;
    }

    private void MissionInGame()
    {
        cancelQuest.gameObject.SetActive(false);
        questTick.gameObject.SetActive(false);
        if (!shownAfterStep)
        {
            shownAfterStep = true;
            // A toast is due after 120 seconds without one, or after 20 seconds if the mission has
            // updated since the last progress toast.
            bool needsToast = (DateTime.Now - lastShownToast).TotalSeconds > maxSecToWaitForToast;
            bool needsProgress = (DateTime.Now - lastShownProgress).TotalSeconds > minSecToWaitForProgress && lastUpdateCheckPointIndex != Mission.Instance.LastMissionUpdateIndex;
            if (Game.Instance.IsChallengeLoaded)
            { 
                //Challenges don't want mission toasts
            }
            else if (needsToast || needsProgress || reShowDisplay)
            {
                lastShownToast = DateTime.Now;
                if (needsProgress || reShowDisplay)
                {
                    reShowDisplay = false;
                    lastShownProgress = DateTime.Now;
                    lastUpdateCheckPointIndex = Mission.Instance.LastMissionUpdateIndex;
                }
                // An already visible toast keeps its countdown, and the sound is played only when
                // the toast is restarted.
                if(cooldownTime <= 0f)
                {
                    cooldownTime = onScreenTime;
                    if(toastNormalAudio != null)
                    {
                        toastNormalAudio.Play();
                    }
                }
            }
        }
        // The countdown drops by Time.fixedDeltaTime on every call, whichever step the toast is
        // on.
        cooldownTime = Mathf.Max(0f, cooldownTime - Time.fixedDeltaTime);
    }

    private void MissionPaused()
    {
        cancelQuest.gameObject.SetActive(true);
        questTick.gameObject.SetActive(false);
        // A fraction of 0.8 is the edge of the full-scale band, so the toast stays fully shown
        // while paused.
        cooldownTime = onScreenTime * 0.8f;
    }

    private void MissionDead()
    {
        cancelQuest.gameObject.SetActive(false);
        questTick.gameObject.SetActive(false);
        if(cooldownTime > 0f)
        {
            // When death cuts off a toast with more than half its time left, a re-show is queued
            // for the next gameplay step, unless one was already queued: 2.0 of 2.75 seconds is
            // 0.73 and queues it. Later frames find cooldownTime at 0 and skip this.
            reShowDisplay = reShowDisplay ? false : (cooldownTime / onScreenTime) > 0.5f;
        }
        cooldownTime = 0f;
        shownAfterStep = false;
    }

    private void MissionComplete()
    {
        questTick.gameObject.SetActive(true);
        cooldownTime -= Time.fixedDeltaTime;
        // The tick grows as the fraction falls from 0.65 to 0.55, which with a 1.5 second time is
        // between 0.975 and 0.825 seconds left.
        float desiredTick = Mathf.InverseLerp(tickTimeStart, tickTimeFull, cooldownTime / OnScreenCompleteTime);

        float prev = tickScale;
        tickScale = Utils.MoveTowards(tickScale, desiredTick, zoomSpeed, 1f);

        // True only on the frame the tick first appears, so the shake, recolour and sound happen
        // once.
        if(tickScale > 0f && prev <= 0f)
        {
            MainCamera.AddCameraShake(0.02f, 0f, 0.4f, 0f);
            toastBody.color = completedColour;
            if(toastCompleteAudio != null)
            {
                toastCompleteAudio.Play();
            }
        }

        // Pays the coins once the fraction reaches 0.3, which is 0.45 seconds left with 1.5, and
        // the zeroed reward stops any repeat.
        if (cooldownTime / OnScreenCompleteTime <= 0.3f && completedReward > 0)
        {
            Game.Instance.AddCollectedCoinsMixed(completedReward, CoinSpawnPoint, Quaternion.identity, Coin.Destination.CoinCounter_MainMenu);
            completedReward = 0;
        }

        // Once time is up and the reward is paid, showCompleted turns false and the next
        // LateUpdate goes to MissionEmpty.
        showCompleted = cooldownTime > 0f || completedReward > 0;
        questTick.gameObject.SetActive(showCompleted);
        questTick.localScale = Game.Instance.mainButtons.GetScaleForInAmount(tickScale) * tickSize;
    }

    public void CancelQuest()
    {
        Mission.Instance.CancelActiveMission();
    }
}
