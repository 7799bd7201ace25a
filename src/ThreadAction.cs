using UnityEngine;

/// <summary>
/// An action queued by ExecuteOnMainThread. Start(delay) sets IsReady once the delay has passed;
/// Pause and Continue freeze and resume that countdown and may be called every frame.
/// </summary>
public class ThreadAction
{
    public System.Action Action;
    public bool IsReady;
    public bool StopOnTimeScale;
    public string GroupName;

    private float remaining;
    private float lastTime;
    private bool running;

    public void Start(float delay)
    {
        remaining = delay;
        lastTime = Time.time;
        running = true;
        IsReady = remaining <= 0f;
    }

    public void Continue()
    {
        Tick();
        running = true;
    }

    public void Pause()
    {
        Tick();
        running = false;
    }

    // Counts the time passed since the last call, only while running.
    private void Tick()
    {
        float now = Time.time;
        if (running && !IsReady)
        {
            remaining -= now - lastTime;
            if (remaining <= 0f)
            {
                IsReady = true;
            }
        }
        lastTime = now;
    }
}
