/*
 * Edits the school names, one per line, and the auto-clear option. Current values are loaded on
 * create, and they are saved only when the Save handler's checks pass.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace xxk {
	[Activity]
	public class SetupActivity : Activity {
		private MainApplication _app;
		private EditText _etSchoolName;
		private CheckBox _cbAutoClear;

		// called when this class is first instantiated
		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.Setup);

			_app = (MainApplication)Application;

			_etSchoolName = FindViewById<EditText>(Resource.Id.etSchoolName);
			_cbAutoClear = FindViewById<CheckBox>(Resource.Id.cbAutoClear);

			LoadSetup();
			this.FindViewById<Button>(Resource.Id.btnSave).Click += (sender, e) => {
				// Blank or whitespace-only input is refused with a toast, and the screen stays
				// open.
				if (string.IsNullOrWhiteSpace(_etSchoolName.Text)) {
					Toast.MakeText(this, "学校名称不能为空！", ToastLength.Short).Show();
					return;
				}

				// Empty entries are removed, so blank lines are not counted: "A\n\nB" counts as
				// two schools.
				if (_etSchoolName.Text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).Length > 3) {
					Toast.MakeText(this, "最多可设置三个学校！", ToastLength.Short).Show();
					return;
				}

				SaveSetup();

				// Ok tells MainActivity's OnActivityResult to rebuild the list; leaving with Back
				// returns no Ok, so nothing is saved or reloaded.
				SetResult(Android.App.Result.Ok);
				this.Finish();
			};
		}

		private void LoadSetup() {
			_etSchoolName.Text = _app.Setup.SchoolName;
			_cbAutoClear.Checked = _app.Setup.AutoClear;
		}

		private void SaveSetup() {
			_app.Setup.SchoolName = _etSchoolName.Text;
			_app.Setup.AutoClear = _cbAutoClear.Checked;
		}
	}
}
