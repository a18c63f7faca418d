/*
 * Opens the privacy policy page with the system's URL handler.
 */
using UnityEngine;
using UnityEngine.UI;
public class PolicyPopup : MonoBehaviour
{
  public void OpenPolicyDetail()
  {
    Application.OpenURL("http://www.quavilor.com/us/common/privacy.html");
  }

}
