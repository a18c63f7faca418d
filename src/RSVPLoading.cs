/*
 * Sets landscape orientation, waits one second, sets it again, and then loads the rsvp scene;
 * Start runs this once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RSVPLoading : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        StartCoroutine(LoadingRSVPScene());
    }

    IEnumerator LoadingRSVPScene()
    {
        Screen.orientation = ScreenOrientation.Landscape;
        yield return new WaitForSeconds(1f);
        Screen.orientation = ScreenOrientation.Landscape;
        SceneManager.LoadScene("rsvp");

    }
}
