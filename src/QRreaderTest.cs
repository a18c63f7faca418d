/*
 * Reads a QR code from an image packed inside the Android app and shows its decoded text in txt.
 * Start launches QRCodeToEncodeEmail, which loads the file through UnityWebRequest, turns it into
 * a texture, flattens the pixels into one array and hands that array to the ZXing QRCodeReader.
 * The torch coroutine and ConnectWifi take no part in that path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.google.zxing;
using com.google.zxing.common;
using com.google.zxing.qrcode;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Vuforia;

public class QRreaderTest : MonoBehaviour
{
    public Text txt;
    bool isRun;
    bool light;
    void Start()
    {
        StartCoroutine(QRCodeToEncodeEmail());
    }

    public void ConnectWifi() {
        PlayerPrefs.SetString("wifi-ssid", "EventWifi");
        PlayerPrefs.SetString("wifi-pass", "WIFI_PASSWORD");
        PlayerPrefs.SetString("wifi-wpa", "WPA2");
    }
    void Update()
    {
        
    }
    /// <summary>
    /// Toggles the camera torch every 0.1 seconds for as long as isRun stays true; the first pass
    /// applies the current value of light.
    /// </summary>
    IEnumerator FlashLight() {
        while(isRun) {
            CameraDevice.Instance.SetFlashTorchMode(light);
            yield return new WaitForSeconds(0.1f);
            light = !light;
        }
    }
    IEnumerator QRCodeToEncodeEmail(){
        yield return new WaitForEndOfFrame();

        
        // The jar:file URL with !/assets points inside the packaged APK, which is why the file is
        // fetched as a web request rather than read with File APIs.
        string filePath = "jar:file://" + Application.dataPath + "!/assets/qrimage.png";
        using(UnityWebRequest www = UnityWebRequest.Get(filePath)) {
            yield return www.SendWebRequest();

            if(www.isNetworkError || www.isHttpError) 
                Debug.Log(www.error); 
            else {
                byte[] results = www.downloadHandler.data;
                var tex= new Texture2D(2, 2);
                tex.LoadImage(results);
                yield return new WaitForSeconds(1);
                Color32[] c = tex.GetPixels32();
                int W = tex.width;
                int H = tex.height;
                var WxH = W * H;
                sbyte[] rgbByte = new sbyte[WxH];
                int z = 0;
                // Rows are walked from y = H - 1 down to 0 because Texture2D pixel arrays start
                // with the bottom row, so the array is filled top row first; z runs from 0 to W*H
                // - 1.
                for (int y = H - 1; y >= 0; y--) {
                    for (int x = 0; x < W; x++) {
                        rgbByte[z++] = (sbyte)((c[(y * W) + x].r << 16) | (c[(y * W) + x].g << 8) | (c[y * W + x].b));
                    }
                }
                String encodeEmail = new QRCodeReader().decode(rgbByte, W, H).Text;
                txt.text = encodeEmail;
            }
        }        
    }
}
