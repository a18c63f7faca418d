/*
 * Drives AR content loading through the ARContentManager singleton. Start sets the server URI and
 * clears its list. StartDownload resets the state flags and begins a download, whose callbacks
 * report progress and activate objects under this transform. Update then waits for both loaded
 * content and a started Vuforia, activates the marker, and requests target mapping once. When
 * mapping completes, the names of the "invitation" objects are listed in the status text.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public class ARContentLoader : MonoBehaviour
{
    public Camera ArCamera;

    public string serverUri = "http://localhost/";

    public Slider ProgressBar;
    public Text downloadStatus;

    // 컨텐츠 로드 유무
    private bool loadContents;

    // 비유포리아s
    private bool vuforiaStarted;

    // 마커 활성시 true
    private bool markerActivated;
    // 오브젝트 활성시 true
    private bool objectActivated;
    // 마커 매핑 중
    private bool mappingMarker;

    // Use this for initialization
    void Start()
    {
        SetupDownloadContents();

        // vuforiaStarted is set only by this callback, so Update will not activate the marker
        // until it fires, even if content has already loaded.
        VuforiaARController.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);
    }

    void SetupDownloadContents()
    {
        GenericSingletonClass<ARContentManager>.Instance.SetServerUri(serverUri);

        GenericSingletonClass<ARContentManager>.Instance.ClearList();
    }

    public void StartDownload()
    {
        downloadStatus.text = "Download Start";

        // 컨텐츠 재생성 대기
        loadContents = false;

        // 기존 데이터는 비활성화
        markerActivated = false;
        objectActivated = false;
        mappingMarker = false;

        // Resetting the flags before downloading lets Update run marker activation and mapping
        // again for the new content.
        GenericSingletonClass<ARContentManager>.Instance.StartDownload(OnDownloadComplete, OnDownloadError, OnDownloadProgress);
    }

    void OnDownloadProgress(string msg, float progress)
    {
        downloadStatus.text = msg;
        ProgressBar.value = progress;
    }

    void OnDownloadComplete(string msg)
    {
        downloadStatus.text = "Download Complete";

        // Objects are activated before loadContents turns true, so Update never activates the
        // marker ahead of them.
        MakeGameObject();

        loadContents = true;
    }

    void OnDownloadError(string msg)
    {
        downloadStatus.text = "Download Failed " + msg;
    }

    // 가져온 컨텐츠에서 오브젝트 활성화 및 매핑
    void MakeGameObject()
    {
        // objectActivated is set only when at least one object was activated. With zero objects it
        // stays false.
        if(0 < GenericSingletonClass<ARContentManager>.Instance.ActivateGameObjects(transform))
        {
            objectActivated = true;
        }
    }

    void OnVuforiaStarted()
    {
        vuforiaStarted = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (loadContents)
        {
            // 마커 활성
            if (!markerActivated)
            {
                // ActivateMarker is retried every frame until it returns true.
                if (vuforiaStarted && GenericSingletonClass<ARContentManager>.Instance.ActivateMarker())
                {
                    markerActivated = true;
                }
            }
            else if (markerActivated && !mappingMarker)
            {
                // The flag is set before the call, so mapping is requested only once even if the
                // callback arrives frames later.
                mappingMarker = true;

                GenericSingletonClass<ARContentManager>.Instance.MappingTarget(ArCamera, OnMappingComplete);
            }
        }
    }

    void OnMappingComplete()
    {
        // Each activated "invitation" object's name is appended on its own line after the current
        // status text.
        List<GameObject> layout = GenericSingletonClass<ARContentManager>.Instance.GetActivateObject("invitation");
        foreach (GameObject obj in layout)
        {
            downloadStatus.text += "\n" + obj.name;
        }
    }

    void OnCriticalError(string msg)
    {
    }


    public void ClearCache()
    {
        GenericSingletonClass<ARContentManager>.Instance.DeleteDownloadFiles();
    }

    public void ClearContents()
    {
        GenericSingletonClass<ARContentManager>.Instance.ReleaseContents(false);
    }

    void OnDestroy()
    {

    }
}
