/*
 * Loads the scene named in scenename, replacing all loaded scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ARCloseBtn : MonoBehaviour {

    public string scenename;

    public void LoadScene()
    {
        SceneManager.LoadScene(scenename);

    }
}
