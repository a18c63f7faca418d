/*
 * Moves a Wi-Fi icon through a timed sequence each time the object is enabled: a wait, a move in
 * front of the camera, a repeating tap prompt, then a loading spinner and the connected pose.
 * OnEnable resets the pivot and UI and starts CheckAnimationFrame. That waits prevAnimTime and
 * starts MoveToCamera, which in turn starts PlayLoop. isRestrictClick gates onClick: PlayLoop
 * clears it, and onClick sets it again, stops the loop and starts WifiLoadingProgress. OnDisable
 * stops every coroutine, so the next enable starts the chain from the beginning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WifiAnimationControl : MonoBehaviour
{
    public Transform wifiPivot;

    public string wifiAniName = "Wifi_animation";
    // 카메라로 이동하는 시간
    public float moveTime = 3f;
    // 클릭 가능하기 전까지 걸리는 시간
    public float clickStartTime = 5f;
    // 와이파이 아이콘이 움직이는 시간
    public float loopTime = 3f;
    public string firstWifiAniName;
    // 와이파이 아이콘이 움직일 시간(0초~0.6초 (0.3f))
    public float loopAniFrame = 0.3f;
    // 연결된 서모양이 고정 될 때의 애니메이션 시간
    public float connectedAniFrame = 0.9f;
    // 로딩화면 시간
    public float loadingTime = 5f;
    public float moveSpeed = 0.3f;

    public float curTime;
    /// <summary>
    /// Delay in seconds before the icon starts moving toward the camera.
    /// </summary>
    public float prevAnimTime = 1f;

    public Renderer guideTap;

    public Canvas loadingCanvas;
    public GameObject loadingObject;
    public Image loadingIndicator;

    private Animator animator;

    private Coroutine CheckFrameRoutine;
    private Coroutine PlayLoopRoutine;
    private Coroutine LoadingRoutine;

    /// <summary>
    /// While true, onClick does nothing; it starts true, so taps before the loop begins are
    /// ignored.
    /// </summary>
    public  bool isRestrictClick = true;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        Input.gyro.enabled = true;
    }

    private void OnEnable()
    {
        var animinfo = animator.GetCurrentAnimatorClipInfo(0);

        GuideTapSetActive(false);
        loadingCanvas.enabled = false;
        loadingObject.SetActive(false);

        Debug.Log("prevAnimTime: " + prevAnimTime);

        // Resets the pivot so that an enable after a move that was cut short starts from the same
        // pose.
        wifiPivot.localRotation = Quaternion.identity;
        wifiPivot.localPosition = Vector3.zero;

        CheckFrameRoutine = StartCoroutine(CheckAnimationFrame());
    }

    void GuideTapSetActive(bool value){
        if(value){
            guideTap.enabled = true;
            guideTap.GetComponent<Animator>().enabled = true;
        }else{
            guideTap.enabled = false;
            guideTap.GetComponent<Animator>().enabled = false;
        }        
    }

    private void OnDisable()
    {
        // Stops whichever step of the chain is running.
        StopAllCoroutines();
        wifiPivot.localPosition = Vector3.zero;
    }

    IEnumerator CheckAnimationFrame()
    {
        yield return new WaitForSeconds(prevAnimTime);

        StartCoroutine(MoveToCamera(moveTime));
    }

    IEnumerator PlayLoop(float startFrame)
    {
        StopCoroutine(CheckFrameRoutine);

        isRestrictClick = false;

        loadingCanvas.enabled = true;

        GuideTapSetActive(true);

        // Loops until onClick sets isRestrictClick. Each pass restarts the clip at normalized time
        // startFrame (0.3 is 30% into the clip) and then waits loopTime seconds.
        while (!isRestrictClick)
        {
            curTime = GetCurrentAnimatorPlayTime(animator);

            animator.Play(wifiAniName, 0, startFrame);
            yield return new WaitForSeconds(loopTime);
        }
    }

    IEnumerator WifiLoadingProgress(float loadTime)
    {
        loadingObject.SetActive(true);
        float time = 0;

        // Freezes the clip (speed 0) at connectedAniFrame minus 0.4: for example, 0.9 - 0.4 = 0.5
        // of the clip while the spinner turns.
        animator.Play(wifiAniName, 0, connectedAniFrame - 0.4f);
        animator.speed = 0;
        // 로딩 시간동안 회전시킨다
        while (time < loadTime)
        {
            time += Time.deltaTime;
            // Turns 180 degrees per second, so the default 5 s spins it 900 degrees, two and a
            // half turns.
            loadingIndicator.transform.Rotate(Vector3.forward, 180 * Time.deltaTime);
            yield return null;
        }

        loadingObject.SetActive(false);
        loadingCanvas.enabled = false;
        animator.speed = 1;

        // Speed is restored before the jump, so the clip plays on from connectedAniFrame.
        animator.Play(wifiAniName, 0, connectedAniFrame);
    }

    // 현재 재생중인 AnimationClip 이 재생된 시간을 구한다.
    float GetCurrentAnimatorPlayTime(Animator anim)
    {
        AnimatorStateInfo animatorInfo = anim.GetCurrentAnimatorStateInfo(0);
        AnimatorClipInfo[] animatorClipInfo = anim.GetCurrentAnimatorClipInfo(0);

        // Clip length times normalizedTime gives seconds, and normalizedTime counts loops: a 2 s
        // clip at 1.5 gives 3 s. Layer 0 must have at least one clip, or indexing [0] fails.
        return animatorClipInfo[0].clip.length * animatorInfo.normalizedTime;
    }

    IEnumerator MoveToCamera(float duration)
    {
        float dTime = 0;
        Transform cam = Camera.main.transform;
        // Set as the pivot's localRotation on every frame of the move, to cancel the rotation of
        // this object's parent.
        Quaternion parentRot = Quaternion.Inverse(transform.parent.rotation);

        // The start point is this object's position, while the object that moves is the pivot.
        Vector3 sPos = transform.position;
        Quaternion sRot = transform.localRotation;

        float dt = 0;

        while (dTime < duration)
        {
            // The target is recomputed each frame one unit in front of the camera, so the icon
            // follows the camera during the move.
            Vector3 tPos = cam.position + cam.forward * 1f;
            Quaternion tRot = cam.rotation;

            dTime += Time.deltaTime;
            // dt runs from 0 to 1 over duration: with moveTime 3, at 1.5 s it is 0.5. The last
            // frame may push it slightly past 1, which Vector3.Lerp clamps.
            dt = dTime / duration;

            wifiPivot.position = Vector3.Lerp(sPos, tPos, dt);

            wifiPivot.localRotation = parentRot;

            yield return null;
        }

        PlayLoopRoutine = StartCoroutine(PlayLoop(loopAniFrame));
    }

    public void onClick()
    {
        // Ignored until PlayLoop has started, and again after the first tap it accepts.
        if (isRestrictClick)
            return;

        GuideTapSetActive(false);
        
        isRestrictClick = true;
        StopCoroutine(PlayLoopRoutine);

        LoadingRoutine = StartCoroutine(WifiLoadingProgress(loadingTime));
    }
}
