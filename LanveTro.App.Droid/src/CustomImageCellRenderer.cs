/*
 * Custom Android renderer for every ImageCell that moves the cell image away from the left edge.
 * It takes the LinearLayout the base renderer builds, casts the layout's first child to ImageView
 * and gives it 50 pixels of left padding.
 */
using LanveTro.App.Droid;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using Android.Widget;

[assembly: ExportRenderer(typeof(ImageCell), typeof(CustomImageCellRenderer))]
namespace LanveTro.App.Droid
{
    /// <summary>
    /// https://forums.xamarin.com/discussion/30511/how-to-pad-the-imagecell-text-away-from-the-left-edge-of-the-screen-on-android
    /// </summary>
    public class CustomImageCellRenderer : ImageCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var layout = (LinearLayout)base.GetCellCore(item, convertView, parent, context);
            var image = (ImageView)layout.GetChildAt(0);
            image.SetPadding(50, 0, 0, 0);
            return layout;
        }
    }
}
