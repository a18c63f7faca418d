/*
 * Runs a one-way show driven by markers: tracking callbacks set flags for a ready marker and a
 * start marker, and Update turns those flags into ready and then start. Ready fires events,
 * post-processing and a camera animation. Start fires events, camera flashing and ARManager calls,
 * and plays a downloaded video on the sky object. When playback stops or preparation fails,
 * flashing stops and AR is exited two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Video;

public class UnveilTargetMapper : TargetMapper
{
	public Transform worldCenter;

    public float readyHoldTime = 0.5f;                  
	public float startHoldTime = 0.3f;
	public float defaultDistance = 15f;
	
	public GameObject SkyObject;
	
	private Vuforia.TrackableBehaviour readyTarget;
	private Vuforia.TrackableBehaviour startTarget;
	
	public string readyMakerName = "unveil_ready";
    public string startMakerName = "unveil_start";
          
   	public UnityEvent OnEnableEvent;
	public UnityEvent OnReadyEvent;
	public UnityEvent OnStartEvent;
	public UnityEvent OnEndEvent;
	

    private bool readyTracked;
    private bool startTracked;

   
    private bool Ready;
    private bool ShowStarted;
    private float readytime;
    public float readytimeout = 7f;

    Quaternion rotFix = new Quaternion(0f,0f,1f,0f);

    VideoPlayer unveilVideoPlayer;
	
  	public void SetVideoPlayerUri(){ }
	
	/// <summary>
	/// Only the two configured marker names change state, and any other target is just logged.
	/// </summary>
	public override void OnTrackingFound(Vuforia.TrackableBehaviour target){
		
		Debug.Log("Found "+target.TrackableName);
			
		if (target.TrackableName == readyMakerName){
			readyTarget = target;
			readyTracked = true;
		}else if (target.TrackableName == startMakerName){
			startTarget = target;
			startTracked = true;
		}
	}
	
	/// <summary>
	/// Resetting readytime makes the ready hold start over if the marker is found again.
	/// </summary>
	public override void OnTrackingLost(Vuforia.TrackableBehaviour target){

		if (target.TrackableName == readyMakerName){
			
			readyTracked = false;
            readytime = 0f;

		}else if (target.TrackableName == startMakerName){
			
			startTarget = target;
			startTracked = false;
		}
	}

	void OnEnable(){
		
		UnveilARManager.Instance.ApplyServerParameterSetting();
		SetVideoPlayerUri();
		
		OnEnableEvent.Invoke();
    }

    void Update()
    {
        // Once the show has started, Update does nothing more, and Ready and ShowStarted are never
        // cleared.
        if (ShowStarted) return;

        if (readyTracked)
        {
            readytime += Time.deltaTime;

            transform.rotation = Quaternion.LookRotation(arCamera.transform.forward) * Quaternion.Euler(-90, 0, 0);

			// After readyHoldTime seconds (0.5 by default), the ready marker is switched off and
			// its flag is cleared, with readytime back at 0 for the timeout below.
			if (readytime > readyHoldTime){
				
                readytime = 0f;
				
				readyTarget.enabled = false;

                readyTracked = false;
            }
			
			// Ready is set on the first tracked frame, so OnReady runs once, before the hold ends.
			if (!Ready) OnReady();
        }


        // The start marker starts the show even if Ready was never reached, and this path does not
        // call OnReady.
        if (!ShowStarted && startTracked)
        {
			transform.rotation = Quaternion.LookRotation(arCamera.transform.forward) * Quaternion.Euler(-90, 0, 0);
			
            ShowStarted = true;
			
			OnStart();

		}

		// Once ready and the ready hold is over, the show starts by itself after readytimeout
		// seconds (7 by default) unless the start marker is seen first.
		if (Ready && !ShowStarted && !readyTracked)
        {
			// Because Ready comes on the first tracked frame, losing the ready marker early also
			// starts this countdown, from 0 because OnTrackingLost resets readytime.
			readytime += Time.deltaTime;

			if (readytime > readytimeout){
				ForceStart();
			}
		}
    }

    void OnReady()
    {
		Debug.Log("OnReady");
        Ready = true;

		OnReadyEvent.Invoke();
					
		ActivatePostProcessingProfile();
        PlayCameraAnimation();

		// The null check covers ForceStart when no ready marker has been seen.
		if(readyTarget) readyTarget.enabled = false;
    }

    void OnStart()
    {
		ShowStarted = true;
        Debug.Log("OnStart");
		
		OnStartEvent.Invoke();
		
		StartCoroutine(doStartVideo());
		UnveilARManager.Instance.StartCameraFlashing();
		
		// Without an ARManager instance its calls are skipped, but the static unveilShow flag is
		// still set.
		if (ARManager.Instance) {
			ARManager.Instance.EnableARTarget(false);
		    ARManager.Instance.SendArEvent(arEvent);
		}
		
        ARManager.unveilShow = true;
    }
	
	public void OnEndVideoPlay (VideoPlayer source){
		Debug.Log("End Show");
			
		StartCoroutine(ExitUnveil());
	}
	
	IEnumerator ExitUnveil(){
		
		   UnveilARManager.Instance.StopCameraFlashing();
		   
           yield return new WaitForSeconds(2);
           
           if (ARManager.Instance) ARManager.Instance.OnExitAR();
           ARManager.unveilShow = false;
	}

	public void ForceStart()
	{
        if (ShowStarted) return;

        if (!Ready)
        {
			// With no marker pose, the object goes to the camera's forward vector times
			// defaultDistance: forward (0,0,1) and 15 give (0,0,15), wherever the camera is.
			transform.position = arCamera.transform.forward * defaultDistance;
	
			transform.rotation = Quaternion.LookRotation(arCamera.transform.forward, Vector3.up) * Quaternion.Euler(-90, 0, 0);
			
		}
		
		if (!Ready) OnReady();
		OnStart();
	}
	
	IEnumerator doStartVideo(){
		
		       unveilVideoPlayer = this.gameObject.GetComponent<VideoPlayer>();
	          
                if (unveilVideoPlayer == null) { unveilVideoPlayer = this.gameObject.AddComponent<VideoPlayer>(); }
                
                Renderer skyRender = SkyObject.GetComponent<Renderer>();
                // The sky stays hidden until the video is prepared and playing.
                skyRender.enabled = false;

                unveilVideoPlayer.playOnAwake = false;
                unveilVideoPlayer.source = VideoSource.Url;
                unveilVideoPlayer.url = "file://" + ContentDownloader.UnveilVideo0Path;

                string str = ContentDownloader.UnveilVideo0Path;
                unveilVideoPlayer.url = str;

                Debug.Log(str);

                unveilVideoPlayer.renderMode = VideoRenderMode.APIOnly;

                bool failed = false;
                // The handler only sets a local flag, which ends the prepare wait below.
                unveilVideoPlayer.errorReceived += (source, message) => failed = true;
                unveilVideoPlayer.Prepare();
				
                while (!unveilVideoPlayer.isPrepared && !failed)
                {

                    yield return 0;
                }

                // A video that cannot be prepared ends the show as its end would.
                if (failed) { OnEndVideoPlay(unveilVideoPlayer); yield break; }

                unveilVideoPlayer.targetMaterialRenderer = skyRender;
                unveilVideoPlayer.targetMaterialProperty = "_MainTex";

                unveilVideoPlayer.Play();
                skyRender.enabled = true;
      	        skyRender.material.color = Color.white;
                
           
		
		// This polls once per frame, and when isPlaying turns false the end handling runs just as
		// it does after an error.
		while(unveilVideoPlayer.isPlaying){
				yield return 0;
		}
		
		OnEndVideoPlay(unveilVideoPlayer);
	}
	
	private void OnDestroy()
    {
        // Undoes the post-processing and camera animation begun in OnReady, whether or not Ready
        // was reached.
        DisablePostProcessingProfile();
        StopCameraAnimation();
    }
}
