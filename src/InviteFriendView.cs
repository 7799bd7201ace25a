/*
 * Shows and hides a panel through its animator. While playTimer is set, it counts timerToNextDay
 * down in seconds and writes the remaining time into two labels.
 */
using UnityEngine;
using TMPro;
using System;

public class InviteFriendView : MonoBehaviour
{
    bool show;
    public Animator animator;
    public TextMeshProUGUI time1;
    public TextMeshProUGUI time2;
    public double timerToNextDay;
    public bool playTimer;

    public bool IsShow
    {
        get{return show;}
        set{show = value; animator.SetBool("show", value);}
    }

    void Update()
    {
        if(playTimer)
        {
            timerToNextDay -= Time.deltaTime;
            // For example, 3725 seconds shows as "01:02" in time1 and ":05" in time2. Because "hh"
            // is the hours component, it wraps at 24 hours.
            TimeSpan t = TimeSpan.FromSeconds(timerToNextDay);
            time1.text = t.ToString(@"hh\:mm");
            time2.text = t.ToString(@"\:ss");

            time1.gameObject.SetActive(false);
            time1.gameObject.SetActive(true);
        }
    }
}
