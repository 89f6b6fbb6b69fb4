/*
 * Shows event messages one at a time. A message arriving while another is shown waits in a FIFO
 * queue. When the current display finishes, the next queued message is shown, or the panel goes
 * idle.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventSystemMessagePanel : MonoBehaviour
{
	private Queue<string> EventQueue = new Queue<string>();

	public UILabel EventLabel;

	public GameObject Contents;

	private bool messageActive = false;

	public void Start()
	{
	}

	/// <summary>
	/// The first message shows at once; later ones queue while messageActive is set.
	/// </summary>
	public void AddEvent(string eventMessage)
	{
		if (!messageActive)
		{
			ShowEvent(eventMessage);
		}
		else
		{
			EventQueue.Enqueue(eventMessage);
		}
	}

	/// <summary>
	/// Hides the contents and chains straight to the next queued message, so messageActive stays
	/// true until the queue is empty.
	/// </summary>
	private void EventMessageComplete(UITweener tweenComp)
	{
		Contents.SetActive(false);
		if (EventQueue.Count > 0)
		{
			ShowEvent(EventQueue.Dequeue());
		}
		else
		{
			messageActive = false;
		}
	}

	/// <summary>
	/// Calling this directly skips the queue and replaces any message on screen. Every tweener is
	/// reset and re-enabled so its animation replays from the start, and the sound plays only when
	/// a local player exists.
	/// </summary>
	public void ShowEvent(string message)
	{
		Contents.SetActive(true);
		UITweener[] tweeners = Contents.transform.GetComponents<UITweener>();
		foreach (UITweener tweener in tweeners)
		{
			tweener.Reset();
			tweener.enabled = true;
		}
		EventLabel.text = message;
		messageActive = true;
		if (GameObjectSingleton<ApplicationController>.Instance.Player != null)
		{
			GameObjectSingleton<ApplicationController>.Instance.Player.PlaySoundAtLoc("event:/ui/skill_gain", 0f);
		}
	}
}
