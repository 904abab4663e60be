// A stand-in for ZXing.Net.Mobile's camera scanner (ZXing.Mobile), not the scanner itself: no
// camera here. A scan waits for the host's `scan CODE` command; ZXing.Result and BarcodeFormat
// are ZXing.Net's own.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
        public bool? TryHarder { get; set; }
    }

    public class MobileBarcodeScanner
    {
        public bool UseCustomOverlay { get; set; }
        public Android.Views.View CustomOverlay { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }
        public string CancelButtonText { get; set; }

        public void ToggleTorch()
        {
        }

        /// <summary>The code read, or null when the scan is cancelled.</summary>
        public async Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var camera = new TaskCompletionSource<string>();
            StandIn.Device.Camera = camera;
            string code = await camera.Task;
            BarcodeFormat format = options != null && options.PossibleFormats != null && options.PossibleFormats.Count > 0 ? options.PossibleFormats[0] : BarcodeFormat.CODE_39;
            return code == null ? null : new Result(code, null, null, format);
        }
    }

    /// <summary>The scanner's own resources, given the app's ids at start.</summary>
    public class Resource
    {
        public class Id
        {
            public static int contentFrame;
        }

        public class Layout
        {
            public static int zxingscanneractivitylayout;
            public static int zxingscannerfragmentlayout;
        }
    }
}
