// Stands in for the ZXing.Net.Mobile.Forms package, which no registry serves: written from its callers in this
// repository. Decoding itself is done by the real ZXing.Net package.
using System;
using Xamarin.Forms;

namespace ZXing
{
    /// <summary>
    /// The reader the app registers with DependencyService; decodes with ZXing.Net.
    /// </summary>
    public class BarcodeReader : BarcodeReaderGeneric
    {
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
        public bool? TryHarder { get; set; }
        public bool? PureBarcode { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    using ZXing.Mobile;

    /// <summary>
    /// The camera view. The camera delivers each decoded code through RaiseScanResult; it reaches
    /// OnScanResult only while the view is scanning and analyzing.
    /// </summary>
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), null);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        /// <summary>
        /// The stand-in has no camera, so there is no torch either.
        /// </summary>
        public bool HasTorch => false;

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        /// <summary>
        /// Focusing is the camera's work; without a camera there is nothing to focus.
        /// </summary>
        public void AutoFocus()
        {
        }

        public void RaiseScanResult(Result result)
        {
            if (IsScanning && IsAnalyzing)
                OnScanResult?.Invoke(result);
        }
    }

    /// <summary>
    /// Top and bottom texts over the camera view, and a flash button shown when ShowFlashButton is set.
    /// The overlay is meant to be its own BindingContext.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty TopTextProperty =
            BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);

        public static readonly BindableProperty BottomTextProperty =
            BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);

        public static readonly BindableProperty ShowFlashButtonProperty =
            BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        public event EventHandler FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            var top = new Label { HorizontalTextAlignment = TextAlignment.Center };
            top.SetBinding(Label.TextProperty, nameof(TopText));
            var flash = new Button { Text = "Flash", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };
            flash.SetBinding(IsVisibleProperty, nameof(ShowFlashButton));
            flash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(flash, e);
            var bottom = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.End };
            bottom.SetBinding(Label.TextProperty, nameof(BottomText));
            Children.Add(top);
            Children.Add(flash);
            Children.Add(bottom);
        }

        public string TopText
        {
            get => (string)GetValue(TopTextProperty);
            set => SetValue(TopTextProperty, value);
        }

        public string BottomText
        {
            get => (string)GetValue(BottomTextProperty);
            set => SetValue(BottomTextProperty, value);
        }

        public bool ShowFlashButton
        {
            get => (bool)GetValue(ShowFlashButtonProperty);
            set => SetValue(ShowFlashButtonProperty, value);
        }
    }
}
