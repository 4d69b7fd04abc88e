/*
 * Shows one day's school messages as a list, for the date held in the application's shared
 * ThisDate, with buttons that step that date back or forward and rebuild the list. The list comes
 * from the SMS manager's GetDayMsgs, which reads ThisDate itself, so ShowDate must move the date
 * before ShowMsgList runs. Colors for up to three schools are taken from sample text views at
 * startup, and the nested adapter picks one per message by its SchoolOrder. The setup screen opens
 * when no school is set or from the menu, and an Ok result from it reloads the list.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace xxk {
	[Activity]
	public class MainActivity : Activity {
		private MainApplication _app;
		private Button _btnPrevDay, _btnNextDay;
		private TextView _tvThisDay;
		private ListView _lvMsgList;

		public int abc;

		public ColorStateList[] SchoolColorPool { get; private set; }

		// called when this class is first instantiated
		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.Main);

			_app = (MainApplication)Application;

			// get widgets
			_btnPrevDay = FindViewById<Button>(Resource.Id.btnPrevDay);
			_btnNextDay = FindViewById<Button>(Resource.Id.btnNextDay);
			_tvThisDay = FindViewById<TextView>(Resource.Id.tvThisDay);
			_lvMsgList = FindViewById<ListView>(Resource.Id.lvMsg);

			// Three entries match the at most three schools GetDayMsgs assigns, SchoolOrder 0 to
			// 2, so the adapter can index this array with it.
			SchoolColorPool = new ColorStateList[3];
			SchoolColorPool[0] = this.FindViewById<TextView>(Resource.Id.txtColorExam1).TextColors;
			SchoolColorPool[1] = this.FindViewById<TextView>(Resource.Id.txtColorExam2).TextColors;
			SchoolColorPool[2] = this.FindViewById<TextView>(Resource.Id.txtColorExam3).TextColors;

			// handlers
			_btnPrevDay.Click += (sender, e) => {
				// Date first, then list, because GetDayMsgs queries by the updated ThisDate.
				ShowDate(-1);
				ShowMsgList();
			};
			_btnNextDay.Click += (sender, e) => {
				ShowDate(1);
				ShowMsgList();
			};

			ShowDate();
			ShowMsgList();

			// 如未设置学校，打开设置页
			if (string.IsNullOrEmpty(_app.Setup.SchoolName)) {
				// Request code 0 is the one OnActivityResult handles, so saving the setup
				// refreshes the list.
				StartActivityForResult(new Intent(this, typeof(SetupActivity)), 0);
			}
		}

		protected override void OnDestroy() {
			// Resets the shared date to today, so the next MainActivity opens on today rather than
			// on the day last browsed.
			_app.ThisDate = DateTime.Now.Date;
			base.OnDestroy();
		}

		public override bool OnCreateOptionsMenu(IMenu menu) {
			var iOrder = 0;
			menu.Add(0, 1, iOrder++, "设置").SetIcon(Resource.Drawable.Settings);
			// The id 1 + iOrder is computed before iOrder++ runs, giving id 2 and order 1, so only
			// the settings item has id 1. The about item has no case in OnOptionsItemSelected and
			// opens through its attached intent.
			menu.Add(0, 1 + iOrder, iOrder++, "关于").SetIcon(Resource.Drawable.About).SetIntent(new Intent(this, typeof(AboutActivity)));
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item) {
			switch (item.ItemId) {
				case 1:
					StartActivityForResult(new Intent(this, typeof(SetupActivity)), 0);
					break;
			}
			return base.OnOptionsItemSelected(item);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {
			switch (requestCode) {
				case 0:
					if (resultCode == Result.Ok) {
						ShowMsgList();
					}
					break;
			}
			base.OnActivityResult(requestCode, resultCode, data);
		}

		/// <summary>
		/// t is a day offset: 0 only redraws, while -1 and 1 move ThisDate. On today the caption
		/// gets a today marker and the forward button is hidden, so browsing can go back in time
		/// but not past today.
		/// </summary>
		private void ShowDate(int t = 0) {
			if (t != 0) {
				_app.ThisDate = _app.ThisDate.AddDays(t);
			}

			_tvThisDay.Text = _app.ThisDate.ToString("yyyy-MM-dd ddd");
			if (_app.ThisDate.Date == DateTime.Now.Date) {
				_tvThisDay.Text += "（今天）";
				_btnNextDay.Visibility = Android.Views.ViewStates.Invisible;
			} else {
				_btnNextDay.Visibility = Android.Views.ViewStates.Visible;
			}
		}

		private void ShowMsgList() {
			// A new adapter is built on every call. GetDayMsgs also marks matched messages as read
			// as a side effect.
			_lvMsgList.Adapter = new ItemAdapter(this, _app.SmsMan.GetDayMsgs());
		}

		/// <summary>
		/// Binds XxtMsg items to the ListItem layout, with each position doubling as the item id.
		/// </summary>
		private class ItemAdapter : BaseAdapter<XxtMsg> {
			private MainActivity _Context;
			private List<XxtMsg> _Items;

			public ItemAdapter(Activity context, List<XxtMsg> items) {
				_Context = (MainActivity)context;
				_Items = items;
			}
			public override long GetItemId(int position) {
				return position;
			}
			public override XxtMsg this[int index] {
				get { return _Items[index]; }
			}
			public override int Count {
				get { return _Items.Count; }
			}

			public override View GetView(int position, View convertView, ViewGroup parent) {
				var view = convertView;
				// Inflates only when no recycled row is offered; a recycled row has every field
				// overwritten below.
				if (view == null) {
					view = _Context.LayoutInflater.Inflate(Resource.Layout.ListItem, null);
				}

				TextView txtSchoolName = view.FindViewById<TextView>(Resource.Id.txtSchoolName),
						 txtTeacherName = view.FindViewById<TextView>(Resource.Id.txtTeacherName);

				txtSchoolName.Text = _Items[position].SchoolName;
				// School name and teacher share the color chosen by SchoolOrder, which stays
				// within 0 to 2 for items built by GetDayMsgs.
				txtSchoolName.SetTextColor(_Context.SchoolColorPool[_Items[position].SchoolOrder]);

				txtTeacherName.Text = _Items[position].TeacherName;
				txtTeacherName.SetTextColor(_Context.SchoolColorPool[_Items[position].SchoolOrder]);

				view.FindViewById<TextView>(Resource.Id.txtContent).Text = _Items[position].Content;

				return view;
			}
		}
	}
}
