// Stand-in for the prize machine's animator controller and clips, which the engine would play: it
// follows the triggers the machine sets and, a second into each clip, makes the call the clip's
// event makes, while setting the values the clip animates (camera blends, the launcher objects,
// the prize and coin flags, the result panel).
using UnityEngine;

public class LauncherAnimation : MonoBehaviour
{
    public GameObject resultCanvas;

    CharacterLauncherMachine machine;
    Animator animator;
    string seenTrigger;
    string clip;
    float clipTime;
    bool eventDone;

    void Awake()
    {
        machine = GetComponent<CharacterLauncherMachine>();
        animator = GetComponent<Animator>();
    }

    // The controller starts again from its idle state each time the machine is woken.
    void OnEnable()
    {
        seenTrigger = animator.lastTrigger;
        clip = null;
        machine.spawnUnlockedSlice = machine.spawnCoinRewards = false;
        resultCanvas.SetActive(false);
    }

    void Update()
    {
        if (animator.lastTrigger != seenTrigger)
        {
            seenTrigger = clip = animator.lastTrigger;
            clipTime = 0f;
            eventDone = false;
        }
        clipTime += Time.deltaTime;
        bool eventNow = !eventDone && clipTime >= 1f;
        eventDone |= eventNow;
        switch (clip)
        {
            case "StartLaunch": // the camera goes to the wheel, which is then spun
                machine.animatedAmountToAnimatableCamera = Mathf.Clamp01(clipTime);
                machine.launcherObjects.gameObject.SetActive(true);
                if (eventNow) machine.StartLaunch();
                break;
            case "LauncherSelected":
            case "GoodLauncherSelected": // the wedge shows, then the player is launched and followed
                if (eventNow) machine.HitPlayer();
                machine.animatedAmountToGroundedCamera = Mathf.Clamp01(clipTime - 1f);
                break;
            case "OpenCapsule": // the capsule opens on the prize and the result shows
                machine.spawnUnlockedSlice = machine.spawnCoinRewards = true;
                machine.animatedAmountToFinalCamera = Mathf.Clamp01(clipTime);
                resultCanvas.SetActive(true);
                if (eventNow)
                {
                    machine.PlayOpenCapsuleSound();
                    machine.LaunchFinished();
                }
                break;
        }
    }
}
