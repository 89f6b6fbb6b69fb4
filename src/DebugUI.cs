/*
 * Shows a draggable window with average, minimum and maximum frame rates, worked out each frame
 * from a ring buffer of the last 60 samples based on unscaled delta time.
 */
using UnityEngine;

public class DebugUI : MonoBehaviour
{
  int[] fpsHistory = new int[60];

  int avgFPS, maxFPS, minFPS;
  int historyIdx;

  public bool allowDrag = true;
  Rect startRect = new Rect(10f, 10f, 120f, 96f);
  GUIStyle style;

  void Update()
  {
    // Keep a rolling history of samples for more reliable FPS measurements
    fpsHistory[historyIdx] = (int)(1.0f / Time.unscaledDeltaTime);
    historyIdx++;

    // Wrapping to zero makes the oldest sample the next one overwritten.
    if (historyIdx >= fpsHistory.Length)
      historyIdx = 0;
    
    int avg = 0;
    int max = 0;
    int min = int.MaxValue;
    
    // calculate average from samples
    for(int i = 0; i < 60; i++)
    {
      avg += fpsHistory[i];
      
      if (fpsHistory[i] > max)
        max = fpsHistory[i];

      if(fpsHistory[i] < min)
        min = fpsHistory[i];

      avgFPS = avg / 60;
      maxFPS = max;
      minFPS = min;
    }
  }

  void OnGUI()
  {
    if (style == null)
    {
      style = new GUIStyle(GUI.skin.label);
      style.normal.textColor = Color.white;
      style.alignment = TextAnchor.MiddleCenter;
    }

    startRect = GUI.Window(0, startRect, DoMyWindow, "");
  }

  void DoMyWindow(int windowID)
  {
    GUI.Label(new Rect(0.0f, 0.0f, startRect.width, startRect.height), string.Format("Avg FPS: {0}\nMin FPS: {1}\nMax FPS: {2}", avgFPS, minFPS, maxFPS), style);

    // A drag rect covering the whole screen makes any part of the window a drag handle.
    if (this.allowDrag)
      GUI.DragWindow(new Rect(0f, 0f, Screen.width, Screen.height));
  }
}
