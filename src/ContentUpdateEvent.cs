/*
 * Broadcasts content-update progress through one static event. Callers raise it via the shared
 * lazily created instance, passing a status string (usually one of the constants below), a
 * progress value and a success flag. Every subscriber gets the same sender and arguments.
 */
using System;
using UnityEngine;

public class ContentUpdateEvent
{
    private static ContentUpdateEvent _instance = null;
    public ContentUpdateEvent() { }

    public static ContentUpdateEvent Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ContentUpdateEvent();
            }

            return _instance;
        }
    }

    public const string ONUPDATE = "onupdate";
    public const string STARTUPDATE = "startupdate";
    public const string ENDUPDATE = "endupdate";
    public const string UPDATE_YES = "update_yes";
    public const string UPDATE_NO = "update_no";
    public const string UPDATE_FAIL_YES = "update_fail_yes";
    public const string UPDATE_FAIL_NO = "update_fail_no";

    public const string CALLUPDATEPOPUP = "callupdatepopup";
    public const string CHECKUPDATE = "checkupdate";
    public const string DISABLEUPDATE = "disableupdate";

    public static event EventHandler<ContentUpdateEventArgs> ContentUpdateEventHandler;

    public void ContentUpdateEventTrigger(ContentUpdateEventArgs e)
    {
        // Copying the delegate first means a subscriber that unsubscribes between the null check
        // and the call cannot cause a null invocation.
        EventHandler<ContentUpdateEventArgs> handler = ContentUpdateEventHandler;
        if (handler != null)
        {
            handler(this, e);
        }
    }
}

public class ContentUpdateEventArgs : EventArgs
{
    /// <summary>
    /// Success defaults to true, so only failure reports need to pass it.
    /// </summary>
    public ContentUpdateEventArgs(string status, float progress, bool success = true)
    {
        Status = status;
        Progress = progress;
        Success = success;
    }

    public string Status { get; set; }
    public float Progress { get; set; }
    public bool Success { get; set; }
}
