#pragma warning disable 1591
[assembly: global::Android.Runtime.ResourceDesignerAttribute("XF_BrileRix.Droid.Resource", IsApplication=true)]

namespace XF_BrileRix.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Color {
			public const int Parchment_Soft_Yellow_Background = 0x7f010000;
			private Color() {
			}
		}
		
		public partial class Drawable {
			public const int DrwbleEntryCursorRed = 0x7f020000;
			public const int cursor_drawable_red = 0x7f020001;
			public const int favicon5 = 0x7f020002;
			private Drawable() {
			}
		}
		
		public partial class Layout {
			public const int Tabbar = 0x7f030000;
			public const int Toolbar = 0x7f030001;
			private Layout() {
			}
		}
		
		public partial class Raw {
			public const int sound_basic = 0x7f040000;
			private Raw() {
			}
		}
		
		public partial class String {
			public const int app_name = 0x7f050000;
			public const int nfc_pairwritesuccess = 0x7f050001;
			public const int nfc_unlocksuccess = 0x7f050002;
			private String() {
			}
		}
		
		public partial class Style {
			public const int MainTheme = 0x7f060000;
			public const int MyTheme_Splash = 0x7f060001;
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
