/*
 * Plays the splash video while content checks run, then picks the next scene. Start triggers the
 * downloader's time check and a timetable request, adds a camera request when the stored qrimage
 * flag is "Y", and subscribes to content update events. A startupdate event raises isUpdate, and
 * the end of the update clears it. Update leaves the scene only once videoEnd is set and isUpdate
 * is clear: checked-in users go to ARLoading when isWifi, isUnveil or isLanyard is set and auto
 * start has not ended, and everyone else goes to rsvp.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Video;

public class SplashManager : MonoBehaviour
{
    public Text DebugText;
    public RawImage image;
    public VideoClip videoClip;

    VideoPlayer videoPlayer;
    VideoSource videoSource;

    bool videoEnd;
    bool isUpdate;
    bool isCheckin;

    // Use this for initialization
    void Start()
    {
        Screen.orientation = ScreenOrientation.Landscape;
        ContentDownloader.GetInstance.CheckTimeSpan();
        ClientManager.GetInstance.ServerAPI_TIMETABLE();
        if (PlayerPrefs.HasKey("qrimage"))
        {
            if (PlayerPrefs.GetString("qrimage") == "Y")
            {
                isCheckin = true;
                ClientManager.GetInstance.ServerAPI_TIMETABLE();
                ClientManager.GetInstance.ServerAPI_CAMERA();
            }
        }
        if (!PlayerPrefs.HasKey("lanyardNoCheckTime"))
        {
            // Writes a default only when no value has been stored yet, leaving any existing value
            // untouched.
            PlayerPrefs.SetString("lanyardNoCheckTime", "2018-02-25T21:00:00+0100");
        }

        StartCoroutine(playVideo());
        // Removed again in OnDestroy; the event is static, so a handler left attached would
        // outlive this object.
        ContentUpdateEvent.ContentUpdateEventHandler += OnContentUpdateEventHandler;
    }

    void OnDestroy()
    {
        ContentUpdateEvent.ContentUpdateEventHandler -= OnContentUpdateEventHandler;
    }

    // Start DownLoad Event
    protected virtual void OnContentUpdateEventHandler(object sender, ContentUpdateEventArgs e)
    {
        if (e.Status == "startupdate")
        {
            isUpdate = true;
        }
        else if (e.Status == "onupdate")
        {

        }
        else if (e.Status == "endupdate")
        {
            if (e.Success)
            {
                // After a successful update this repeats the scene choice made in Update, but it
                // loads ARLoading at once instead of waiting for the video.
                if (ContentDownloader.isAutoStartEnd)
                {
                    isUpdate = false;
                }
                else if (isCheckin)
                {
                    if (ContentDownloader.isWifi || ContentDownloader.isUnveil || ContentDownloader.isLanyard)
                    {
                        SceneManager.LoadScene("ARLoading");
                    }
                    else
                    {
                        isUpdate = false;
                    }
                }
                else
                {
                    isUpdate = false;
                }
            }
            else
            {
                // A failed update still clears isUpdate, so the splash can move on once the video
                // ends.
                isUpdate = false;
            }
        }
    }

    IEnumerator playVideo()
    {
        // The player is added at runtime and prepared before playing, so its texture exists when
        // it is assigned below.
        videoPlayer = gameObject.AddComponent<VideoPlayer>();

        videoPlayer.playOnAwake = false;
        videoPlayer.clip = videoClip;

        videoPlayer.Prepare();

        //Wait until video is prepared
        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }

        //Assign the Texture from Video to RawImage to be displayed
        image.texture = videoPlayer.texture;

        //Play Video
        videoPlayer.Play();
        // White leaves the video frames untinted.
        image.color = Color.white;

        //Wait until video has finished playing
        while (videoPlayer.isPlaying)
        {
            yield return null;
        }

        // Marks the splash as watched; from then on, a tap can skip it.
        PlayerPrefs.SetString("splash_view", "YES");
        videoEnd = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (videoEnd && !isUpdate)
        {
            if (isCheckin)
            {
                if (ContentDownloader.isAutoStartEnd)
                {
                    SceneManager.LoadScene("rsvp");
                }
                else if (ContentDownloader.isWifi || ContentDownloader.isUnveil || ContentDownloader.isLanyard)
                {
                    SceneManager.LoadScene("ARLoading");
                }
                else
                {
                    SceneManager.LoadScene("rsvp");
                }
            }
            else
            {
                SceneManager.LoadScene("rsvp");
            }
        }

        // A tap ends the splash only if a full playback was recorded earlier, possibly in a
        // previous session, because the flag is kept in PlayerPrefs.
        if (Input.GetMouseButtonUp(0))
        {
            if (PlayerPrefs.HasKey("splash_view"))
            {
                if (PlayerPrefs.GetString("splash_view") == "YES")
                {
                    videoEnd = true;
                }
            }
        }
    }
}
