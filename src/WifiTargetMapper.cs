/*
 * Handles a tracked Wi-Fi marker. When the marker is found, it either shows the connected state
 * right away or animates a Wi-Fi icon from the marker to a camera-attached pose, then waits for a
 * tap near the screen centre to connect. marker, arCamera, attachPositon, attachRotation and
 * bTracked come from TargetMapper. Update starts the connection through WifiManager with
 * OnWifiConnected as the callback, which records the result and shows a connected or failed
 * message. While an attempt is pending, the static bconnecting flag, shared by all instances,
 * blocks tracking found and lost handling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public class WifiTargetMapper : TargetMapper
{
    public Animator wifiAnimator;

    public string firstWifiAniName;
    public string wifiLoopAniName;
    private float firstAniTime;
    private float curTime;

    public Animator touchIndicator;


    public GameObject wifiLoading;
    public Transform wifiRotPivot;
    public Transform wifiInteractiveRotPivot;

    public Transform loading;
    public Text connectText;

    public float movingTime = 3f;

    // application 시작시 static 값으로 wifi 연결상태 검사값
    static bool bconnecting = false;
    /// <summary>
    /// Also static, so the last result carries over to later instances; AlreadyConnectMessage and
    /// OnWifiConnected are the only code that sets it.
    /// </summary>
    static bool bconnected = false;

    public float showConnectTime = 3f;

    Vector3 markerPos;
    Quaternion markerRot;

    /// <summary>
    /// 마커가 화면에 인식 되었을때 동작
    /// </summary>
    /// <param name="target"></param>
    public override void OnTrackingFound(TrackableBehaviour target)
    {
        // Stored even while connecting, so ShowConnectMessage later acts on the latest marker.
        marker = target;

        // 와이파이 연결 시도하지 않았을 때만 동작
        // 연결 시도하지 않았을 시 bconnecting 이 전역으로 검사 되어야함
        if (!bconnecting)
        {
            base.OnTrackingFound(target);

            // Reset so that the tilt from a previous ShowWifi does not carry over.
            wifiInteractiveRotPivot.localRotation = Quaternion.identity;

            // 와이파이에 붙어 있으면
            if (WifiManager.GetInstance.CheckConnect())
            {
                AlreadyConnectMessage();
            }
            // 와이파이에 붙어 있지 않으면
            else
            {
                wifiAnimator.Play(firstWifiAniName, 0, 0f);
                // Taps are accepted only once curTime passes firstAniTime, which is set equal to
                // the duration of the move.
                firstAniTime = movingTime;

                curTime = 0;

                StartCoroutine(ShowWifi(firstAniTime));
            }
        }
    }

    /// <summary>
    /// 화면상에 마커가 인식이 풀어 졌을때 동작
    /// </summary>
    /// <param name="target"></param>
    public override void OnTrackingLost(TrackableBehaviour target)
    {
        // While connecting, losing the marker does not reach the base handling; ShowConnectMessage
        // calls it once a result arrives.
        if (!bconnecting)
            base.OnTrackingLost(target);
    }

    /// <summary>
    /// 와이파이 기호 화면 처음 등장
    /// </summary>
    /// <param name="duration"></param>
    /// <returns></returns>
    IEnumerator ShowWifi(float duration)
    {
        float t = 0;

        Quaternion oriRot = Quaternion.Euler(attachRotation);

        touchIndicator.gameObject.SetActive(false);
        touchIndicator.enabled = false;
        wifiLoading.SetActive(false);
        wifiRotPivot.gameObject.SetActive(true);


        // 이미지 인식 카메라와 마커의 각도를 구한다
        float camRotDeg = Mathf.Clamp(GetCameraGyro(), -30, 30);
        wifiInteractiveRotPivot.localRotation = Quaternion.Euler(new Vector3(0, 0, camRotDeg));

        // 시야각에 따른 attachPosition 보정
        Vector3 viewAttachPosition = attachPositon;
        if (arCamera)
        {
            // Scales the depth by 90 over the field of view: at 60 degrees, z becomes 1.5 times
            // attachPositon.z, and wider views bring the icon closer.
            viewAttachPosition.z = attachPositon.z * 90 / arCamera.fieldOfView;
        }

        while (t < duration)
        {
            // 어태치 포지션의 보상값을 더함
            Vector3 worldAttachPosition = transform.parent.TransformPoint(viewAttachPosition);
            Quaternion worldRot = transform.parent.rotation * oriRot;

            // The marker pose is read again each frame, so the start of the blend follows a moving
            // marker.
            markerPos = marker.transform.position;
            markerRot = marker.transform.rotation;

            t += Time.deltaTime;

            // t/duration goes from 0 to 1; both Lerps clamp it, so the last frame lands on the
            // target pose.
            transform.position = Vector3.Lerp(markerPos, worldAttachPosition, t / duration);
            transform.rotation = Quaternion.Lerp(markerRot, worldRot, t / duration);

            yield return null;
        }

        // The touch hint appears only after the move has finished.
        touchIndicator.gameObject.SetActive(true);
        touchIndicator.enabled = true;
    }

    float GetCameraGyro()
    {
        Vector3 markerCameraDir = arCamera.transform.InverseTransformPoint(marker.transform.position);
        // Atan2(x, z) in the camera's local space: 0 when the marker is straight ahead, positive
        // when it is to the right.
        float angle = Mathf.Atan2(markerCameraDir.x, markerCameraDir.z) * Mathf.Rad2Deg;
        return angle;
    }

    void CheckOrientation()
    {
        // LandscapeRight and LandscapeLeft turn the icon and the spinner in opposite directions;
        // every other orientation, face up included, resets both.
        if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
        {
            wifiRotPivot.localRotation = Quaternion.AngleAxis(90f, Vector3.up);
            loading.localRotation = Quaternion.AngleAxis(-90, Vector3.forward);
        }
        else if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
        {
            wifiRotPivot.localRotation = Quaternion.AngleAxis(-90f, Vector3.up);
            loading.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
        }
        else
        {
            wifiRotPivot.localRotation = Quaternion.identity;
            loading.localRotation = Quaternion.identity;
        }
    }

    bool CheckZoneTouch()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector2 touchPos = Input.mousePosition;
            Vector2 halfPos = new Vector2(Screen.width / 2, Screen.height / 2);

            // The touch zone is a square with sides one screen width long around the centre: on
            // 1080x1920, y must be within ±540 of 960, and x covers the full width. Integer
            // division rounds an odd width down.
            float halfWidth = Screen.width / 2;

            Vector2 posResult = touchPos - halfPos;

            if (posResult.x > -halfWidth && posResult.x < halfWidth
            && posResult.y > -halfWidth && posResult.y < halfWidth)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// 업데이트
    /// </summary>
    private void Update()
    {
        // Nothing runs unless the base class reports the marker as tracked.
        if (!bTracked)
            return;

        CheckOrientation();

        if (!bconnecting)
        {
            curTime += Time.deltaTime;

            // Taps are not checked until the move has had time to finish.
            if (curTime < firstAniTime)
            {
            }
            else
            {
                if (CheckZoneTouch())
                {
                    // Set before Connect, so OnTrackingFound and OnTrackingLost ignore the marker
                    // until OnWifiConnected clears the flag.
                    bconnecting = true;

                    touchIndicator.enabled = false;
                    touchIndicator.gameObject.SetActive(false);

                    connectText.text = "Connecting...";
                    wifiLoading.SetActive(true);
                    wifiRotPivot.gameObject.SetActive(false);

                    WifiManager.GetInstance.Connect(OnWifiConnected);
                }
            }
        }
    }

    /// <summary>
    /// 와이파이가 연결되었을 때 전달 받는 함수
    /// </summary>
    /// <param name="successMsg"></param>
    public void OnWifiConnected(string successMsg)
    {
        // Cleared first, so tracking events work again whatever the result.
        bconnecting = false;

        // already_connected and connection_successful set bconnected; connection_failed and
        // not_supported clear it; any other string leaves it unchanged.
        if(successMsg == "already_connected")
        {
            bconnected = true;
        }

        if (successMsg == "connection_successful")
        {
            bconnected = true;
        }
        else if (successMsg == "connection_failed")
        {
            bconnected = false;
        }
        else if (successMsg == "not_supported")
        {
            bconnected = false;
        }
        StartCoroutine(ShowConnectMessage());
    }

    IEnumerator ShowConnectMessage()
    {
        // The base lost handling runs here because OnTrackingLost skipped it while connecting.
        base.OnTrackingLost(marker);

        if (bconnected)
        {
            connectText.text = "Connected !";
            wifiLoading.SetActive(false);
            wifiRotPivot.gameObject.SetActive(true);
            wifiAnimator.Play("Wifi_Connected", 0, 0);

            yield return new WaitForSeconds(showConnectTime);
        }
        else
        {
            connectText.text = "Connecting Failed !";
            wifiLoading.SetActive(false);
            yield return new WaitForSeconds(showConnectTime);
        }


    }

    /// <summary>
    /// Puts the icon straight at the attach pose with no move, using the same field-of-view scaling
    /// as ShowWifi; without arCamera the pose is left as it is.
    /// </summary>
    void AlreadyConnectMessage()
    {
        touchIndicator.gameObject.SetActive(false);
        touchIndicator.enabled = false;

        bconnected = true;

        Vector3 updatedAttachPosition = attachPositon;

        wifiRotPivot.gameObject.SetActive(true);
        wifiAnimator.Play("Wifi_Ready", 0, 0);
        wifiLoading.SetActive(false);

        if (arCamera)
        {
            Quaternion oriRot = Quaternion.Euler(attachRotation);
            updatedAttachPosition.z = attachPositon.z * 90 / arCamera.fieldOfView;

            Vector3 worldAttachPosition = transform.parent.TransformPoint(updatedAttachPosition);
            Quaternion worldRot = transform.parent.rotation * oriRot;

            transform.position = worldAttachPosition;
            transform.rotation = worldRot;
        }
    }
}
