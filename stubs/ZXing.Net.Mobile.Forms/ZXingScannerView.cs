// Stand-in for ZXing.Net.Mobile.Forms. The camera is the phone's: the phone (stubs/Android) hands
// each frame to ShowFrame, which the served ZXing.Net decodes.
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }
        public bool IsTorchOn { get; private set; }

        public void ToggleTorch() => IsTorchOn = !IsTorchOn;

        /// <summary>
        /// One camera frame; a code decoded while scanning raises OnScanResult.
        /// </summary>
        public void ShowFrame(LuminanceSource frame)
        {
            if (!IsScanning)
                return;
            var result = new BarcodeReaderGeneric { Options = { TryHarder = true } }.Decode(frame);
            if (result != null)
                OnScanResult?.Invoke(result);
        }
    }
}
