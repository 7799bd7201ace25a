/*
 * Fills a star mask in proportion to the player's rank in the RankManager rank table. Animate
 * requests made while the object is inactive are stored in the waiting fields and replayed by
 * OnEnable, because a coroutine can only run on an active object. Each animation grows the mask
 * from empty to (rank index + 1) / rank count over 1.25 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StarsPanel : MonoBehaviour
{
    public Image mask;
    public bool animateOnLoad;
    public AnimationCurve curve;

    /// <summary>
    /// Records an Animate call made while inactive; imWaitingWithPoints and waitingPoints tell
    /// which overload and score to replay.
    /// </summary>
    public bool imWaitingForYou = false;
    public bool imWaitingWithPoints = false;
    public bool onEnable = false;
    public int waitingPoints = 0;

    void Awake()
    {
    }

    private void Instance_LocalUserScoreLoaded(bool loaded)
    {
        Animate();
    }

    /// <summary>
    /// With no pending request, or one made without points, it animates from TotalScore. A pending
    /// request made with points replays those points. The onEnable flag forces one more TotalScore
    /// animation.
    /// </summary>
    void OnEnable()
    {
        if (imWaitingForYou)
        {
            if (imWaitingWithPoints)
            {
                Animate(waitingPoints);
            }
            else
            {
                Animate();
            }
        }
        else
        {
            Animate();
        }

        if(onEnable)
        {
            Animate();
        }
    }

    private void Start()
    {
    }

    void Update()
    {
    }

    public void Animate(int points)
    {
        if (gameObject.activeInHierarchy && gameObject.activeSelf)
        {
            // Stops any running fill so the new one restarts from empty instead of two coroutines
            // writing the mask.
            StopAllCoroutines();
            StartCoroutine(animate(points));
        }
        else
        {
            imWaitingForYou = true;
            imWaitingWithPoints = true;
            waitingPoints = points;
        }
    }

    public void Animate()
    {
        if (gameObject.activeInHierarchy && gameObject.activeSelf)
        {
            StopAllCoroutines();
            StartCoroutine(animate());
        }
        else
        {
            imWaitingForYou = true;
            imWaitingWithPoints = false;
        }
    }

    IEnumerator animate()
    {
        imWaitingForYou = false;
        float time = 0;
        float duration = 1.25f;
        // Adding one makes the lowest rank partly filled. With 4 ranks, index 0 gives 0.25 and
        // index 3 gives 1. A score in a gap gives index -1, which yields 0.
        var userRank = Singleton<RankManager>.Instance.GetUserRankIdx(Singleton<RankManager>.Instance.TotalScore) + 1;
        float f = userRank;
        var rankCount = Singleton<RankManager>.Instance.rankTable.Length;
        var targetValue = f/ rankCount;
        while (time <= duration)
        {
            float t = time / duration;
            mask.fillAmount = Mathf.Lerp(0f, targetValue, t);
            time += Time.deltaTime;
            yield return null;
        }
        // The last frame in the loop can leave t below 1, so the exact target is set after it.
        mask.fillAmount = targetValue;
    }

    IEnumerator animate(int points)
    {
        imWaitingForYou = false;
        float time = 0;
        float duration = 1.25f;
        var userRank = Singleton<RankManager>.Instance.GetUserRankIdx(points) + 1;
        float f = userRank;
        var rankCount = Singleton<RankManager>.Instance.rankTable.Length;
        var targetValue = f / rankCount;
        while (time <= duration)
        {
            float t = time / duration;
            mask.fillAmount = Mathf.Lerp(0f, targetValue, t);
            time += Time.deltaTime;
            yield return null;
        }
        mask.fillAmount = targetValue;
    }

}
