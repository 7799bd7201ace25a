using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Checks whether the enemy is active.
/// Every in-game action of the enemy must call RaiseEnemyDidAction() to reset the timer.
/// Without actions for inactiveTime the enemy counts as not active,
/// after disconnectTime the game disconnects and the match ends as a win.
/// </summary>
public class EnemyActivityChecking : MonoBehaviour
{

    /// <summary>
    /// Static, so one raise resets the timer of every live instance.
    /// </summary>
    public static event UnityAction enemyDidAction;

    public static void RaiseEnemyDidAction()
    {
        // With no subscribers the event is null, and invoking it would throw.
        if (enemyDidAction != null)
        {
            enemyDidAction();
        }
    }

    [SerializeField]
    private bool enemyIsNotActive;

    public float inactiveTime = 1, inactiveTimer, disconnectTime = 10;

    public bool EnemyIsNotActive
    {
        get { return enemyIsNotActive; }
        private set { enemyIsNotActive = value; }
    }

    [Space]
    [Header("Animator (optional)")]
    public Animator animator;
    public string boolName;


    void Awake()
    {
        enemyDidAction += OnEnemyDidAction;
    }

    void OnDestroy()
    {
        // Removes the handler so the static event stops referencing this instance.
        enemyDidAction -= OnEnemyDidAction;
    }

    void OnEnemyDidAction()
    {
        inactiveTimer = 0;
    }

    void Disconnected()
    {
    }
    void Check()
    {

        // Time is counted only while a room has at least two players; otherwise the state resets
        // to active.
        if (PhotonNetwork.room != null && PhotonNetwork.room.PlayerCount >= 2)
        {
            inactiveTimer += Time.deltaTime;
            // With the defaults the enemy counts as inactive after 1 s without actions and is
            // disconnected after 10 s.
            EnemyIsNotActive = inactiveTimer > inactiveTime;
            if (inactiveTimer > disconnectTime)
            {
                // Reset so this branch needs another full disconnectTime before it fires again.
                inactiveTimer = 0;
                PhotonNetwork.Disconnect();
                // Marks the result as a win before the result view is presented.
                PhotonSingleton<PhotonManager>.Instance.gameResultView.forceWin = true;
                Singleton<ViewsManager>.Instance.PresentView("GameResultView");
            }
        }
        else
        {
            inactiveTimer = 0;
            EnemyIsNotActive = false;
        }

    }


    void Update()
    {
        Check();
        if (animator != null)
        {
            animator.SetBool(boolName, enemyIsNotActive);
        }
    }

}
