/*
 * Plays a sequence of intro stages, each a video or an alpha tween. It moves on when a video ends,
 * when a tween's duration elapses, or on any key or mouse press, and loads the Login scene after
 * the last stage.
 */
using UnityEngine;
using UnityEngine.Video;

public class Intro : MonoBehaviour
{
	public GameObject[] Stages;

	private float logoWipeLength = 11f;
	private float fmodLength = 3f;

    private VideoPlayer VideoPlayer;
    private TweenAlpha TweenAlpha;
	private int curStageIndex;

	private void Awake()
	{
		Advance();
	}

    private void Update()
    {
        if (Input.anyKeyDown || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            Advance();
        }
    }

    /// <summary>
    /// Tears down the current stage before choosing the next one: stopping the video and removing
    /// its end handler keeps it from firing Advance again. A stage with neither a VideoPlayer nor a
    /// TweenAlpha plays nothing and waits for input.
    /// </summary>
    private void Advance()
	{
	    if (VideoPlayer)
	    {
	        VideoPlayer.Stop();
	        VideoPlayer.loopPointReached -= EndVideoReached;
	    }

	    CancelInvoke("Advance");

	    if (TweenAlpha)
	    {
	        TweenAlpha.enabled = false;
	    }

		if (curStageIndex < Stages.Length)
		{
		    VideoPlayer = Stages[curStageIndex].GetComponent<VideoPlayer>();
		    TweenAlpha = Stages[curStageIndex].GetComponent<TweenAlpha>();
			curStageIndex++;

		    if (VideoPlayer != null)
		    {
		        PlayVideoStage();
		        return;
		    }

		    if (TweenAlpha != null)
		    {
		        PlayAnimationStage();
		        return;
		    }
		}
		else
		{
			Application.LoadLevel("Login");
		}
	}

	private void PlayVideoStage()
	{
	    VideoPlayer.loopPointReached += EndVideoReached;
	    VideoPlayer.Play();
	}

	private void PlayAnimationStage()
	{
	    TweenAlpha.enabled = true;
	    // Advance is invoked by name after the tween's duration. A skip cancels this
	    // pending call, so it cannot later advance an extra stage.
	    Invoke("Advance", TweenAlpha.duration);
	}

	private void EndVideoReached(VideoPlayer _vp)
	{
	    Advance();
	}

	private void EndAnimationReached()
	{
		Advance();
	}
}
