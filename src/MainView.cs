/*
 * Runs a vertical three-screen pager in which a container of content views moves between three
 * snap heights by drag or tap. Horizontal drags are handed to a HorizontalScrollSnap. Start sizes
 * the snap heights from the screen ratio and places the contents, and the three drag handlers move
 * the container and pick a snap target. Update eases the container toward that target and turns
 * its height into a 0 to 2 value pushed to every content's SetViewState. It also turns short taps
 * near the top or bottom edge into page moves. The S50 reply, requested at start and on resume,
 * raises an update alert when the server lists a higher version.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;

public class MainView : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    /// <summary>
    /// Reference canvas width; heights and button sizes are scaled from the screen against it.
    /// </summary>
    public static int CANVAS_WIDTH = 1242;

    public Transform container;
    public ContentView[] contents;

    public HorizontalScrollSnap horizontal;

    private bool verticalDrag = false;
    private bool horizontalDrag = false;

    /// <summary>
    /// Set once a drag is classified as horizontal or vertical, locking that choice until OnEndDrag
    /// clears it.
    /// </summary>
    private bool checkDirect = false;

    //Fast swipe stuff
    bool _fastSwipeTimer = false;
    /// <summary>
    /// Counts frames, not seconds, while a drag is held; a release within _fastSwipeTarget frames
    /// can count as a fast swipe, and 300 frames is five seconds at 60 fps.
    /// </summary>
    int _fastSwipeCounter = 0;
    int _fastSwipeTarget = 300;

    private Vector2 dragDelta = Vector2.zero;
    List<Vector3> _positions;
    Vector3 _startPosition = new Vector3();
    private bool _lerp;
    private Vector3 _lerpTarget;
    /// <summary>
    /// Half the canvas height in canvas units; Start replaces the 960 default.
    /// </summary>
    float maxY = 960.0f;
    float maxTopY = 960.0f;
    float maxBottomY = -960.0f;

    /// <summary>
    /// Snap index captured at drag start, so a fast swipe moves one step from where the drag began.
    /// </summary>
    private int currentID = 1;

    private Rect upBtnRect = Rect.zero;
    private Rect dwBtnRect = Rect.zero;

    private Vector2 startTouchPos = Vector2.zero;

    /// <summary>
    /// Running container height during a vertical drag, clamped to the snap range.
    /// </summary>
    private float scrollY;

    public NativeShare nativeShare;

    bool bPaused = false;

    void Start()
    {
        ServerAPIEvent.ServerAPIEventHandler += OnServerAPIEventHandler;

        // Subscribed before the request so the reply is handled.
        ClientManager.GetInstance.ServerAPI_S50();

        Screen.orientation = ScreenOrientation.Portrait;

        SetNavBtnRect();

        // With width scaled to 1242, half the canvas height is 1242 * h / w / 2; e.g. a 1125 by
        // 2436 screen gives about 1344.7.
        maxY = CANVAS_WIDTH * Screen.height / (float)Screen.width / 2.0f;
        maxTopY = maxY;
        maxBottomY = -maxY;

        if (Screen.width == 1125 && Screen.height == 2436)
        {
            // That screen's top snap drops to about 1254.7, so the top and bottom snaps are no
            // longer symmetric.
            maxTopY -= 90.0f;
        }


        float[] posY = { maxTopY, 0.0f, maxBottomY };

        // posY has three entries, so contents must hold at most three views; index 0 sits at the
        // top height.
        for (int i = 0; i < contents.Length; i++)
        {
            ContentView content = contents[i];
            content.gameObject.transform.localPosition = new Vector3(0.0f, posY[i], 0.0f);
        }

        // Snap targets in the order top, middle, bottom; moving to a higher index means moving to
        // a lower height.
        _positions = new List<Vector3>();

        _positions.Add(new Vector3(0.0f, maxTopY, 0.0f));
        _positions.Add(new Vector3(0.0f, 0.0f, 0.0f));
        _positions.Add(new Vector3(0.0f, maxBottomY, 0.0f));
    }

    void OnApplicationPause(bool pause)
    {

        if (pause)
        {
            // app backgrounded
            bPaused = true;
        }
        else
        {
            // app foregrounded
            if (bPaused)
            {
                bPaused = false;

                // Only a resume that follows a real pause checks the version again.
                ClientManager.GetInstance.ServerAPI_S50();
            }
        }
    }

    void OnDestroy()
    {
        ServerAPIEvent.ServerAPIEventHandler -= OnServerAPIEventHandler;
    }

    protected virtual void OnServerAPIEventHandler(object sender, ServerAPIEventArgs e)
    {
        if (e.Status == "s50")
        {
            if (e.Metadata.meta.code == 200)
            {

                if (Application.platform == RuntimePlatform.Android)
                {
                    // Versions are compared part by part as numbers, so 1.10 is newer than 1.9.
                    System.Version version = new System.Version(Application.version);
                    // Application.version and the server's android field must both be valid
                    // System.Version strings, or the constructor throws.
                    System.Version serverversion = new System.Version(e.Metadata.result.android);

                    if(serverversion > version)
                    {
                        nativeShare.ShowUpdateAlert(string.Empty, "There is a newer version available for download. Please update the app by visiting the Google play store");
                    }

                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    System.Version version = new System.Version(Application.version);
                    System.Version serverversion = new System.Version(e.Metadata.result.iOS);

                    // Same check against the iOS field; an equal or older server version shows
                    // nothing.
                    if(serverversion > version)
                    {
                        nativeShare.ShowUpdateAlert(string.Empty, "There is a newer version available for download. Please update the app by visiting the Apple store");
                    }

                }
            }
        }

    }


    private void SetNavBtnRect()
    {
        // Button areas are in screen pixels, scaled from a 450 by 225 size on the 1242 reference;
        // e.g. a 1125 wide screen gives about 407.6 by 203.8, centred horizontally.
        float wratio = Screen.width / (float)CANVAS_WIDTH;
        float btnw = 450.0f * wratio;
        float btnh = 225.0f * wratio;

        float sw = Screen.width / 2.0f;
        float sh = Screen.height / 2.0f;

        float adjustY = 0;
        if (Screen.width == 1125 && Screen.height == 2436)
        {
            adjustY = -90.0f;
        }

        upBtnRect.x = sw - btnw / 2.0f;
        upBtnRect.width = btnw;
        // Screen y grows upward, so this strip sits at the top edge; the -90 adjustment lowers it
        // on a 1125 by 2436 screen.
        upBtnRect.y = Screen.height - btnh + adjustY;
        upBtnRect.height = Screen.height + adjustY;

        dwBtnRect.x = sw - btnw / 2.0f;
        dwBtnRect.width = btnw;
        dwBtnRect.y = 0;
        dwBtnRect.height = btnh;
    }

    private void Update()
    {
        if (_lerp)
        {
            // Covers 10 * deltaTime of the remaining gap each frame, about a sixth at 60 fps, and
            // stops once within 0.001.
            container.localPosition = Vector3.Lerp(container.localPosition, _lerpTarget, 10f * Time.deltaTime);

            if (Vector3.Distance(container.localPosition, _lerpTarget) < 0.001f)
            {
                _lerp = false;
            }
        }

        if (_fastSwipeTimer)
        {
            _fastSwipeCounter++;
        }

        // Maps the container height to 0 at the bottom snap, 1 at the middle and 2 at a
        // full-height top; each content interprets the value itself.
        float curViewState = (container.localPosition.y + maxY) / maxY;

        for (int i = 0; i < contents.Length; i++)
        {
            ContentView content = contents[i];
            content.SetViewState(curViewState);
        }

        if (Input.GetMouseButtonDown(0))
        {
            startTouchPos = Input.mousePosition;
        }

        if (Input.GetMouseButtonUp(0))
        {
            Vector2 upTouchPos = Input.mousePosition;


            float distanceBetweenTouches = Vector2.Distance(startTouchPos, upTouchPos);

            // A press that moves under 30 pixels counts as a tap, so longer drags never trigger
            // the edge buttons.
            if (distanceBetweenTouches < 30.0f)
            {
                // Taps near the top step to the next index and taps near the bottom step back;
                // both checks run on every tap.
                if (upBtnRect.Contains(Input.mousePosition))
                {
                    NextScreen();
                }

                if (dwBtnRect.Contains(Input.mousePosition))
                {
                    PreviousScreen();
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The back key sends the activity to the background through the Android player instead
            // of quitting.
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call<bool>("moveTaskToBack", true);
        }
    }

    public void NextScreen()
    {
        // Uses the snap nearest the container now, unlike NextScreenCommand, which uses the index
        // saved at drag start.
        if (CurrentScreen() < _positions.Count - 1)
        {
            _lerp = true;
            _lerpTarget = _positions[CurrentScreen() + 1];
        }
    }

    public void PreviousScreen()
    {
        if (CurrentScreen() > 0)
        {
            _lerp = true;
            _lerpTarget = _positions[CurrentScreen() - 1];
        }
    }

    void NextScreenCommand()
    {
        if (currentID < _positions.Count - 1)
        {
            _lerp = true;
            _lerpTarget = _positions[currentID + 1];
        }
    }

    void PrevScreenCommand()
    {
        if (currentID > 0)
        {
            _lerp = true;
            _lerpTarget = _positions[currentID - 1];
        }
    }

    /// <summary>
    /// Returns the nearest snap position; on a tie the earlier entry wins, and an empty list yields
    /// Vector3.zero.
    /// </summary>
    Vector3 FindClosestFrom(Vector3 recentPos)
    {
        Vector3 closest = Vector3.zero;
        float distance = Mathf.Infinity;

        foreach (Vector3 position in _positions)
        {
            if (Vector3.Distance(recentPos, position) < distance)
            {
                distance = Vector3.Distance(recentPos, position);
                closest = position;
            }
        }
        return closest;
    }

    public int CurrentScreen()
    {
        Vector3 pos = FindClosestFrom(container.localPosition);

        // FindClosestFrom returns a list entry, so IndexOf finds it; only an empty list gives -1.
        return _positions.IndexOf(pos);
    }


    public void OnBeginDrag(PointerEventData eventData)
    {
        horizontal.OnBeginDrag(eventData);

        // Stopping the ease lets the finger take over from any snap still in progress.
        _lerp = false;
        _startPosition = container.localPosition;

        scrollY = _startPosition.y;

        _fastSwipeCounter = 0;
        _fastSwipeTimer = true;

        currentID = CurrentScreen();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragDelta = Vector3.zero;

        verticalDrag = false;
        horizontalDrag = false;
        checkDirect = false;

        horizontal.OnEndDrag(eventData);

        _fastSwipeTimer = false;
        bool _fastSwipe = false;

        // A release within the frame limit after moving more than 100 units steps one screen in
        // the drag direction; otherwise the container eases to the nearest snap.
        if (_fastSwipeCounter <= _fastSwipeTarget)
        {
            if (Mathf.Abs(_startPosition.y - container.localPosition.y) > 100)
            {
                _fastSwipe = true;
            }
        }

        if (_fastSwipe)
        {
            // A positive difference means the container moved down, toward higher indexes.
            if (_startPosition.y - container.localPosition.y > 0)
            {
                NextScreenCommand();
            }
            else
            {
                PrevScreenCommand();
            }
        }
        else
        {
            _lerp = true;
            _lerpTarget = FindClosestFrom(container.localPosition);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        dragDelta += eventData.delta;

        if (!checkDirect)
        {
            // Direction locks when one axis passes 20 while the other stays under 20; if both pass
            // 20 first, the drag stays unclassified and moves nothing until one falls back.
            if (Mathf.Abs(dragDelta.x) > 20.0f && Mathf.Abs(dragDelta.y) < 20.0f)
            {
                checkDirect = true;
                horizontalDrag = true;
            }
            if (Mathf.Abs(dragDelta.y) > 20.0f && Mathf.Abs(dragDelta.x) < 20.0f)
            {
                checkDirect = true;
                verticalDrag = true;
            }
        }

        if (horizontalDrag)
        {
            // Pins the container so a horizontal drag cannot shift it vertically.
            container.localPosition = _startPosition;
            horizontal.OnDragVertical(eventData);
        }

        if (verticalDrag)
        {
            // Pointer deltas are added directly to the container height, then clamped so it cannot
            // pass the top or bottom snap.
            scrollY += eventData.delta.y;

            scrollY = Mathf.Clamp(scrollY, maxBottomY, maxTopY);

            container.localPosition = new Vector3(container.localPosition.x, scrollY, container.localPosition.z);
        }
    }
}
