/*
 * Fills ContentDownloader's static paths, registers the enabled AR asset bundles and marker sets,
 * then loads the AR scene additively on top of the current one. Start resets ARContentManager and
 * adds one bundle and one marker entry for each enabled flag before it starts LoadingARScene,
 * which reads that same bundle list. For each bundle, the coroutine downloads it or reads it from
 * cache, loads its first scene additively and merges that scene into the AR scene. The scene that
 * was active at the start is unloaded last, and bIsLoading is cleared only when a scene named
 * ARLoading unloads.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ARLoader : MonoBehaviour
{
    public UnityEngine.UI.Image loadIndicator;

    public string SceneName = "ARScene";

    /// <summary>
    /// Static, so every instance shares it: true from the start of LoadingARScene until a scene
    /// named ARLoading is unloaded.
    /// </summary>
    public static bool bIsLoading = false;

    // Use this for initialization
    void Start()
    {

        ContentDownloader.InvitationMarkerXmlPath = @"invitation-marker";
        ContentDownloader.LanyardMarkerXmlPath = @"lanyard-marker";
        ContentDownloader.WifiMarkerXmlPath = @"wifi-marker";
        ContentDownloader.UnveilMarkerXmlPath = @"unveil-marker";

        ContentDownloader.InvitationVideo0Path = @"jar:file://" + Application.dataPath + "!/assets/invitation/video/invitation.mp4";
        ContentDownloader.UnveilVideo0Path = @"jar:file://" + Application.dataPath + "!/assets/unveil/video/unveil-0.mp4";

        ContentDownloader.InvitationPath = @"jar:file://" + Application.dataPath + "!/assets/invitation/android/invitation";
        ContentDownloader.LanyardPath = @"jar:file://" + Application.dataPath + "!/assets/lanyard/android/lanyard";
        ContentDownloader.WifiPath = @"jar:file://" + Application.dataPath + "!/assets/wifi/android/wifi";
        ContentDownloader.UnveilPath = @"jar:file://" + Application.dataPath + "!/assets/unveil/android/unveil";

        GenericSingletonClass<UnveilARManager>.Instance.ApplyServerParameterSetting();

        // Done before the Add_ calls below, so the list that LoadingARScene reads is rebuilt from
        // the current flags.
        GenericSingletonClass<ARContentManager>.Instance.ReleaseContents(true);
        GenericSingletonClass<ARContentManager>.Instance.ClearList();

        // Each flag is checked on its own, so several content sets can be registered in one pass.
        if (ContentDownloader.isInvitation)
        {
            GenericSingletonClass<ARContentManager>.Instance.Add_AssetBundle("invitaton", ContentDownloader.InvitationPath, 0);
            GenericSingletonClass<ARContentManager>.Instance.Add_MarkerSet("invitation", ContentDownloader.InvitationMarkerXmlPath, 0);

        }
        if (ContentDownloader.isWifi)
        {
            ClientManager.GetInstance.ServerAPI_S80();

            GenericSingletonClass<ARContentManager>.Instance.Add_AssetBundle("wifi", ContentDownloader.WifiPath, 0);
            GenericSingletonClass<ARContentManager>.Instance.Add_MarkerSet("wifi", ContentDownloader.WifiMarkerXmlPath, 0);
        }
        if (ContentDownloader.isLanyard)
        {
            GenericSingletonClass<ARContentManager>.Instance.Add_AssetBundle("lanyard", ContentDownloader.LanyardPath, 0);
            GenericSingletonClass<ARContentManager>.Instance.Add_MarkerSet("lanyard", ContentDownloader.LanyardMarkerXmlPath, 0);
        }
        if (ContentDownloader.isUnveil)
        {
            GenericSingletonClass<ARContentManager>.Instance.Add_AssetBundle("unveil", ContentDownloader.UnveilPath, 0);
            GenericSingletonClass<ARContentManager>.Instance.Add_MarkerSet("unveil", ContentDownloader.UnveilMarkerXmlPath, 0);
        }
        
        StartCoroutine(LoadingARScene());
    }

    /// <summary>
    /// Removes itself once the ARLoading scene unloads, so it runs for that one unload only; other
    /// scene unloads are ignored.
    /// </summary>
    void SceneManager_sceneUnloaded(Scene scene)
    {
        if (scene.name == "ARLoading")
        {
            bIsLoading = false;
            SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;
        }
    }

	IEnumerator LoadingARScene()
    {
        bIsLoading = true;
        
        SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
        // Read before the additive load, which does not change the active scene, so this is the
        // scene unloaded at the end.
        Scene loadingScene = SceneManager.GetActiveScene();
        // Additive mode keeps the current scene alive while the AR scene and the bundle scenes
        // load.
        AsyncOperation async = SceneManager.LoadSceneAsync(SceneName, LoadSceneMode.Additive);

        async.allowSceneActivation = true;
        yield return async;

        // Looked up only after the await, when the load has finished.
        Scene arScene = SceneManager.GetSceneByName(SceneName);
        
        List<AssetBundleContent> assetContents = GenericSingletonClass<ARContentManager>.Instance.GetBundleList();

        foreach(AssetBundleContent content in assetContents)
        {
            // Version 0: once a bundle is cached for this path, the cached copy is reused instead
            // of being downloaded again.
            WWW www = WWW.LoadFromCacheOrDownload(content.filepath, 0);

            yield return www;

            AssetBundle bundle = www.assetBundle;
            // Disposing the WWW after reading assetBundle leaves the bundle loaded;
            // content.assetBundle keeps the reference.
            www.Dispose();

            // A null bundle, such as from a failed download, is skipped and the loop moves on to
            // the next entry.
            if(bundle!=null)
            {
                Debug.Log("Load AssetBundle");
                content.assetBundle = bundle;

                string[] scenes = bundle.GetAllScenePaths();

                if(scenes.Length>0)
                {
                    // Only the first scene in the bundle is used, and its file name without
                    // extension is the scene name: for example, Assets/Wifi/WifiScene.unity gives
                    // WifiScene.
                    string scene = Path.GetFileNameWithoutExtension(scenes[0]);

                    async = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
                    async.allowSceneActivation = true;
                    yield return async;

                    Scene downloadScene = SceneManager.GetSceneByName(scene);

                    // Moves the bundle scene's objects into the AR scene and removes the bundle
                    // scene, so all bundle content ends up in one scene.
                    SceneManager.MergeScenes(downloadScene, arScene);
                }
            }
        }

        // Unloading the original scene raises sceneUnloaded, which clears bIsLoading if that scene
        // is ARLoading.
        async = SceneManager.UnloadSceneAsync(loadingScene);
        yield return async;
    }
}
