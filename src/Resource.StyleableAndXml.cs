/*
 * Android resource ID constants for XML resources; the static constructor asks ResourceIdManager
 * to refresh ID values, and the private constructors stop either nested class from being
 * instantiated.
 */
#pragma warning disable 1591

namespace PelraNor {

	public partial class Resource {

		public partial class Styleable {

			private Styleable() {
			}
		}

		public partial class Xml {

			// aapt resource value: 0x7F130000
			public const int image_share_filepaths = 2131951616;

			// aapt resource value: 0x7F130001
			public const int microsoft_maui_essentials_fileprovider_file_paths = 2131951617;

			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
