using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace xxk {
	/// <summary>
	/// Shows the static about page.
	/// </summary>
	[Activity]
	public class AboutActivity : Activity {
		// called when this class is first instantiated
		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.About);
		}
	}
}
