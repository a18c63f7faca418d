/*
 * Holds serializable camera settings (a post-processing profile, a glow flag and glow parameters).
 * On request, it switches on the main camera's MKGlowFree component when the glow flag is set.
 */
using System;

using UnityEngine;
using Vuforia;

using MK.Glow;
using UnityEngine.PostProcessing;

[Serializable]
public class CameraContent
{
    public PostProcessingProfile profile;
    public bool useGlow;

    public GlowParameter glowParamter;
}

[Serializable]
public class GlowParameter
{
    public LayerMask GlowLayer = -1;

    public GlowType GlowType = GlowType.Selective;
    public Color GlowTint = new Color(1, 1, 1, 0.0f);

    public float BlurSpreadInner = 0.6f;

    /// <summary>
    /// Range limits the Inspector slider to 1 through 10 iterations.
    /// </summary>
    [Range(1, 10)]
    public int BlurIterations = 5;
    public float GlowIntensityInner = 0.4f;

    [Range(1, 4)]
    public int Samples = 2;
}

public class ARContent : MonoBehaviour
{
    // camera components
    public CameraContent cameraContent;

    // marker mapping
    public TargetMapper[] mapper;

    // Use this for initialization
    void Start()
    {

    }

    public void SetCameraParameter()
    {
        // Camera.main is null when no camera is tagged MainCamera, and then nothing is changed.
        Camera camera = Camera.main;
        if (camera)
        {
            // Glow is only switched on here. With useGlow false, the component keeps whatever
            // enabled state it already had.
            if (cameraContent.useGlow)
            {
                MKGlowFree glow = camera.GetComponent<MKGlowFree>();
                if (glow)
                {
                    glow.enabled = true;
                }
            }

            PostProcessingBehaviour behaviour = camera.GetComponent<PostProcessingBehaviour>();
        }
    }
}
