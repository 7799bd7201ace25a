/*
 * Shows the three daily task cards, or once all three are complete, a countdown to the next server
 * day. Show sets a flag, asks UserTasksManager to set up its cards and presents the start screen;
 * the animator opens the panel only on the first task-count event after that. OnShow picks what to
 * display from the three task statuses, and Update redraws the countdown each frame.
 */
using EasyMobile;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;


public class TasksView : MonoBehaviour
{
    public UITaskProgressItem uiTask01;
    public UITaskProgressItem uiTask02;
    public UITaskProgressItem uiTask03;
    public GameObject noTasks;
    public GameObject tasks;
    public TextMeshProUGUI timer1;//Часы и минуты
    public TextMeshProUGUI timer2;//Секунды
    public float timer;
    public float timeToNextDay;
    public Animator animator;
    bool waitForTasks;
    /// <summary>
    /// Makes the first OnShow after all tasks reach status 1 still show the completed cards, with
    /// later calls showing the countdown; this class never clears it.
    /// </summary>
    bool seeCompleted;

    

    public void Show()
    {
        waitForTasks = true;
        Singleton<UserTasksManager>.Instance.SetupCards();
        Singleton<ViewsManager>.Instance.PresentView("StartScreenView"); 
    }
    public void Close()
    {
        animator.SetBool("show", false);
    }
    public void OnShow()
    {
        timer = 0;
        if (Singleton<UserTasksManager>.Instance.userTaskLow.status == 1 &&
            Singleton<UserTasksManager>.Instance.userTaskMiddle.status == 1 &&
            Singleton<UserTasksManager>.Instance.userTaskHard.status == 1)
        {
            if(!seeCompleted)
            {
                seeCompleted = true;
                noTasks.SetActive(false);
                tasks.SetActive(true);
                uiTask01.SetInfo(Singleton<UserTasksManager>.Instance.taskLow, Singleton<UserTasksManager>.Instance.userTaskLow);
                uiTask02.SetInfo(Singleton<UserTasksManager>.Instance.taskMiddle, Singleton<UserTasksManager>.Instance.userTaskMiddle);
                uiTask03.SetInfo(Singleton<UserTasksManager>.Instance.taskHard, Singleton<UserTasksManager>.Instance.userTaskHard);
            }
            else
            {
                noTasks.SetActive(true);
                tasks.SetActive(false);

                // Parses the server date with the pattern dd.MM.y HH:mm:ss and counts seconds to
                // the following midnight. A server time of 23:30:00 gives 1800 seconds, shown as
                // 00:30 and :00.
                Singleton<APIManager>.Instance.GetServerTime(response => {
                    Debug.Log("GET SERVER TIME:" + response);
                    var dateTimeNow = DateTime.Now;
                    dateTimeNow = DateTime.ParseExact(JsonUtility.FromJson<APIManager.ServerTme>(response).date, "dd.MM.y HH:mm:ss", null);
                    var endDay = dateTimeNow.AddDays(1).Date;
                    Debug.Log("NEXT DATE TIME:" + endDay.ToString("dd.MM.y HH:mm:ss"));

                    timeToNextDay = (float)(endDay - dateTimeNow).TotalSeconds;
                });
            }
        }
        else
        {
            noTasks.SetActive(false);
            tasks.SetActive(true);
            uiTask01.SetInfo(Singleton<UserTasksManager>.Instance.taskLow, Singleton<UserTasksManager>.Instance.userTaskLow);
            uiTask02.SetInfo(Singleton<UserTasksManager>.Instance.taskMiddle, Singleton<UserTasksManager>.Instance.userTaskMiddle);
            uiTask03.SetInfo(Singleton<UserTasksManager>.Instance.taskHard, Singleton<UserTasksManager>.Instance.userTaskHard);
        }
    }

    private void Update()
    {
        // Keeps counting down every frame, including while the countdown is hidden; the shown
        // time stops at zero.
        timeToNextDay -= Time.deltaTime;
        var t = TimeSpan.FromSeconds(Mathf.Max(0f, timeToNextDay));
        // Backslashes escape the colons in the custom TimeSpan format; hh shows only the hours
        // within a day, which is enough for a countdown under a day.
        timer1.text = $"{t:hh\\:mm}";
        timer2.text = $"{t:\\:ss}";
    }

    private void Awake()
    {
        // Subscribing in Awake lets count events that arrive after a Show reach this view.
        Singleton<UserTasksManager>.Instance.onTasksCount += Instance_onTasksCount;
    }

    private void Instance_onTasksCount(int tasksCount)
    {
        // Only the first count event after Show opens the panel; clearing the flag keeps later
        // counts from opening it again.
        if (!waitForTasks) { return; }
        waitForTasks = false;
        animator.SetBool("show", true);
    }
}
