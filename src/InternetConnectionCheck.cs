/*
 * Checks connectivity with chains of coroutines: it polls serverURL, and switches to polling
 * googleURL when a server request runs past its time limit, showing or hiding two waiting
 * animators along the way. Every exit path of pingServer and pingGoogle starts exactly one
 * successor coroutine before it ends, so one polling chain keeps running from Start. The two
 * methods share repeatTimer, and each resets its own timeout timer at the start of a run. A server
 * timeout moves polling to Google, and a Google success moves it back to the server.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;


public class InternetConnectionCheck : MonoBehaviour
{
    public float initializeTime = 3f;
    public float repeatTime = 3f;
    public float serverTime = 5f;
    public float googleTime = 5f;
    public string serverURL;
    public string googleURL;

    public bool isInitialized;
    public float initializeTimer;

    public float serverTimer = 0f;
    public float googleTimer = 0f;
    public float repeatTimer = 0f;
    public bool serverIsTimeout = false;
    public bool googleIsTimeOut = false;

    public int startedCoroutines;
    public int finishedCoroutines;

    public Animator serverWaitingView;
    public Animator googleWaitingView;
    public CatchView catchView;

    void Start()
    {
        StartCoroutine(pingServer(0f));
    }

    private IEnumerator pingServer(float continiousTimer)
    {
        // Each run adds one here and one to finishedCoroutines when it exits, so the difference
        // between the two counters is the number of runs still in progress.
        startedCoroutines++;

        // A zero argument means a fresh poll, so the loop below waits repeatTime seconds. A
        // non-zero argument comes from an error retry; it sets repeatTimer to repeatTime and skips
        // the wait.
        repeatTimer = continiousTimer == 0 ? 0 : repeatTime;

        while (repeatTimer < repeatTime)
        {
            repeatTimer += Time.deltaTime;
            yield return null;
        }

        // A retry carries over the time earlier failed attempts already used. For example, an
        // error after 1.2 s leaves only about 3.8 s of the 5 s serverTime budget for the next
        // attempt.
        serverTimer = continiousTimer;

        using (UnityWebRequest serverPing = UnityWebRequest.Get(serverURL))
        {
            serverPing.SendWebRequest();

            while (!serverPing.isDone)
            {
                // Once the budget is spent, the request is abandoned and the using block disposes
                // it on yield break. Polling then moves to Google, which starts with its own
                // delay.
                if (serverTimer > serverTime)
                {
                    serverIsTimeout = true;
                    // The Google waiting view is shown only while catchView is not presented.
                    googleWaitingView.SetBool("show", !catchView.IsPresented);
                    StartCoroutine(pingGoogle(0f));
                    finishedCoroutines++;
                    yield break;
                }

                serverTimer += Time.deltaTime;
                yield return null;
            }

            // An HTTP or network error retries immediately and keeps the elapsed time, so repeated
            // errors still end in the timeout branch.
            if (serverPing.isHttpError || serverPing.isNetworkError)
            {
                StartCoroutine(pingServer(serverTimer));
                finishedCoroutines++;
                yield break; // Stop coroutine because internet is failed
            }
            else
            {
                // On success, both flags and views are cleared and the server is polled again
                // after a full repeatTime delay.
                serverIsTimeout = false;
                serverWaitingView.SetBool("show", false);
                googleWaitingView.SetBool("show", false);
                StartCoroutine(pingServer(0f));
                finishedCoroutines++;
                yield break;
            }
        }
    }

    private IEnumerator pingGoogle(float continiousTimer)
    {
        startedCoroutines++;

        repeatTimer = continiousTimer == 0 ? 0 : repeatTime;

        while (repeatTimer < repeatTime)
        {
            repeatTimer += Time.deltaTime;
            yield return null;
        }

        googleTimer = continiousTimer;

        using (UnityWebRequest googlePing = UnityWebRequest.Get(googleURL))
        {
            googlePing.SendWebRequest();

            while (!googlePing.isDone)
            {
                // A Google timeout restarts Google polling from zero, so it waits repeatTime again
                // before the next request.
                if (googleTimer > googleTime)
                {
                    googleIsTimeOut = true;
                    googleWaitingView.SetBool("show", !catchView.IsPresented);
                    StartCoroutine(pingGoogle(0f));
                    finishedCoroutines++;
                    yield break;
                }

                googleTimer += Time.deltaTime;
                yield return null;
            }

            if (googlePing.isHttpError || googlePing.isNetworkError)
            {
                // An error retries Google immediately and carries the elapsed time, in the same
                // way as the server branch.
                StartCoroutine(pingGoogle(googleTimer));
                finishedCoroutines++;
                yield break; // Stop coroutine because internet is failed
            }
            else
            {
                // When Google answers, the server waiting view is shown unless catchView is
                // presented, and server polling resumes after a delay.
                googleIsTimeOut = false;
                serverWaitingView.SetBool("show", !catchView.IsPresented);
                StartCoroutine(pingServer(0f));
                finishedCoroutines++;
                yield break;
            }
        }
    }
}
