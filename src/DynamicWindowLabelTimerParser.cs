/*
 * Counts down a duration parsed from a child label and rewrites the label every frame with the
 * remaining time between the parsed prefix and suffix. Start removes the component if parsing
 * fails. The countdown pauses while there is no player and stops once it reaches zero.
 */
using System;
using UnityEngine;

class DynamicWindowLabelTimerParser : MonoBehaviour {
  private UILabel labelComp;
  private string prefixStr;
  private string postfixStr;
  private TimeSpan durationTimeSpan;
  private double timer;
  private bool shorten;

  public void Start() {
    labelComp = GetComponentInChildren<UILabel>();

    if (!UnityUtil.TryParseTimer(labelComp.text, out prefixStr, out postfixStr, out durationTimeSpan, out shorten))
    {
      Destroy(this);
      return;
    }

    timer = durationTimeSpan.TotalSeconds;
    UpdateTimer();
  }

  public void Update() {
    UpdateTimer();
  }

  public void UpdateTimer () {
    if (GameObjectSingleton<ApplicationController>.Instance.Player == null)
    {
      return;
    }

    if (timer <= 0.0f)
    {
      return;
    }

    // Clamped at zero, so the last update shows zero and the check above then stops further
    // updates.
    timer = Math.Max(0.0, timer - Time.deltaTime);

    TimeSpan ts = TimeSpan.FromSeconds(timer);

    // Below an hour the short form drops hours: 45 seconds show "45s" and 125 seconds show "2m
    // 5s"; the long form uses whole total hours, so 90061 seconds show "25h 1m 1s".
    if (shorten == true && ts.TotalMinutes < 60)
    {
      if (ts.TotalSeconds < 60)
      {
        labelComp.text = prefixStr + TimeSpan.FromSeconds(timer).ToString(@"s's'") + postfixStr;
      }
      else
      {
        labelComp.text = prefixStr + TimeSpan.FromSeconds(timer).ToString(@"m'm 's's'") + postfixStr;
      }
      return;
    }

    //Display Timer
    labelComp.text = prefixStr + Mathf.FloorToInt((float)ts.TotalHours).ToString() + "h " + TimeSpan.FromSeconds(timer).ToString(@"m'm 's's'") + postfixStr;
  }
}
