/*
 * Actions are queued from any thread and invoked in Update once their ready flag is set. One
 * static lock is shared by every instance. Actions with a delay are started with it, actions that
 * opt in are paused while the time scale is not 1, and any queued action can be cancelled by its
 * group name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ExecuteOnMainThread : MonoBehaviour
{
    private List<ThreadAction> _actions = new List<ThreadAction>();

    public static object Lock = new object();

    protected void Execute(Action action, string groupName = "", float delay = 0, bool stopOnTimeScale = true)
    {
        lock (Lock)
        {
            var threadAction = new ThreadAction { Action = action, IsReady = false, StopOnTimeScale = stopOnTimeScale, GroupName = groupName };
            if (delay <= 0f)
            {
                threadAction.IsReady = true;
            }
            else
            {
                threadAction.Start(delay);
            }
            _actions.Add(threadAction);
        }
    }

    protected void CancelExecute(string groupName)
    {
        lock (Lock)
        {
            // Iterates a snapshot so that removing from the live list cannot disturb the loop's
            // indices.
            var arr = _actions.ToList();
            for (var i = 0; i < arr.Count; i++)
            {
                // Execute's default group is the empty string, so CancelExecute("") removes every
                // action queued without a group.
                if (arr[i].GroupName == (groupName))
                {
                    _actions.Remove(arr[i]);
                }
            }
        }
    }

    protected virtual void Update()
    {
        lock (Lock)
        {
            var arr = _actions.ToList();
            // Only a scale of exactly 1 resumes actions. At 0.5 or 0, for example, actions with
            // StopOnTimeScale are paused and the rest are left as they are.
            if (Time.timeScale == 1f)
            {
                for (var i = 0; i < arr.Count; i++)
                {
                    arr[i].Continue();
                }
            }
            else
            {
                for (var i = 0; i < arr.Count; i++)
                {
                    if (arr[i].StopOnTimeScale)
                    {
                        arr[i].Pause();
                    }
                }
            }
            for (var i = 0; i < arr.Count; i++)
            {
                if (arr[i].IsReady)
                {
                    // The lock is reentrant on the same thread. An action that calls Execute here
                    // adds to _actions but not to this snapshot, so the new action runs on a later
                    // Update at the earliest.
                    arr[i].Action.Invoke();
                    _actions.Remove(arr[i]);
                }
            }
        }
    }
}
