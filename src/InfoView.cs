/*
 * Drives a screen that counts toward or away from a target moment and shows event texts. Start
 * puts default values in PlayerPrefs, shows texts cached from earlier replies, turns the stored
 * date and zone into a UTC instant, then requests S30 and listens for the reply. A successful
 * reply refreshes the texts and the date, and its status chooses between the clock panel and the
 * live stream panel. Update redraws the countdown each frame from the UTC instant. SetViewState is
 * fed by the parent pager; it fades and slides the view, and it asks for S30 again each time the
 * view becomes fully shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoView : ContentView
{
    public Transform infotext;
    public Text dday_day;
    public Text dday_time;
    public Text feature_text;
    public Text door_text;
    public CanvasGroup clock;
    public CanvasGroup livestream;
    public CanvasGroup streampopup;

    /// <summary>
    /// Target instant in UTC, rebuilt by SetUpdateTime whenever the stored date may have changed;
    /// Update reads it every frame.
    /// </summary>
    private DateTime udatetime;
    /// <summary>
    /// Set once the view is fully shown so S30 is requested once per arrival, and cleared as soon
    /// as the view starts to leave.
    /// </summary>
    private bool checkInfo = false;

    public Text debugText;
    bool isIPhoneX;


    bool ddayview = true;

    protected override void Start()
    {
        // Defaults must exist before SetUpdateTime runs, because it parses whatever these keys
        // hold.
        if (!PlayerPrefs.HasKey("dday_time"))
        {
            PlayerPrefs.SetString("dday_time", "2018-02-25 18:00:00");
        }
        if (!PlayerPrefs.HasKey("dday_timezone"))
        {
            PlayerPrefs.SetString("dday_timezone", "Europe/Madrid");
        }

        if (PlayerPrefs.HasKey("info-feature_text"))
        {
            feature_text.text = PlayerPrefs.GetString("info-feature_text");
        }

        if (PlayerPrefs.HasKey("info-door_text"))
        {
            door_text.text = PlayerPrefs.GetString("info-door_text");
        }

        // Only an exact 1125 by 2436 pixel screen sets this flag, which SetViewState uses to force
        // a faint visibility to zero.
        if (Screen.width == 1125 && Screen.height == 2436)
        {
            isIPhoneX = true;
        }

        SetUpdateTime();


        ClientManager.GetInstance.ServerAPI_S30();
        ServerAPIEvent.ServerAPIEventHandler += OnServerAPIEventHandler;

        SetDdayViewStatus();

    }

    void SetUpdateTime()
    {
        String dtime = PlayerPrefs.GetString("dday_time");
        String tztime = Util.OlsonTimeZoneToTimeZoneInfo(PlayerPrefs.GetString("dday_timezone"));
        // The converted zone text is appended straight after the date text, so it must form a
        // suffix DateTime.Parse accepts; a combination it cannot read throws FormatException.
        String totaltime = dtime + tztime;

        DateTime dt = DateTime.Parse(totaltime);


        // Parse turns a string carrying an offset into local time, so ToUniversalTime is needed
        // before comparing against DateTime.UtcNow in Update.
        udatetime = dt.ToUniversalTime();
    }

    protected override void OnDestroy()
    {
        ServerAPIEvent.ServerAPIEventHandler -= OnServerAPIEventHandler;
    }

    protected virtual void OnServerAPIEventHandler(object sender, ServerAPIEventArgs e)
    {
        if (e.Status == "s30")
        {
            if (e.Metadata.meta.code == 200)
            {

                string intimezone = e.Metadata.result.timezone;
                string status = e.Metadata.result.status;
                string date = e.Metadata.result.date;

                // Saved so the next Start can show these texts before the server answers.
                PlayerPrefs.SetString("info-feature_text", e.Metadata.result.info_event);
                PlayerPrefs.SetString("info-door_text", e.Metadata.result.info_open);

                feature_text.text = e.Metadata.result.info_event;
                door_text.text = e.Metadata.result.info_open;


                if (PlayerPrefs.GetString("dday_time") != date)
                {
                    PlayerPrefs.SetString("dday_time", date);
                }

                // Recomputed on every successful reply so the countdown follows the date just
                // stored.
                SetUpdateTime();

                // PRE_UNPK and FINISH show the clock and ON_UNPK shows the live stream panel;
                // FINISH also hides the stream popup, and any other status leaves the panels as
                // they are.
                if (status == "PRE_UNPK")
                {
                    ddayview = true;
                    SetDdayViewStatus();
                }
                else if (status == "ON_UNPK")
                {
                    ddayview = false;
                    SetDdayViewStatus();
                }
                else if (status == "FINISH")
                {
                    ddayview = true;
                    SetDdayViewStatus();

                    CloseStreamPopup();
                }
            }
        }

    }

    public void OpenStreamPopup()
    {
        // btnEnable is true only while SetViewState sees the view almost fully shown, so taps
        // during a transition are ignored.
        if(!btnEnable)
        {
            return;
        }

        // Scale and alpha change together: scale zero removes the hidden popup's area, which alpha
        // alone would leave in place.
        streampopup.GetComponent<RectTransform>().localScale = Vector3.one;
        streampopup.alpha = 1;


        UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_INFO, UnpackFirebaseAnalytics.ITEM_ID_INFO_3, UnpackFirebaseAnalytics.ITEM_NAME_INFO_LIVE);

    }

    public void CloseStreamPopup()
    {
        streampopup.GetComponent<RectTransform>().localScale = Vector3.zero;
        streampopup.alpha = 0;
    }

    public void SwapView()
    {
        ddayview = !ddayview;
        SetDdayViewStatus();
    }


    /// <summary>
    /// Each call logs an analytics event, including the calls from Start and from every status
    /// reply, not only user swaps.
    /// </summary>
    void SetDdayViewStatus()
    {
        if (ddayview)
        {
            clock.alpha = 1;
            livestream.alpha = 0;
            livestream.GetComponent<RectTransform>().localScale = Vector3.zero;

            UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_INFO, UnpackFirebaseAnalytics.ITEM_ID_INFO_1, UnpackFirebaseAnalytics.ITEM_NAME_INFO_DDAY);
        }
        else
        {
            clock.alpha = 0;
            livestream.alpha = 1;
            livestream.GetComponent<RectTransform>().localScale = Vector3.one;
            UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_INFO, UnpackFirebaseAnalytics.ITEM_ID_INFO_2, UnpackFirebaseAnalytics.ITEM_NAME_INFO_DO); 
        }
    }

    protected override void Update()
    {
        DateTime utcNow = System.DateTime.UtcNow;

        TimeSpan diff = utcNow - udatetime;

        // Abs lets the same display count down before the target and up after it; each field is a
        // component, not a total, e.g. 1 day 2 h 3 m 4 s before the target gives a span of
        // -1.02:03:04, shown as 1 and 02h : 03m : 04s.
        int numberOfDays = Math.Abs(diff.Days);
        int numberOfHours = Math.Abs(diff.Hours);
        int numberOfMinutes = Math.Abs(diff.Minutes);
        int numberOfSeconds = Math.Abs(diff.Seconds);

        dday_day.text = numberOfDays.ToString();
        dday_time.text = string.Format("{0:D2}h : {1:D2}m : {2:D2}s", numberOfHours, numberOfMinutes, numberOfSeconds);

    }

    public override void SetViewState(float value)
    {
        // value runs from 0 to 2, with 1 meaning the container sits at its middle snap; folding
        // gives a 0 to 1 visibility, e.g. 1.5 and 0.5 both give 0.5.
        float state = value > 1 ? 2 - value : value;
        // On that screen MainView lowers the top snap, so value there is about 1.933 and state
        // would otherwise stay near 0.067 instead of reaching 0.
        if (isIPhoneX && state < 0.07f)
            state = 0.0f;
        ChangeView(state);

        btnEnable = state >= 0.99f;

        // Slides the text 82 units per unit of value away from 1, e.g. value 1.5 gives y = -41.
        float localPosY = (value - 1) * -82.0f;

        infotext.localPosition = new Vector3(0, localPosY, 0);

        if (state >= 0.99f)
        {
            if (!checkInfo)
            {
                checkInfo = true;
                ClientManager.GetInstance.ServerAPI_S30();
            }
        }
        else
        {
            checkInfo = false;
        }
    }
}
