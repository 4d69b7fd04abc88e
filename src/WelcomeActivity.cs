/*
 * Splash screen started at launch. It shows the update notes once per app version, deletes old
 * school messages and reports how many, then moves to MainActivity after three seconds or on the
 * first tap, whichever comes first.
 */
using System;
using System.Timers;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;

namespace xxk {
	[Activity(MainLauncher = true)]
	public class WelcomeActivity : Activity {
		private MainApplication _app;

		/// <summary>
		/// Makes CloseThis act once, so the timer and a tap together start MainActivity a single
		/// time; both reach it on the UI thread.
		/// </summary>
		private bool _closeFlag = false;

		// called when this class is first instantiated
		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.Welcome);

			_app = (MainApplication)Application;

			ShowUpdateTxt();

			// 3秒后进入主win
			var closeTimer = new Timer(3000);
			// Elapsed runs on a timer thread, so CloseThis is run on the UI thread, where taps run too.
			closeTimer.Elapsed += (sender, e) => {
				RunOnUiThread(CloseThis);
				closeTimer.Enabled = false;
			};
			closeTimer.Enabled = true;

			// Runs synchronously during create, after the timer has started, so a slow deletion
			// eats into the three seconds.
			ClearOldMsgs();
		}

		public override bool OnTouchEvent(MotionEvent e) {
			if (e.Action == MotionEventActions.Up) {
				CloseThis();
				return true;
			}

			return base.OnTouchEvent(e);
		}

		private void CloseThis() {
			if (!_closeFlag) {
				_closeFlag = true;

				StartActivity(new Intent(this, typeof(MainActivity)));
				this.Finish();
			}
		}

		private void ShowUpdateTxt()
		{
			// app_ver must parse as a float. The notes show when it exceeds the stored version,
			// which starts at 0, and raising the stored value makes them appear only once.
			var iVer = float.Parse(GetString(Resource.String.app_ver));
			if (_app.Setup.LastShownUpdTxtVer < iVer)
			{
				FindViewById<TextView>(Resource.Id.tvUpdateTxt).Visibility = ViewStates.Visible;
				_app.Setup.LastShownUpdTxtVer = iVer;
			}
			else
			{
				FindViewById<TextView>(Resource.Id.tvUpdateTxt).Visibility = ViewStates.Invisible;
			}
		}

		private void ClearOldMsgs()
		{
			int iClearedCount = _app.SmsMan.ClearOldMsgs();
			FindViewById<TextView>(Resource.Id.tvClearTip).Text = string.Format(GetString(Resource.String.tip_ClearedOldMsgs), iClearedCount);
		}
	}
}
