/*
 * Asks the server for the state of a regular or 360 live stream and, when the reply arrives, opens
 * the stream URL or shows a message. LiveStream and LiveStream360 only send the requests. Replies
 * come back through ServerAPIEvent as statuses "s40" and "s41", which are handled in
 * OnServerAPIEventHandler.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveStreamPopup : MonoBehaviour
{
  public NativeShare share;
  /// <summary>
  /// These state strings are compared against the liveState fields in the server reply.
  /// </summary>
  string stream_off = "OFF";
  string stream_liveready = "LIVEREADY";
  string stream_liveon = "LIVEON";
  string stream_vodready = "VODREADY";
  string stream_vodon = "VODON";
  string stream_finish = "FINISH";
  string stream_default_msg = "The Live broadcast of Quavilor Unpacked is about to begin!";

  string stream_vodready_msg = "The replay of the live stream will be available soon. Please wait a few moments for the upload to process.";
  string stream_finish_msg = "Finished.";
  
  void Start()
  {
    ServerAPIEvent.ServerAPIEventHandler += OnServerAPIEventHandler;
  }

  void OnDestroy()
  {
    ServerAPIEvent.ServerAPIEventHandler -= OnServerAPIEventHandler;
  }

  protected virtual void OnServerAPIEventHandler(object sender, ServerAPIEventArgs e)
  {
    // Only a reply with code 200 acts; any other code is ignored without a message. LIVEON and
    // VODON open the URL, FINISH and VODREADY show their own messages, and OFF, LIVEREADY or any
    // unknown state show the default message.
    if(e.Status == "s40") {
      if(e.Metadata.meta.code == 200) {
        if(e.Metadata.result.liveState == stream_liveon || e.Metadata.result.liveState == stream_vodon) {
          Application.OpenURL(e.Metadata.result.liveUrl);
        }
        else if(e.Metadata.result.liveState == stream_finish) {
          share.ShowErrorAlert(string.Empty, stream_finish_msg);
        }
        else if(e.Metadata.result.liveState == stream_vodready ){
          share.ShowErrorAlert(string.Empty, stream_vodready_msg);
        }
        else {
          share.ShowErrorAlert(string.Empty, stream_default_msg);
        }
      }
    }
    else if(e.Status == "s41") {
      // Same rules as "s40", applied to the 360 state and URL fields.
      if(e.Metadata.meta.code == 200) {
        if(e.Metadata.result._360liveState == stream_liveon ||  e.Metadata.result._360liveState == stream_vodon) {
          Application.OpenURL(e.Metadata.result._360liveUrl);
        }
        else if(e.Metadata.result._360liveState == stream_finish) {
          share.ShowErrorAlert(string.Empty, stream_finish_msg);
        }
        else if(e.Metadata.result._360liveState == stream_vodready ){
          share.ShowErrorAlert(string.Empty, stream_vodready_msg);
        }
        else {
          share.ShowErrorAlert(string.Empty, stream_default_msg);
        }
      }
    }
  }

  public void LiveStream()
  {
    ClientManager.GetInstance.ServerAPI_S40();
  }

  public void LiveStream360()
  {
    ClientManager.GetInstance.ServerAPI_S41();
  }

  void Update()
  {
    
  }
}
