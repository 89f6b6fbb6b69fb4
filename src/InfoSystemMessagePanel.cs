/*
 * Shows system messages in a fixed ring of labels, newest on top, each new one overwriting the
 * oldest.
 */
using UnityEngine;

public class InfoSystemMessagePanel : MonoBehaviour
{
    public UILabel[] Labels;

    private int startIndex = 0;

    public void AddEvent(string eventMessage)
    {
        // One slot back from the previous newest is the oldest label: with 3 labels and startIndex
        // 0 the message goes to label 2, placed at y 0, then label 0 at -25 and label 1 at -50.
        int curIndex = (startIndex + (Labels.Length - 1)) % Labels.Length;

        int curOffset = 0;

        Labels[curIndex].text = eventMessage;

        TweenAlpha tweenAlpha = Labels[curIndex].GetComponent<TweenAlpha>();
        tweenAlpha.enabled = true;
        tweenAlpha.ResetToBeginning();

        for (int index = 0; index < Labels.Length; ++index)
        {
            int newIndex = (index + curIndex) % Labels.Length;

            Labels[newIndex].transform.localPosition = new Vector3(0, curOffset, 0);

            curOffset -= 25;
        }

        startIndex = curIndex;
    }
}
