using System;
using UnityEngine;

public class ServerAPIEvent
{
    private static ServerAPIEvent _instance = null;
    public ServerAPIEvent() { }

    public static ServerAPIEvent Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ServerAPIEvent();
            }

            return _instance;
        }
    }

    /// <summary>
    /// These codes go in ServerAPIEventArgs.Status, and listeners match them by string value.
    /// </summary>
    public const string A10 = "a10"; // web login
    public const string A20 = "a20"; // app login

    public const string S10 = "s10"; // search address
    public const string S20 = "s20"; // search tag
    public const string S30 = "s30"; // search tag web
    public const string S40 = "s40"; // search id
    public const string S41 = "s41"; // search id web
    public const string S50 = "s50"; // search top
    public const string S60 = "s60"; // list tag
    public const string S70 = "s70"; // blog content
    public const string S80 = "s80"; // blog content web

    public const string R10 = "r10"; // blog tag list
    public const string R20 = "r20"; // blog tag search

    public const string G20 = "g20"; // get all groups
    public const string G50 = "g50"; // get blogs by group
    public const string G60 = "g60"; // get background contents
    public const string G70 = "g70"; // get face contents
    public const string G80 = "g80"; // get group info

    public const string C10 = "c10"; // check version when connect
    public const string C20 = "c20"; // check version when search tag
    public const string ASSETBUNDLE = "assetbundle"; // asset bundle list
    public const string TIMETABLE = "timetable"; // timetable list

    public const string CAMERA = "camera"; // camera list

    /// <summary>
    /// This event is static and shared by all instances. Handlers run synchronously on the calling
    /// thread in the order added, and an exception in one skips the rest and reaches the caller.
    /// </summary>
    public static event EventHandler<ServerAPIEventArgs> ServerAPIEventHandler;

    public void ServerAPIEventTrigger(ServerAPIEventArgs e)
    {
        // It is copied first so a handler removed after the null check is not called through a
        // null field.
        EventHandler<ServerAPIEventArgs> handler = ServerAPIEventHandler;
        if (handler != null)
        {
            handler(this, e);
        }
    }
}

public class ServerAPIEventArgs : EventArgs
{
    /// <summary>
    /// Only status and metadata are required. Other payloads stay null unless passed, so listeners
    /// should check the one their Status uses.
    /// </summary>
    public ServerAPIEventArgs(string status, MetaData metadata, MetaDataList metadatalist = null, string jsonstring = null, MetaDataContent metadatacontent = null, MetaDataCamera metadatacamera = null, string rawjsonstring = null)
    {
        Status = status;
        Metadata = metadata;
        MetadataList = metadatalist;
        JsonString = jsonstring;
        MetadataContent = metadatacontent;
        MetadataCamera = metadatacamera;
        RawJsonString = rawjsonstring;
    }

    public string Status { get; set; }
    public MetaData Metadata { get; set; }
    public MetaDataList MetadataList { get; set; }
    public MetaDataContent MetadataContent { get; set; }
    public MetaDataCamera MetadataCamera { get; set; }
    public string JsonString { get; set; }
    public string RawJsonString { get; set; }
}
