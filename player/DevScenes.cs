// The developer screens of the build, with the objects and fields their scripts read.
using UnityEngine;

public static class DevScenes
{
    public static void Register()
    {
    }
}
