/*
 * Replaces the native background of every Picker with a gray stroked border and a down-arrow image
 * aligned to the right. OnElementChanged installs the drawable only once both the native control
 * and the element exist. AddPickerStyles stacks the border and the arrow into a LayerDrawable, and
 * GetDrawable looks up the named drawable resource and scales it to 30 by 30 pixels.
 */
using Android.Content;
using LanveTro.App.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Views;
using AndroidX.Core.Content;

[assembly: ExportRenderer(typeof(Picker), typeof(CustomPickerRenderer))]
namespace LanveTro.App.Droid
{
    public class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer(Context context) : base(context) { }
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (Control != null && Element != null)
                Control.Background = AddPickerStyles("arrow_down");
        }
        public LayerDrawable AddPickerStyles(string imagePath)
        {
            ShapeDrawable border = new ShapeDrawable();
            border.Paint.Color = Android.Graphics.Color.Gray;
            border.SetPadding(40, 10, 10, 10);
            border.Paint.SetShadowLayer(7.0f, 0.0f, 0.0f, Android.Graphics.Color.Black);
            border.Paint.SetStyle(Android.Graphics.Paint.Style.Stroke);

            Drawable[] layers = { border, GetDrawable(imagePath) };
            LayerDrawable layerDrawable = new LayerDrawable(layers);
            // Layer 0 is the border. Insets of -1 on the left and top push its stroke one pixel
            // outside, and insets of 7 pull it in from the right and bottom.
            layerDrawable.SetLayerInset(0, -1, -1, 7, 7);

            return layerDrawable;
        }
        private BitmapDrawable GetDrawable(string imagePath)
        {
            // GetIdentifier returns 0 for an unknown name, and loading resource 0 throws.
            int resID = Resources.GetIdentifier(imagePath, "drawable", Context.PackageName);
            Drawable drawable = ContextCompat.GetDrawable(Context, resID);
            // The cast requires the resource to be a bitmap image; a vector or other drawable type
            // throws here.
            Bitmap bitmap = ((BitmapDrawable)drawable).Bitmap;
            BitmapDrawable resizedDrawable = new BitmapDrawable(Resources, Bitmap.CreateScaledBitmap(bitmap, 30, 30, true));
            resizedDrawable.Gravity = GravityFlags.Right;
            return resizedDrawable;
        }
    }
}
