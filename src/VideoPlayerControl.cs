/*
 * Forwards a VideoPlayer's prepare, start, seek and loop-end callbacks to UnityEvents set in the
 * inspector, and can restart playback at the loop point. Handlers are attached in Start and
 * detached in OnDestroy, and both steps are skipped when no player is assigned.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

public class VideoPlayerControl : MonoBehaviour
{

	public VideoPlayer videoPlayer;
	public bool bReplay;
	public bool bSeekable;
	public UnityEvent onLoopReached;
	public UnityEvent onPrepareCompleted;
	public UnityEvent onSeekCompleted;
	public UnityEvent onStarted;
	void Start()
  {
		if (videoPlayer)
    {
			videoPlayer.prepareCompleted += VideoPlayer_prepareCompleted;
			videoPlayer.loopPointReached += VideoPlayer_loopPointReached;
			videoPlayer.seekCompleted += VideoPlayer_seekCompleted;
			videoPlayer.started += VideoPlayer_started;
		}
	}
	void VideoPlayer_started(VideoPlayer source)
	{
		onStarted.Invoke();
	}
	void VideoPlayer_seekCompleted(VideoPlayer source)
	{
		onSeekCompleted.Invoke();
	}
	void OnDestroy()
  {
		if (!videoPlayer)
    {
			return;
		}
		videoPlayer.prepareCompleted -= VideoPlayer_prepareCompleted;
		videoPlayer.loopPointReached -= VideoPlayer_loopPointReached;
		videoPlayer.seekCompleted -= VideoPlayer_seekCompleted;
		videoPlayer.started -= VideoPlayer_started;
	}
	void VideoPlayer_loopPointReached(VideoPlayer source)
  {
		onLoopReached.Invoke();
		// Replay runs after the onLoopReached listeners, so they see the player before it
		// restarts.
		if (bReplay)
    {
			Replay();
		}
	}
	void VideoPlayer_prepareCompleted(VideoPlayer source)
  {
		onPrepareCompleted.Invoke();
	}
	/// <summary>
	/// Requires videoPlayer to be assigned, unlike Start and OnDestroy.
	/// </summary>
	public void Replay()
  {
		// Stop resets playback to time zero, so Play starts the clip from the beginning.
		videoPlayer.Stop();
		videoPlayer.Play();
	}
}
