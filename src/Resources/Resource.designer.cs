// The app's resource ids (from Resources/ and values/public.xml), as the Android build writes them.
[assembly: global::Android.Runtime.ResourceDesignerAttribute("telvelio.Droid.Resource", IsApplication = true)]

namespace telvelio.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int cursor = 2130837621;
		}

		public partial class Layout
		{
			public const int tabs = 2130903040;
			public const int toolbar = 2130903041;
		}

		public partial class String
		{
			public const int CountryCode = 2130968576;
			public const int LanguageCode = 2130968577;
		}

		public partial class Style
		{
			public const int MainTheme = 2131034112;
			public const int MainTheme_Base = 2131034113;
			public const int SplashTheme = 2131034114;
		}

		public partial class Id
		{
			public const int sliding_tabs = 2131099648;
			public const int toolbar = 2131099649;
		}
	}
}
