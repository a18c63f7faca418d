/*
 * Serializable records for a downloaded file's name, path and version, plus its loaded
 * AssetBundle.
 */
using System;

using UnityEngine;
using Vuforia;

[Serializable]
public class FileContent
{
    public string filename;
    public string filepath;

    public uint ver;
}

[Serializable]
public class AssetBundleContent : FileContent
{
    public AssetBundle assetBundle;
}
