// The AR scenes of the build: ARLoading, ARScene and the bundle scenes, with the objects and fields their scripts read.
using UnityEngine;

public static class ARScenes
{
    public static void Register()
    {
    }
}
