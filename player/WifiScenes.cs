// The Wi-Fi bundle scene and the AR developer screens of the build (ARTest, ARContentLoader), with the objects and fields their scripts read.
using UnityEngine;

public static class WifiScenes
{
    public static void Register()
    {
    }
}
