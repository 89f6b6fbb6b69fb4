/*
 * Shows the first N objects in stages, where N is the first run of digits in the VisualState
 * property. The value is read at Start and applied again on each change. For example, "Stage3"
 * activates stages 0 to 2 and hides the rest.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class LumberPileObjectProperty : MonoBehaviour

{
    public GameObject[] stages;

    private void Start()
    {
        DynamicObject dynObj = GetComponent<DynamicObject>();
        if (dynObj)
        {
            string stage = dynObj.GetObjectProperty<string>("VisualState");
            SetStage(stage);
        }
    }

    private void NotifyObjectPropertyChanged(object[] args)
    {
        string property = (string)args[0];
        string newVal = (string)args[1];

        if (property == "VisualState")
        {
            SetStage(newVal);
        }
    }

    private void SetStage(string stage)
    {
        // If there are no digits, TryParse fails and every stage keeps its current state.
        string trimmed = Regex.Match(stage, @"\d+").Value;
        int stageCount = 0;
        if (trimmed != null && int.TryParse(trimmed, out stageCount))
        {
            int i = 0;
            foreach (GameObject go in stages)
            {
                go.SetActive(i < stageCount);
                i++;
            }
        }
    }
}
