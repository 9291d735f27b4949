#pragma warning disable 1591

namespace LanveTro.App.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Drawable
		{
			public const int arrow_down = 0x7f020000;
			public const int ic_list = 0x7f020001;
			public const int ic_menu_white = 0x7f020002;
			public const int ic_search_white = 0x7f020003;
			public const int ic_settings = 0x7f020004;
			public const int ic_shopping_cart_white = 0x7f020005;
			public const int ic_store_mall_directory = 0x7f020006;
		}

		public partial class Layout
		{
			public const int Tabbar = 0x7f030000;
			public const int Toolbar = 0x7f030001;
		}
	}
}
#pragma warning restore 1591
