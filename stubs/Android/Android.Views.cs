// Plain stand-in for Mono.Android's view, widget, drawing and web view types: only what 002's renderers and the
// platform stand-in call. Nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(uint argb)
        {
            Argb = argb;
        }

        public uint Argb { get; }

        public static Color Black => new Color(0xFF000000);
        public static Color Gray => new Color(0xFF888888);
        public static Color Transparent => new Color(0);
    }

    public class Paint
    {
        public class Style
        {
            public static readonly Style Fill = new Style();
            public static readonly Style Stroke = new Style();
        }

        public Color Color { get; set; }
        public Style PaintStyle { get; private set; } = Style.Fill;
        public float ShadowRadius { get; private set; }

        /// <summary>
        /// Only the radius is kept in this stub, and dx, dy and the shadow color are ignored;
        /// Android's Paint draws a shadow with all four.
        /// </summary>
        public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor)
        {
            ShadowRadius = radius;
        }

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }
    }

    public class Bitmap
    {
        Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        internal static Bitmap Create(int width, int height) => new Bitmap(width, height);

        /// <summary>
        /// This stub ignores the source's pixels and the filter flag and gives an empty bitmap of
        /// the new size; Android scales the source bitmap into it.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class ShapeDrawable : Drawable
    {
        public Paint Paint { get; } = new Paint();
        public int[] Padding { get; private set; } = new int[4];

        public void SetPadding(int left, int top, int right, int bottom)
        {
            Padding = new[] { left, top, right, bottom };
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources resources, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
        public Android.Views.GravityFlags Gravity { get; set; }
    }

    public class LayerDrawable : Drawable
    {
        readonly Drawable[] _layers;
        readonly int[][] _insets;

        public LayerDrawable(Drawable[] layers)
        {
            _layers = layers;
            _insets = new int[layers.Length][];
        }

        public int NumberOfLayers => _layers.Length;

        public Drawable GetDrawable(int index) => _layers[index];

        public int[] GetLayerInset(int index) => _insets[index];

        public void SetLayerInset(int index, int l, int t, int r, int b)
        {
            _insets[index] = new[] { l, t, r, b };
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        Right = 5
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public Drawable Background { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        /// <summary>
        /// A child that already has a parent is simply added again in this stub, unlike Android,
        /// which throws IllegalStateException.
        /// </summary>
        public void AddView(View child) => _children.Add(child);

        public View GetChildAt(int index) => _children[index];
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager
    {
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0
    }

    /// <summary>
    /// A toast writes its text to the output.
    /// </summary>
    public class Toast
    {
        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Console.WriteLine("[toast] " + _text);
    }

    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }
}

namespace Android.Webkit
{
    public class WebSettings
    {
        public bool SupportsZoom { get; private set; }
        public bool BuiltInZoomControls { get; set; }

        public void SetSupportZoom(bool support) => SupportsZoom = support;
    }

    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Any id other than 0 gives a fresh 24 by 24 bitmap drawable in this stub, whatever the
        /// resource is; Android loads the drawable the id names and throws
        /// Resources.NotFoundException for an id it does not know.
        /// </summary>
        public static Drawable GetDrawable(Context context, int id)
        {
            if (id == 0)
                throw new Resources.NotFoundException("Resource ID #0x0");
            return new BitmapDrawable(context.Resources, Bitmap.Create(24, 24));
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout
    {
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView
    {
    }
}

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetDialog
    {
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>
    /// The tab bar: selecting a tab tells the listeners; selecting the selected tab again is a reselection.
    /// </summary>
    public class TabLayout : global::Android.Views.ViewGroup
    {
        readonly List<Tab> _tabs = new List<Tab>();
        readonly List<IOnTabSelectedListener> _listeners = new List<IOnTabSelectedListener>();
        Tab _selected;

        public TabLayout(Context context) : base(context)
        {
        }

        public interface IOnTabSelectedListener
        {
            void OnTabSelected(Tab tab);
            void OnTabUnselected(Tab tab);
            void OnTabReselected(Tab tab);
        }

        public class Tab
        {
            internal TabLayout Parent { get; set; }
            public int Position => Parent._tabs.IndexOf(this);
            public string Text { get; private set; }

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            public void Select() => Parent.SelectTab(this);
        }

        public int TabCount => _tabs.Count;

        public int SelectedTabPosition => _selected?.Position ?? -1;

        public Tab NewTab() => new Tab { Parent = this };

        /// <summary>
        /// Adding a tab selects nothing in this stub, while Material's TabLayout selects the first
        /// tab added to an empty bar.
        /// </summary>
        public void AddTab(Tab tab) => _tabs.Add(tab);

        public Tab GetTabAt(int index) => _tabs[index];

        public void AddOnTabSelectedListener(IOnTabSelectedListener listener) => _listeners.Add(listener);

        void SelectTab(Tab tab)
        {
            var previous = _selected;
            _selected = tab;
            foreach (var listener in _listeners.ToArray())
            {
                if (previous == tab)
                {
                    listener.OnTabReselected(tab);
                    continue;
                }
                if (previous != null)
                    listener.OnTabUnselected(previous);
                listener.OnTabSelected(tab);
            }
        }
    }
}
