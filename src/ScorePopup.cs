/*
 * Animates a score pop-up that scales, rises and flies toward the score counter along three
 * curves. It adds its worth to the score at most once per StartPopup. The worth is awarded when
 * the fly-in curve reaches 1, when the scale curve's last key time is passed, or when the player
 * dies. The pop-up then destroys itself at the end or on death. StartPopup must run first to set
 * the worth, the start position and the clock.
 */
using UnityEngine;

public class ScorePopup : MonoBehaviour
{
    public AnimationCurve scaleCurve;
    public AnimationCurve heightCurve;
    public AnimationCurve moveTowardsScoreCurve;

    public float timeScale = 1f;
    public float heightScale = 5f;

    [HideInInspector] public Vector3 startPos, startScale;
    [HideInInspector] public float currentTime;


    /// <summary>
    /// The last key of the scale curve sets the lifetime. An empty curve gives 0, so the pop-up
    /// ends on the first update with a positive time step.
    /// </summary>
    public float GetEndTimeScale()
    {
        if (scaleCurve.keys.Length > 0)
        {
            return scaleCurve.keys[scaleCurve.keys.Length - 1].time;
        }
        return 0f;
    }

    bool hasAwardedPoints;

    int worth;

    public void StartPopup(Vector3 pos, int _worth)
    {
        worth = _worth;
        currentTime = 0f;
        hasAwardedPoints = false;
        startPos = transform.position = pos;
        startScale = Vector3.one;
        UpdatePosition(0f);
    }

    void Award()
    {
        if (hasAwardedPoints == false)
        {
            Score.Instance.score += worth;
            hasAwardedPoints = true;
        }
    }
 
	void Update()
	{
        UpdatePosition(Game.unscaledDeltaTime);
	}

    void UpdatePosition(float dt)
    {
        if (Game.Instance.HasPlayerDied)
        {
            Award();
            Utils.DestroyObject(gameObject);
            return;
        }

        // Advances on unscaled time, so time scale changes do not stretch it, while timeScale
        // speeds up all three curves.
        currentTime += dt * timeScale;
        
        transform.localScale = startScale * scaleCurve.Evaluate(currentTime);
        Vector3 finalPos = startPos + Vector3.up * heightScale * heightCurve.Evaluate(currentTime);

        float moveTowardsAmount = moveTowardsScoreCurve.Evaluate(currentTime);
        // Blends toward the counter's current position every frame, so the pop-up follows the
        // counter if it moves.
        finalPos = Vector3.Lerp(finalPos, Score.Instance.transform.position, moveTowardsAmount);
        transform.position = finalPos;

        if (moveTowardsAmount >= 1f)
        {
            Award();
        }

        if (currentTime > GetEndTimeScale())
        {
            Award();
            Utils.DestroyObject(gameObject);
        }
    }
}
