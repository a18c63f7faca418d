/*
 * Points the shared content registry at marker and bundle files under the streaming assets folder
 * and registers all four content sets. It then loads the AR scene additively, folds the first
 * scene of each bundle into it, and unloads the scene that started the work. Start must finish
 * filling ContentDownloader's static paths and queueing entries on the ARContentManager singleton
 * before the coroutine reads the bundle list back. A static loading flag on ARLoader stays raised
 * for the whole sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ARTest : MonoBehaviour
{
    public Image    loadIndicator;
    public static bool bIsLoading = false;

    /// <summary>
    /// Name of the scene that is loaded additively and that receives every merged bundle scene.
    /// </summary>
    public string SceneName = "ARScene";

    void Start()
    {
        ContentDownloader.InvitationMarkerXmlPath = Application.streamingAssetsPath + "/invitation/marker/invitation-marker.xml";
        ContentDownloader.LanyardMarkerXmlPath = Application.streamingAssetsPath + "/lanyard/marker/lanyard-marker.xml";
        ContentDownloader.WifiMarkerXmlPath = Application.streamingAssetsPath + "/wifi/marker/wifi-marker.xml";
        ContentDownloader.UnveilMarkerXmlPath = Application.streamingAssetsPath + "/unveil/marker/unveil-marker.xml";

        ContentDownloader.InvitationVideo0Path = Application.streamingAssetsPath + "/video/invitation.mp4";
        ContentDownloader.UnveilVideo0Path = Application.streamingAssetsPath + "/video/unveil-0.mp4";
        ContentDownloader.UnveilVideo1Path = Application.streamingAssetsPath + "/video/unveil-1.mp4";

        ContentDownloader.InvitationPath = Application.streamingAssetsPath + "/invitation/android/invitation";
        ContentDownloader.LanyardPath = Application.streamingAssetsPath + "/lanyard/android/lanyard";
        ContentDownloader.WifiPath = Application.streamingAssetsPath + "/wifi/android/wifi";
        ContentDownloader.UnveilPath = Application.streamingAssetsPath + "/unveil/android/unveil";


        Debug.Log(ContentDownloader.InvitationMarkerXmlPath);

        // These calls run before any Add_ call, so whatever they reset or apply happens ahead of
        // the new entries below.
        GenericSingletonClass<UnveilARManager>.Instance.ApplyServerParameterSetting();
        GenericSingletonClass<ARContentManager>.Instance.ReleaseContents(true);
        GenericSingletonClass<ARContentManager>.Instance.ClearList();

        // All four flags are set to true here, so each of the four blocks below runs and every set
        // is registered.
        ContentDownloader.isInvitation = true;
        ContentDownloader.isWifi = true;
        ContentDownloader.isLanyard = true;
        ContentDownloader.isUnveil = true;

        if (ContentDownloader.isInvitation == true)
        {
            GenericSingletonClass<ARContentManager>.Instance.Add_AssetBundle("invitaton", ContentDownloader.InvitationPath, 0);
            GenericSingletonClass<ARContentManager>.Instance.Add_MarkerSet("invitation", ContentDownloader.InvitationMarkerXmlPath, 0);
        }
        if (ContentDownloader.isWifi == true)
        {
            GenericSingletonClass<ARContentManager>.Instance.Add_AssetBundle("wifi", ContentDownloader.WifiPath, 0);
            GenericSingletonClass<ARContentManager>.Instance.Add_MarkerSet("wifi", ContentDownloader.WifiMarkerXmlPath, 0);
        }

        if (ContentDownloader.isLanyard == true)
        {
            GenericSingletonClass<ARContentManager>.Instance.Add_AssetBundle("lanyard", ContentDownloader.LanyardPath, 0);
            GenericSingletonClass<ARContentManager>.Instance.Add_MarkerSet("lanyard", ContentDownloader.LanyardMarkerXmlPath, 0);
        }

        if (ContentDownloader.isUnveil == true)
        {
            GenericSingletonClass<ARContentManager>.Instance.Add_AssetBundle("unveil", ContentDownloader.UnveilPath, 0);
            GenericSingletonClass<ARContentManager>.Instance.Add_MarkerSet("unveil", ContentDownloader.UnveilMarkerXmlPath, 0);
        }

        // Started last because LoadingARScene reads GetBundleList only after its first load, by
        // which time every entry above is queued.
        StartCoroutine(LoadingARScene());

    }

    void SceneManager_sceneUnloaded(Scene scene)
    {
        // The handler fires for every unloaded scene, so it stays subscribed until the one named
        // "ARTest" goes.
        if (scene.name == "ARTest")
        {
            ARLoader.bIsLoading = false;
            SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;
        }

    }

    IEnumerator LoadingARScene()
    {
        ARLoader.bIsLoading = true;
        // ARManager waits on this flag; it stays true until this "ARTest" scene is unloaded, and the
        // handler then detaches itself.
        SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;

        // Captured before loading; additive loading leaves the active scene unchanged, so this is
        // the starting scene that is unloaded at the end.
        Scene loadingScene = SceneManager.GetActiveScene();

        AsyncOperation async = SceneManager.LoadSceneAsync(this.SceneName, LoadSceneMode.Additive);
        async.allowSceneActivation = true;
        yield return async;

        Scene arScene = SceneManager.GetSceneByName(this.SceneName);

        //load asset bundle scene
        List<AssetBundleContent> assetContents = GenericSingletonClass<ARContentManager>.Instance.GetBundleList();
        foreach (AssetBundleContent content in assetContents)
        {
            // Loads synchronously; a null result skips the entry and leaves its assetBundle unset.
            AssetBundle bundle = AssetBundle.LoadFromFile(content.filepath);
            if(bundle != null)
            {
                content.assetBundle = bundle;
                string[] scenes = bundle.GetAllScenePaths();
                if (scenes.Length > 0) //하나의 씬만 만듭니다.
                {
                    // Scenes load by file name, so a path such as "Assets/Scenes/wifi.unity"
                    // becomes "wifi".
                    string scene = System.IO.Path.GetFileNameWithoutExtension(scenes[0]);
                    async = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
                    async.allowSceneActivation = true;
                    yield return async;

                    Scene downloadScene = SceneManager.GetSceneByName(scene);
                    // Moves the bundle scene's root objects into arScene and removes the emptied
                    // source scene.
                    SceneManager.MergeScenes(downloadScene, arScene);
                }
            }
        }
        // Runs only after every bundle is merged; unloading raises sceneUnloaded, which clears the
        // flag when the name is "ARTest".
        async = SceneManager.UnloadSceneAsync(loadingScene);
        yield return async;
    }

}
