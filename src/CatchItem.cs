using System.Collections;
using UnityEngine;

/// <summary>
/// A catchable character (its GameObject has a BoxCollider). A catch turns the collider off,
/// plays "catch" on the character and screw animators and glides the character toward the
/// catcher; once the screw clip's event sets transformedProceed, or after catchTime at the latest,
/// the catch counts. CatchManager's respawn turns the collider back on.
/// </summary>
public class CatchItem : MonoBehaviour
{
    public Animator m_CharacterAnimator;
    public Animator m_ScrewAnimator;
    public GameObject particles;
    public Behaviour outline;
    public GameObject board;
    public bool transformedProceed;
    public CatchPlacer _placer;

    // The catch counts after this time even when no screw clip event comes.
    private const float catchTime = 1.5f;
    private const float runTime = 4f;
    private const float flyTime = 3f;

    private Coroutine runCoroutine;

    /// <summary>
    /// Moves the character from its placer's _posA to _posB ("run", or "flyAB" when fly).
    /// </summary>
    public void StartRun(bool fly)
    {
        StopRun();

        if (_placer == null || _placer._posA == null || _placer._posB == null || !gameObject.activeInHierarchy)
        {
            return;
        }

        runCoroutine = StartCoroutine(Run(_placer._posA.position, _placer._posB.position, fly ? flyTime : runTime));
    }

    /// <summary>
    /// The player's tap.
    /// </summary>
    public void StartCatchAnimation()
    {
        if (BeginCatch())
        {
            Catching(PhotonSingleton<CatchManager>.Instance.m_CatchCameraParent, false);
        }
    }

    /// <summary>
    /// The opponent's catch (the bot, or the other player).
    /// </summary>
    public void RemoteEnemyStartCatchAnimation()
    {
        if (BeginCatch())
        {
            Catching(PhotonSingleton<CatchManager>.Instance.enemyCatchPlacer, true);
        }
    }

    /// <summary>
    /// False when the character is already being caught (its collider is off).
    /// </summary>
    private bool BeginCatch()
    {
        BoxCollider boxCollider = GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            if (!boxCollider.enabled)
            {
                return false;
            }
            boxCollider.enabled = false;
        }

        StopRun();
        transformedProceed = false;
        board.SetActive(true);

        m_CharacterAnimator.speed = 1;
        m_CharacterAnimator.Play("catch", 0, 0f);
        m_ScrewAnimator.speed = 1;
        m_ScrewAnimator.Play("catch", 0, 0f);
        return true;
    }

    private void Catching(Transform target, bool enemy)
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(WaitForCatch(target, enemy));
        }
        else
        {
            Catched(enemy);
        }
    }

    private IEnumerator WaitForCatch(Transform target, bool enemy)
    {
        Vector3 start = transform.position;
        float elapsed = 0f;

        while (!transformedProceed && elapsed < catchTime)
        {
            elapsed += Time.deltaTime;
            if (target != null)
            {
                transform.position = Vector3.Lerp(start, target.position, elapsed / catchTime);
            }
            yield return null;
        }

        Catched(enemy);
    }

    private void Catched(bool enemy)
    {
        CatchManager catchManager = PhotonSingleton<CatchManager>.Instance;

        if (enemy)
        {
            if (catchManager.onEnemyCatch != null)
            {
                catchManager.onEnemyCatch.Invoke();
            }

            // Online, the catcher's own Catch respawns the character for both players.
            if (catchManager.botBehaviour.isInitialized || PhotonNetwork.room == null)
            {
                catchManager.Reload();
            }
            return;
        }

        catchManager.CatchCount++;
        if (catchManager.onCatch != null)
        {
            catchManager.onCatch.Invoke();
        }

        // The intro tutorial drives its own two characters instead of a respawn.
        TutorialStage1 tutorial = catchManager.tutorialStage1;
        if (tutorial != null && tutorial.isOn)
        {
            if (this == tutorial.nolikComp)
            {
                tutorial.CatchNolik();
                return;
            }
            if (this == tutorial.simkaComp)
            {
                tutorial.CatchSimka();
                return;
            }
        }

        catchManager.Catch(this);
    }

    private IEnumerator Run(Vector3 from, Vector3 to, float duration)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            // A frozen character (animator speed 0) stands still.
            elapsed += Time.deltaTime * m_CharacterAnimator.speed;
            transform.position = Vector3.Lerp(from, to, elapsed / duration);
            yield return null;
        }

        runCoroutine = null;
    }

    private void StopRun()
    {
        if (runCoroutine != null)
        {
            StopCoroutine(runCoroutine);
            runCoroutine = null;
        }
    }
}
