/*
 * Downloads, caches and activates AR content for a Vuforia scene. Callers register asset bundles,
 * marker data sets and video files. StartDownload then fetches them from the base set by
 * SetServerUri, or StartLoadFile loads bundles from local paths, and both report progress and
 * results through callbacks. Versions are kept in PlayerPrefs under each filename, so unchanged
 * markers and videos already on disk are skipped, and bundles go through Unity's versioned bundle
 * cache. Afterwards ActivateMarker loads the data sets into the object tracker,
 * ActivateGameObjects instantiates the GameObject assets of loaded bundles, and MappingTarget
 * gives each trackable a TargetEventHandler that forwards tracking changes to the TargetMapper
 * components listing its name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Android;
using UnityEngine.Networking;
using Vuforia;

/// <summary>
/// The download URLs are static and stay null until SetServerUri runs, so that call must come
/// before StartDownload.
/// </summary>
public class ARContentManager : GenericSingletonClass<ARContentManager>
{
    private static string serverUri;
    private static string assetDownloadURL;
    private static string videoDownloadURL;
    private static string markerDownloadURL;

    /// <summary>
    /// Sent as request headers by AddRequestHeader while addHeader is true; UNPACKED_UID and
    /// UNPACKED_TOKEN replace them before a download starts.
    /// </summary>
    private string unpacked_uid = "YOUR_UNPACKED_UID";
    private string unpacked_token = "YOUR_UNPACKED_TOKEN";
    private bool addHeader = true;
    
    /// <summary>
    /// Busy flag checked by StartDownload and StartLoadFile; both coroutines set it on start and
    /// clear it on each exit, success or failure.
    /// </summary>
    private bool bIsDownloading = false;
    private bool bCompleteDownload = false;

    /// <summary>
    /// Download order follows these lists in insertion order: all bundles first, then markers, then
    /// videos.
    /// </summary>
    private List<AssetBundleContent> assetBundles = new List<AssetBundleContent>();
    private List<FileContent> markerFiles = new List<FileContent>();
    private List<FileContent> videoFiles = new List<FileContent>();

    public const string MARKER_FOLDER = "Marker";
    public const string VIDEO_FOLDER = "Videos";

    /// <summary>
    /// Maps an asset bundle's name to the instances ActivateGameObjects created from it;
    /// ReleaseGameObject destroys and empties them.
    /// </summary>
    private Dictionary<string, List<GameObject>> activeGameObjects = new Dictionary<string, List<GameObject>>();
    private Dictionary<string, TrackableBehaviour> activeTargets = new Dictionary<string, TrackableBehaviour>();

    /// <summary>
    /// Counts each target-name match made by MappingTarget; nothing here resets it, so repeated
    /// calls add to it.
    /// </summary>
    public int mappingCount;
    public bool IsDownLoading
    {
        get { return this.bIsDownloading; }       
    }
    public string UNPACKED_UID
    {
        get { return this.unpacked_uid; }
        set { this.unpacked_uid = value; }
    }
    public string UNPACKED_TOKEN
    {
        get { return this.unpacked_token; }
        set { this.unpacked_token = value; }
    }
    public bool ADDHEADER
    {
        get { return this.addHeader; }
        set { this.addHeader = value; }
    }
    /// <summary>
    /// Plain concatenation, so uri needs a trailing slash: a base of X/ gives bundle URL
    /// X/android/name and marker and video URL X/name.
    /// </summary>
    public void SetServerUri(string uri)
    {
        serverUri = uri;
        assetDownloadURL = serverUri + "android/";
        videoDownloadURL = serverUri;
        markerDownloadURL = serverUri;
    }

    /// <summary>
    /// Called before SendWebRequest on every download request; with addHeader false the request
    /// goes out without the two authentication headers.
    /// </summary>
    private void AddRequestHeader(UnityWebRequest request)
    {
        // For Unpacked Authentication
        if(addHeader)
        {
            request.SetRequestHeader("x-unpacked-uid", unpacked_uid);
            request.SetRequestHeader("x-unpacked-token", unpacked_token);
        }
    }

    #region Add Assets
    /// <summary>
    /// Each Add_ call appends without checking for an existing entry; _ver becomes the bundle cache
    /// version and the PlayerPrefs version stored under the filename.
    /// </summary>
    public void Add_AssetBundle(string assetBundleName, string _filepath, uint _ver = 0)
    {
        AssetBundleContent content = new AssetBundleContent() { filename = assetBundleName, filepath = _filepath, ver = _ver };
        assetBundles.Add(content);
    }
    public void Add_VideoFile(string _filename, string _filepath, uint _ver = 0)
    {
        FileContent content = new FileContent() { filename = _filename, filepath = _filepath, ver = _ver };
        videoFiles.Add(content);
    }
    public void Add_MarkerSet(string _filename, string _filepath, uint _ver = 0)
    {
        FileContent content = new FileContent() { filename = _filename, filepath = _filepath, ver = _ver };
        markerFiles.Add(content);
    }
    public void ClearList()
    {
        assetBundles.Clear();
        videoFiles.Clear();
        markerFiles.Clear();
    }
    public void ReleaseContents(bool unloadAllLoadedObjects = false)
    {
        bCompleteDownload = false;
        bIsDownloading = false;
        foreach (var content in assetBundles)
        {
            if (content.assetBundle != null)
            {
                content.assetBundle.Unload(unloadAllLoadedObjects);
            }
        }
    }
    /// <summary>
    /// Destroys every instance ActivateGameObjects created and empties the map, so a later
    /// ActivateGameObjects call instantiates all bundles again.
    /// </summary>
    public void ReleaseGameObject()
    {
        foreach (var keyValue in activeGameObjects)
        {
            foreach (var go in keyValue.Value)
            {
                DestroyObject(go);
            }
            keyValue.Value.Clear();
        }
        activeGameObjects.Clear();
    }

    /// <summary>
    /// Unloads bundles, clears Unity's whole asset bundle cache and deletes the top-level files in
    /// the Marker and Videos folders before removing version keys. ClearVersion only removes keys
    /// for entries still registered, so calling this after ClearList leaves the old version keys in
    /// PlayerPrefs.
    /// </summary>
    public void DeleteDownloadFiles()
    {
        ReleaseContents();

        Caching.ClearCache();

        var path = System.IO.Path.Combine(Application.persistentDataPath, MARKER_FOLDER);
        string[] files;
        if (System.IO.Directory.Exists(path))
        {
            files = System.IO.Directory.GetFiles(path);
            foreach (var file in files)
            {
                System.IO.File.Delete(file);
            }
        }

        path = System.IO.Path.Combine(Application.persistentDataPath, VIDEO_FOLDER);
        if (System.IO.Directory.Exists(path))
        {
            files = System.IO.Directory.GetFiles(path);
            foreach (var file in files)
            {
                System.IO.File.Delete(file);
            }
        }

        ClearVersion();
    }

    /// <summary>
    /// These getters return the manager's own list and dictionary, so changes callers make affect
    /// later downloads and activations.
    /// </summary>
    public List<AssetBundleContent> GetBundleList()
    {
        return this.assetBundles;
    }
    public List<FileContent> GetMarkerList()
    {
        return this.markerFiles;
    }
    public Dictionary<string, List<GameObject>> GetAllActivatedObject()
    {
        return this.activeGameObjects;
    }
    /// <summary>
    /// Returns null when no bundle of that name has been activated.
    /// </summary>
    public List<GameObject> GetActivateObject(string assetName)
    {
        if(activeGameObjects.ContainsKey(assetName))
        {
            return activeGameObjects[assetName];
        }
        return null;
    }

    #endregion

    void Start ()
    {
        
    }

    void OnDestroy()
    {
        
    }

    /// <summary>
    /// Counts registered entries whose saved version differs from ver. A missing key reads as -1,
    /// and comparing int with uint widens both to long, so -1 never equals any ver and a
    /// never-saved entry always counts.
    /// </summary>
    int CheckVersionDownloadFileCount()
    {
        int noVersionDataCount = 0;
        int savedVersion;

        foreach(var content in assetBundles)
        {
            savedVersion = PlayerPrefs.GetInt(content.filename, -1);
            if (savedVersion != content.ver)
                noVersionDataCount++;
        }

        foreach (var content in markerFiles)
        {
            savedVersion = PlayerPrefs.GetInt(content.filename, -1);
            if (savedVersion != content.ver)
                noVersionDataCount++;
        }

        foreach (var content in videoFiles)
        {
            savedVersion = PlayerPrefs.GetInt(content.filename, -1);
            if (savedVersion != content.ver)
                noVersionDataCount++;
        }

        return noVersionDataCount;
    }

    /// <summary>
    /// Deleting the keys makes GetSavedVersion miss, so markers and videos download again on the
    /// next run.
    /// </summary>
    public void ClearVersion()
    {
        foreach (var content in assetBundles)
        {
            PlayerPrefs.DeleteKey(content.filename);
        }
        foreach (var content in markerFiles)
        {
            PlayerPrefs.DeleteKey(content.filename);
        }
        foreach (var content in videoFiles)
        {
            PlayerPrefs.DeleteKey(content.filename);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Marks every registered entry as current without downloading. The uint version is stored as
    /// int, so a ver above int.MaxValue is saved as a negative number; 4294967295 becomes -1.
    /// </summary>
    public void UpdateAllVersion()
    {
        foreach (var content in assetBundles)
        {
            PlayerPrefs.SetInt(content.filename, (int)content.ver);
        }
        foreach (var content in markerFiles)
        {
            PlayerPrefs.SetInt(content.filename, (int)content.ver);
        }
        foreach (var content in videoFiles)
        {
            PlayerPrefs.SetInt(content.filename, (int)content.ver);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A missing key gives -1, which the cast turns into 4294967295, so a missing key matches only
    /// a ver of uint.MaxValue.
    /// </summary>
    private uint GetSavedVersion(string key)
    {
        return (uint)PlayerPrefs.GetInt(key, -1);
    }
    /// <summary>
    /// Writes and flushes one version at once, where the download loops flush only after all three
    /// lists.
    /// </summary>
    private void SaveVersion(string key, uint ver)
    {
        PlayerPrefs.SetInt(key, (int)ver);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Progress denominator for DownLoading: every registered entry counts as one step, including
    /// markers and videos skipped as up to date.
    /// </summary>
    private int GetTotalFileCount()
    {
        return assetBundles.Count +  markerFiles.Count + videoFiles.Count;
    }

    /// <summary>
    /// Returns false and starts nothing while a load or download runs; otherwise results arrive
    /// later through the callbacks, which are all invoked without null checks.
    /// </summary>
    public bool StartLoadFile(System.Action<string> oncomplete, System.Action<string> onfailed, System.Action<string, float> onprogress)
    {
        if (bIsDownloading)
            return false;

        StartCoroutine(FileLoading(oncomplete, onfailed, onprogress));

        return true;
    }

    /// <summary>
    /// Loads bundles from their local filepath. It stops at the first one that fails, so later
    /// bundles stay unloaded. Progress is loaded / count, so with 4 bundles it reads 0.25 after the
    /// first one. Like DownLoading, it holds bIsDownloading while it runs.
    /// </summary>
    public IEnumerator FileLoading(System.Action<string> oncomplete, System.Action<string> onfailed, System.Action<string, float> onprogress)
    {
        bIsDownloading = true;
        onprogress("start loading", 0);

        // With no bundles the loop never runs, so the zero divisor is never used and completion is
        // reported at once.
        var maxProgress = (float)assetBundles.Count;
        var totalProgress = 0f;
        foreach (var content in assetBundles)
        {
            // Reads content.filepath only: no network, no version check, and markers and videos
            // are not touched.
            var request = AssetBundle.LoadFromFileAsync(content.filepath);

            while(!request.isDone)
            {
                onprogress(content.filename, totalProgress / maxProgress);
                // Yielding the request waits until it completes, so this loop usually reports
                // progress once before the wait.
                yield return request;
            }

            if(request.assetBundle == null)
            {
                bIsDownloading = false;
                onfailed("failed load " + content.filename);
                yield break;
            }

            totalProgress++;
            onprogress(content.filename, totalProgress / maxProgress);

            content.assetBundle = request.assetBundle;
        }

        bIsDownloading = false;
        oncomplete("load finished !");
    }

    /// <summary>
    /// Shares the busy flag with StartLoadFile, so neither can start while the other runs.
    /// </summary>
    public bool StartDownload(System.Action<string> oncomplete, System.Action<string> onfailed, System.Action<string, float> onprogress)
    {
        if (bIsDownloading)
            return false;

        StartCoroutine(DownLoading(oncomplete, onfailed, onprogress));

        return true;
    }

    /// <summary>
    /// Progress rises from 0 to 1 across all entries: each finished or skipped entry adds 1 and the
    /// current one adds its downloadProgress, all over the total. With 2 bundles, 1 marker and 1
    /// video, halfway through the second bundle reports (1 + 0.5) / 4 = 0.375.
    /// </summary>
    public IEnumerator DownLoading(System.Action<string> oncomplete, System.Action<string> onfailed, System.Action<string, float> onprogress)
    {        
        var newContentCount = CheckVersionDownloadFileCount();
        var totalContentCount = GetTotalFileCount();
        
        float maxProgress = 0;
        float totalProgress = 0;

        bIsDownloading = true;

        // With nothing registered it skips straight to the finish callbacks, reporting 1.0 and
        // completion.
        if (totalContentCount <= 0)
        {
        }
        else
        {
            ReleaseContents();
            // ReleaseContents clears the flag; set again so a second StartDownload stays refused.
            bIsDownloading = true;

            maxProgress = totalContentCount;

            onprogress("start download", 0.0f);

            foreach (var content in assetBundles)
            {
                #region AssetBundle Downloading
                string DownloadingURL = assetDownloadURL + content.filename;

                // The version lets Unity's cache return a bundle already cached at that version,
                // so bundles need no file-exists skip; crc 0 turns off the CRC check.
                UnityWebRequest www = UnityWebRequest.GetAssetBundle(DownloadingURL, content.ver, 0);
                AddRequestHeader(www);

                www.SendWebRequest();
                while (!www.isDone)
                {
                    var progressPercentage = (totalProgress + www.downloadProgress) / maxProgress;

                    onprogress(content.filename, progressPercentage);

                    yield return www;
                }

                // Waits one more frame after completion before the result is checked.
                yield return www;

                // A failure ends the whole run: later entries are not attempted, the flag is
                // cleared and onfailed gets the error text. Versions set earlier in the run are
                // not yet flushed by PlayerPrefs.Save.
                if (www.isNetworkError || www.isHttpError)
                {
                    bIsDownloading = false;
                    onfailed(www.error);
                    www.Dispose();
                    yield break;
                }

                totalProgress++;
                onprogress(content.filename, totalProgress / maxProgress);

                // The entry now holds the downloaded bundle that ActivateGameObjects instantiates
                // from.
                content.assetBundle = DownloadHandlerAssetBundle.GetContent(www);
                www.Dispose();

                // Recorded per entry, but written to disk only by the Save after all three loops.
                PlayerPrefs.SetInt(content.filename, (int)content.ver);
                #endregion
            }

            // The folder is created even when no markers are registered.
            var markerFolder = System.IO.Path.Combine(Application.persistentDataPath, MARKER_FOLDER);
            if (!System.IO.Directory.Exists(markerFolder))
            {
                System.IO.Directory.CreateDirectory(markerFolder);
            }

            foreach (var content in markerFiles)
            {
                #region Marker Downloading
                string DownloadingURL = markerDownloadURL + content.filename;
                var downFilePath = System.IO.Path.Combine(markerFolder, content.filename);

                // Skipped only when the stored version matches and the file is still on disk, and
                // the skip still adds a progress step so the total reaches 1.
                if (GetSavedVersion(content.filename) == content.ver && System.IO.File.Exists(downFilePath))
                {
                    totalProgress++;
                    onprogress(content.filename, totalProgress / maxProgress);
                    continue;
                }


                // The using block disposes the request on every exit, including the yield break on
                // failure.
                using (UnityWebRequest www = UnityWebRequest.Get(DownloadingURL))
                {
                    AddRequestHeader(www);

                    www.SendWebRequest();
                    while (!www.isDone)
                    {
                        var progressPercentage = (totalProgress + www.downloadProgress) / maxProgress;
                        onprogress(content.filename, progressPercentage);

                        yield return www;
                    }

                    if (www.isNetworkError || www.isHttpError)
                    {
                        bIsDownloading = false;
                        onfailed(www.error);
                        yield break;
                    }

                    totalProgress++;
                    onprogress(content.filename, totalProgress / maxProgress);

                    // Overwrites any older file of that name. Entries sharing a filename also
                    // share one version key, even across the marker and video lists.
                    System.IO.File.WriteAllBytes(downFilePath, www.downloadHandler.data);
                    PlayerPrefs.SetInt(content.filename, (int)content.ver);
                }
                #endregion
            }

            var videoFolder = System.IO.Path.Combine(Application.persistentDataPath, VIDEO_FOLDER);
            if (!System.IO.Directory.Exists(videoFolder))
            {
                System.IO.Directory.CreateDirectory(videoFolder);
            }

            foreach (var content in videoFiles)
            {
                #region Video Downloading
                // Videos are fetched from markerDownloadURL plus filename; SetServerUri gives
                // markerDownloadURL and videoDownloadURL the same base.
                string DownloadingURL = markerDownloadURL + content.filename;
                var downFilePath = System.IO.Path.Combine(videoFolder, content.filename);

                if (GetSavedVersion(content.filename) == content.ver && System.IO.File.Exists(downFilePath))
                {
                    totalProgress++;
                    onprogress(content.filename, totalProgress / maxProgress);
                    continue;
                }

                using (UnityWebRequest www = UnityWebRequest.Get(DownloadingURL))
                {
                    AddRequestHeader(www);

                    www.SendWebRequest();
                    while (!www.isDone)
                    {
                        var progressPercentage = (totalProgress + www.downloadProgress) / maxProgress;
                        onprogress(content.filename, progressPercentage);

                        yield return www;
                    }

                    if (www.isNetworkError || www.isHttpError)
                    {
                        bIsDownloading = false;
                        onfailed(www.error);
                        yield break;
                    }

                    totalProgress++;
                    onprogress(content.filename, totalProgress / maxProgress);

                    System.IO.File.WriteAllBytes(downFilePath, www.downloadHandler.data);
                    PlayerPrefs.SetInt(content.filename, (int)content.ver);
                }
                #endregion
            }

            // Flushes all versions set during this run at once.
            PlayerPrefs.Save();
        }

        onprogress("finish", 1.0f);
        // Set only here and cleared by ReleaseContents.
        bCompleteDownload = true;
        bIsDownloading = false;
        oncomplete("download finished !");

        yield break;
    }

    /// <summary>
    /// Tries every registered marker even after a failure, returning false if any failed and true
    /// for an empty list. Each entry's filepath is used, not the Marker folder the download writes
    /// to.
    /// </summary>
    public bool ActivateMarker()
    {
        bool bActivated = true;

        foreach (FileContent markerContent in markerFiles)
        {
            string dataSetPath = markerContent.filepath;
            
            if(!ActivateMarkerDataSet(dataSetPath))
            {
                bActivated = false;
                continue;
            }
        }

        return bActivated;
    }
    
    /// <summary>
    /// Loads a Vuforia data set from a path and activates it in the ObjectTracker, logging and
    /// returning false when the file is absent, no ObjectTracker exists, loading fails or
    /// activation fails.
    /// </summary>
    public bool ActivateMarkerDataSet(string dataSetPath)
    {
        if(!DataSet.Exists(dataSetPath))
        {
            Debug.Log("Marker Not Exist" + dataSetPath);
            return false;
        }

        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        if(objectTracker == null) return false;

        DataSet dataset = objectTracker.CreateDataSet();
        if(!dataset.Load(dataSetPath) )
        {
            Debug.Log("Marker Load Fail : " + dataSetPath);
            return false;
        }


        if (!objectTracker.ActivateDataSet(dataset))
        {
            Debug.LogError("Failed marker active " + dataset);
            return false;
        }

        Debug.Log("activate marker " + dataSetPath);
        return true;
    }

    /// <summary>
    /// Instantiates each GameObject asset of every loaded bundle under parent, keeps the instances
    /// keyed by bundle name and returns how many were created; entries without a loaded bundle are
    /// skipped.
    /// </summary>
    public int ActivateGameObjects(Transform parent)
    {
        int activated = 0;
        foreach (AssetBundleContent content in assetBundles)
        {
            if (content == null || content.assetBundle == null)
                continue;

            string[] assetNames = content.assetBundle.GetAllAssetNames();

            // Once a bundle is already in the map the method returns 0 and leaves the remaining
            // bundles alone, so ReleaseGameObject must run before a repeat.
            if (activeGameObjects.ContainsKey(content.assetBundle.name))
            {
                return 0;
            }

            List<GameObject> gameObjects = new List<GameObject>();
            foreach(string name in assetNames)
            {
                GameObject go = content.assetBundle.LoadAsset(name) as GameObject;
                // A texture or material in the bundle is no GameObject and is not instantiated.
                if (go == null)
                    continue;

                // Only logs the VideoPlayer and its clip name; nothing on the prefab changes.
                VideoPlayer videoPlayer = go.GetComponent<VideoPlayer>();
                if (videoPlayer)
                {
                    Debug.Log("VideoPlayer " + videoPlayer.name);
                    if(videoPlayer.clip)
                    {
                        Debug.Log("Video Clip" + videoPlayer.clip.name);
                    }
                }

                GameObject newInstance = Instantiate(go, parent);
                // Renaming drops the (Clone) suffix Instantiate adds, so the instance carries the
                // asset's name.
                newInstance.name = go.name;

                gameObjects.Add(newInstance);

                activated++;
            }

            // Stored even when empty, so a bundle without GameObjects still blocks a repeat call
            // by name.
            activeGameObjects[content.assetBundle.name] = gameObjects;            
        }
        return activated;
    }

    /// <summary>
    /// Only trackables the state manager knows at call time are wired, so the data sets must be
    /// active first. Each trackable gets TurnOffBehaviour and TargetEventHandler components and is
    /// renamed to its trackable name, and each TargetMapper listing that name is registered.
    /// Mapping is called synchronously at the end.
    /// </summary>
    public void MappingTarget(Camera arCamera, System.Action Mapping)
    {
        var targetInfos = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();

        TargetMapper[] trackers = FindObjectsOfType<TargetMapper>();

        foreach (var tb in targetInfos)
        {
            tb.gameObject.AddComponent<TurnOffBehaviour>();
            var handler = tb.gameObject.AddComponent<TargetEventHandler>();
            tb.gameObject.name = tb.TrackableName;
            handler.ClearReceiver();
            
            foreach (var mapper in trackers)
            {
                // A name listed twice in one mapper registers that mapper twice and counts twice.
                foreach (var targetName in mapper.targetNames)
                {
                    if (tb.TrackableName == targetName)
                    {
                        handler.AddReceiver(mapper);

                        var tbi = tb.GetComponent<ImageTargetBehaviour>();

                        // Extended tracking starts only for image targets whose mapper sets
                        // extendedMode.
                        if (tbi != null && mapper.extendedMode)
                        {
                            ((ObjectTarget)tbi.ImageTarget).StartExtendedTracking();
                        }

                        mappingCount++;
                    }
                }

                // Applies to every mapper with a positive smoothRate that lists this target. The
                // last such mapper in the array sets the rate.
                if (mapper.smoothRate > 0 && mapper.targetNames.Contains(tb.TrackableName))
                {
                    var smoother = tb.GetComponent<TargetSmooth>();
                    if (smoother == null)
                    {
                        smoother = tb.gameObject.AddComponent<TargetSmooth>();
                    }
                    smoother.smoothRate = mapper.smoothRate;
                }
            }
        }

        Mapping();
    }
}

// This script can be attached to a prefab directly
public class TargetEventHandler : MonoBehaviour, ITrackableEventHandler
{
	#region PRIVATE_MEMBERS
	/// <summary>
	/// Taken in Start from the same GameObject and passed to receivers; null when the object has no
	/// TrackableBehaviour.
	/// </summary>
	private TrackableBehaviour mTrackableBehaviour;
	#endregion // PRIVATE_MEMBERS

	#region PROTECTED_MEMBERS
	/// <summary>
	/// True between a found and a lost callback; subclasses can read it.
	/// </summary>
	protected bool bTracking = false;
	#endregion // PROTECTED_MEMBERS

	/// <summary>
	/// Filled by ARContentManager.MappingTarget; Unity's bool check skips destroyed receivers when
	/// events fire.
	/// </summary>
	public List<TargetMapper> eventReceivers = new List<TargetMapper>();

	#region UNITY_MONOBEHAVIOUR_METHODS
	/// <summary>
	/// Registration happens in Start, so no state change reaches this handler before that.
	/// </summary>
	protected virtual void Start()
	{
		mTrackableBehaviour = GetComponent<TrackableBehaviour>();
		if (mTrackableBehaviour)
		{
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		}
	}
    public void ClearReceiver()
    {
        eventReceivers.Clear();
    }
    public void AddReceiver(TargetMapper receiver)
    {
        eventReceivers.Add(receiver);
    }
	#endregion // UNITY_MONOBEHAVIOUR_METHODS

	#region PUBLIC_METHODS
	/// <summary>
	///     Implementation of the ITrackableEventHandler function called when the
	///     tracking state changes.
	/// </summary>
	public void OnTrackableStateChanged(
		TrackableBehaviour.Status previousStatus,
		TrackableBehaviour.Status newStatus)
	{
		// DETECTED, TRACKED and EXTENDED_TRACKED count as found; every other status, including
		// NOT_FOUND after TRACKED, leads to OnTrackingLost.
		if (newStatus == TrackableBehaviour.Status.DETECTED ||
			newStatus == TrackableBehaviour.Status.TRACKED ||
			newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
		{
			OnTrackingFound();
		}
		else if (previousStatus == TrackableBehaviour.Status.TRACKED &&
				 newStatus == TrackableBehaviour.Status.NOT_FOUND)
		{
			OnTrackingLost();
		}
		else
		{
			// For combo of previousStatus=UNKNOWN + newStatus=UNKNOWN|NOT_FOUND
			// Vuforia is starting, but tracking has not been lost or found yet
			// Call OnTrackingLost() to hide the augmentations
			OnTrackingLost();
		}

        // After the found or lost callback each receiver also gets the raw status pair, so it
        // hears about one change twice.
        foreach(var receiver in eventReceivers)
        {
            if (receiver)
            {
                receiver.OnTrackableStateChanged(previousStatus, newStatus);
            }
        }
    }
	#endregion // PUBLIC_METHODS

	#region PROTECTED_METHODS

	/// <summary>
	/// Virtual so subclasses can extend it; receivers get the trackable, not this handler.
	/// </summary>
	protected virtual void OnTrackingFound()
	{
        Debug.Log("TrackingFound" + gameObject.name);
		bTracking = true;

        foreach (var receiver in eventReceivers)
        {
            if(receiver)
            {
                receiver.OnTrackingFound(mTrackableBehaviour);
            }
        }
    }


	protected virtual void OnTrackingLost()
	{
        Debug.Log("TrackingLost " + gameObject.name);

        // Unity's bool conversion is false once this component is destroyed, so a call after
        // destruction leaves the flag and receivers untouched.
        if (this)
		{
            bTracking = false;

            foreach(var receiver in eventReceivers)
            {
                if(receiver)
                {
                    receiver.OnTrackingLost(mTrackableBehaviour);
                }
            }
        }
	}

	#endregion // PROTECTED_METHODS
}
