/*
 * Resets stored player preferences and content version keys, initializes the client and content
 * downloader singletons, and subscribes to server API events on Start, unsubscribing on destroy.
 * The public methods check the wifi connection, ask whether content can be downloaded and log each
 * content path and version, or start a download. Each per-file success or failure callback from
 * that download feeds a shared pair of counters used for progress and completion. Results go to
 * the Unity log and to the debugText label.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownloadTest : MonoBehaviour {
    public Text debugText;

    private int downloadCount;      // 개별 다운로드 카운트.
    private int downloadSuccessCount; // 다운로드 완료 카운트.

    private void Start() {
        // 쿠키 정보 원래대로 설정.(테스트를 위해.)
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetString("qrimage", "Y");
        PlayerPrefs.SetString("x-unpacked-uid", "YOUR_UID");
        PlayerPrefs.SetString("x-unpacked-token", "YOUR_TOKEN");
        // 버전 설정값 없이 초기 다운로드 테스트.
        PlayerPrefs.DeleteKey("invitation.mp4-version");
        PlayerPrefs.DeleteKey("marker.dat-version");
        PlayerPrefs.DeleteKey("marker.xml-version");

        ClientManager.GetInstance.Init();
        ContentDownloader.GetInstance.Init();

        // 서버 API 결과 Callback 함수.
        ServerAPIEvent.ServerAPIEventHandler += OnServerAPIEventHandler;
    }

    private void OnDestroy() {
        // The event is reached through its type, so removing the handler here stops it from
        // calling this component after it is destroyed.
        ServerAPIEvent.ServerAPIEventHandler -= OnServerAPIEventHandler;
    }

    public void CheckWIFI()
    {
        string ret = WifiManager.GetInstance.CheckConnect().ToString();
        AddDebugText("QUAVILOR WIFI CONNECTED : " + ret);
    }

    protected virtual void OnServerAPIEventHandler(object sender, ServerAPIEventArgs e) {
        // 서버에서 Assetbundle 정보 획들.
        if (e.Status == "assetbundle") {
        }
    }

    private void AddDebugText(string str)
    {
        // Each call appends one line, and nothing here clears the label. debugText must be
        // assigned, or this throws.
        debugText.text += str + "\n";
    }

    public void GetAssetBundleData() {
        downloadCount = 0;
        // 다운로드 체크.
        ContentDownloader.GetInstance.DownloadContentCheck((download) => {
            Debug.Log("Download Enable : " + download);
            AddDebugText("Download Enable : " + download);

            Debug.Log("ContentDownloader.InvitationPath : " + ContentDownloader.InvitationPath);
            Debug.Log("ContentDownloader.InvitationVersion : " + ContentDownloader.InvitationVersion);

            Debug.Log("ContentDownloader.WifiPath : " + ContentDownloader.WifiPath);
            Debug.Log("ContentDownloader.WifiVersion : " + ContentDownloader.WifiVersion);

            Debug.Log("ContentDownloader.UnveilPath : " + ContentDownloader.UnveilPath);
            Debug.Log("ContentDownloader.UnveilVersion : " + ContentDownloader.UnveilVersion);

            Debug.Log("ContentDownloader.LanyardPath : " + ContentDownloader.LanyardPath);
            Debug.Log("ContentDownloader.LanyardVersion : " + ContentDownloader.LanyardVersion);
        });
    }

    // Assetbundle Data 다운로드.
    public void DownloadAssetBundleData()
    {
        // Both counters restart at zero before each run, so the progress and completion checks
        // count only this download.
        downloadCount = 0;
        downloadSuccessCount = 0;

        ContentDownloader.GetInstance.StartDownLoad(
            (filename, filepath) =>
            {
                Debug.Log("file name : " + filename);
                AddDebugText("Download Enable : " + filepath);
                // Success and failure callbacks each count once toward DownloadMaxNumber.
                DownloadCompleteCheck(true);
            },
            (fail) =>
            {
                Debug.Log("Download Error : " + fail);
                DownloadCompleteCheck(false);
            });

    }

    // 다운로드 완료 체크.
    private void DownloadCompleteCheck(bool success) {
        downloadCount++;

        if (success)
            downloadSuccessCount++;

		// percent 가 필요할때.
        float per = (float)this.downloadCount / ContentDownloader.DownloadMaxNumber;
        // Failures also advance the percentage. With DownloadMaxNumber 4, three callbacks give 3/4
        // = 0.75. The float cast keeps this from truncating to 0.
        AddDebugText("Download Percent : " + per);

        // Completion is logged only after every expected callback has arrived and all of them
        // succeeded. With one failure out of four, nothing is logged.
        if(downloadCount == ContentDownloader.DownloadMaxNumber)
            if (downloadCount == downloadSuccessCount)
                Debug.Log("Download Complete!!!");
    }

    void Update()
    {

    }
}        
