/*
 * Replaces a [STAT:...] token in a child label with the sum of its '+'-separated terms, refreshed
 * every 0.3 seconds. Start keeps the label's text as a template and removes this component when no
 * token is present. Terms starting with a digit are parsed as numbers, and the rest are read as
 * player stats rounded to two places.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Text.RegularExpressions;

class DynamicWindowLabelStatParser : MonoBehaviour{
  private UILabel labelComp;
  private string originalLabel;
  private string[] statsToSum;

  public void Start() {
    labelComp = GetComponentInChildren<UILabel>();
    originalLabel = labelComp.text;

    Match statMatch = Regex.Match(originalLabel, @"\[STAT:([a-zA-Z0-9+]+)\]");
    if(!statMatch.Success) {
      Destroy(this);
      return;
    }

    string str = statMatch.Groups[1].Value;
    statsToSum = str.Split('+'); 

    UpdateStatLabel();
    InvokeRepeating("UpdateStatLabel", 0.3f, 0.3f);
  }

  public void UpdateStatLabel() {
    LocalPlayer localPlayer = GameObjectSingleton<ApplicationController>.Instance.Player;
    if(localPlayer == null) {
      return;
    }

    decimal statsSum = statsToSum.Sum(item => char.IsDigit(item[0]) ?
      decimal.Parse(item) : Math.Round((decimal)localPlayer.GetStatByName(item), 2, MidpointRounding.AwayFromZero));

    // "0.##" drops trailing zeros, so 2.5 + 5 shows as "7.5"; every token in the text gets the
    // same sum.
    labelComp.text = Regex.Replace(originalLabel, @"\[STAT:([a-zA-Z0-9+]+)\]", statsSum.ToString("0.##"));
  }

  public double LimitPrecision(double _value) {
    float value = 8;
    return Mathf.Floor((float)_value * value + 0.5f) / value;
  }
}
