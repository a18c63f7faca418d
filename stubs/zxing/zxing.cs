// Stand-in for the Java ZXing port the scripts call (com.google.zxing), handing on to ZXing.Net.
using System;
using System.Collections.Generic;

namespace com.google.zxing
{
    public sealed class Result
    {
        internal Result(string text) { Text = text; }
        public string Text { get; private set; }
    }

    public class ReaderException : Exception
    {
        public ReaderException(string message) : base(message)
        {
        }
    }
}

namespace com.google.zxing.common
{
    public static class HybridBinarizer
    {
        // One luminance byte a pixel, top row first.
        public static global::ZXing.BinaryBitmap Binarize(sbyte[] luminance, int width, int height)
        {
            byte[] gray = Array.ConvertAll(luminance, b => (byte)b);
            global::ZXing.LuminanceSource source = new global::ZXing.RGBLuminanceSource(gray, width, height, global::ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
            return new global::ZXing.BinaryBitmap(new global::ZXing.Common.HybridBinarizer(source));
        }
    }
}

namespace com.google.zxing.qrcode
{
    public class QRCodeReader
    {
        // Throws a ReaderException when no QR code is found, as the Java reader does.
        public Result decode(sbyte[] luminance, int width, int height)
        {
            Dictionary<global::ZXing.DecodeHintType, object> hints = new Dictionary<global::ZXing.DecodeHintType, object> { { global::ZXing.DecodeHintType.TRY_HARDER, true } };
            global::ZXing.Result r = new global::ZXing.QrCode.QRCodeReader().decode(common.HybridBinarizer.Binarize(luminance, width, height), hints);
            if (r == null) throw new ReaderException("com.google.zxing.NotFoundException");
            return new Result(r.Text);
        }
    }
}
