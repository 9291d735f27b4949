/*
 * Web view renderer that turns on zoom with the built-in zoom controls whenever a new element is
 * attached, and makes the native view background transparent.
 */
using Android.Content;
using Android.Views;
using Android.Webkit;
using LanveTro.App.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(CustomWebViewRenderer))]
namespace LanveTro.App.Droid
{
	public class CustomWebViewRenderer : WebViewRenderer
	{
		public CustomWebViewRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				Control.Settings.SetSupportZoom(true);
				Control.Settings.BuiltInZoomControls = true;
			}

			// This runs on every element change, including detach, so the background is set even
			// when no new element arrives.
			Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
		}
	}
}
