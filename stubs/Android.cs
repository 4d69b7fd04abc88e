// Stand-in for the Android platform: only the types and members that the app calls, run on the
// phone in Phone.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Runtime {
	public enum JniHandleOwnership { DoNotTransfer = 0 }
}

namespace Android.OS {
	public class Bundle { }
}

namespace Android.Net {
	public class Uri {
		private string _text;

		/// <summary>
		/// Parse keeps the text whole and checks nothing, unlike Android, which parses it into
		/// parts.
		/// </summary>
		public static Uri Parse(string uriString) => new Uri { _text = uriString };
		public override string ToString() => _text;
	}
}

namespace Android.Database {
	public interface ICursor {
		bool MoveToFirst();
		bool MoveToNext();
		int GetColumnIndex(string columnName);
		string GetString(int columnIndex);
		void Close();
	}
}

namespace Android.Content.Res {
	public class ColorStateList {
		private string _color;

		public ColorStateList(string color) {
			_color = color;
		}

		public override string ToString() => _color;
	}
}

namespace Android.Content {
	public enum FileCreationMode { Private = 0 }

	public class ActivityNotFoundException : Exception {
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public abstract class Context {
		public ContentResolver ContentResolver => new ContentResolver();
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new Phone.Prefs(name);
		public string GetString(int resId) => Phone.Current.GetResString(resId);
	}

	public class Intent {
		public Type Type { get; private set; }

		public Intent(Context packageContext, Type type) {
			Type = type;
		}
	}

	public interface ISharedPreferences {
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		float GetFloat(string key, float defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor {
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		bool Commit();
	}

	public class ContentValues : Dictionary<string, object> {
		public void Put(string key, int value) => this[key] = value;
	}

	/// <summary>
	/// Serves content://sms (all texts) and content://sms/inbox from the phone's sms table.
	/// </summary>
	public class ContentResolver {
		/// <summary>
		/// sortOrder is ignored here, so rows come back in SQLite's order, whereas Android hands it
		/// to the provider to sort by.
		/// </summary>
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) {
			using (var reader = Command(uri, "READ_SMS", "SELECT " + string.Join(", ", projection) + " FROM sms", new ContentValues(), selection, selectionArgs).ExecuteReader()) {
				return new Phone.Cursor(reader);
			}
		}

		public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] whereArgs) =>
			Command(uri, "WRITE_SMS", "UPDATE sms SET " + string.Join(", ", values.Keys.Select((k, i) => k + " = ?" + (i + 1))), values, where, whereArgs).ExecuteNonQuery();

		public int Delete(Android.Net.Uri uri, string where, string[] whereArgs) =>
			Command(uri, "WRITE_SMS", "DELETE FROM sms", new ContentValues(), where, whereArgs).ExecuteNonQuery();

		/// <summary>
		/// The values take ?1 to ?n and the selection's bare ? marks are numbered on from there.
		/// </summary>
		private Microsoft.Data.Sqlite.SqliteCommand Command(Android.Net.Uri uri, string permission, string head, ContentValues values, string where, string[] whereArgs) {
			Phone.Current.CheckPermission(permission);
			int n = values.Count;
			var rows = uri.ToString() == "content://sms/inbox" ? "type = 1" : "1";
			return Phone.Current.Sql(head + " WHERE " + rows + " AND (" + Regex.Replace(where, @"\?", m => "?" + ++n) + ")", values.Values.Concat(whereArgs).ToArray());
		}
	}
}

namespace Android.App {
	public enum Result { Canceled = 0, Ok = -1 }

	public class ApplicationAttribute : Attribute { }

	public class ActivityAttribute : Attribute {
		public bool MainLauncher { get; set; }
	}

	public class Application : Context {
		public static Context Context { get; private set; }

		public Application(IntPtr javaReference, JniHandleOwnership transfer) {
			Context = this;
		}
	}

	public class Activity : Context {
		private Result _result;
		internal View Content;
		internal Activity Caller;
		internal int RequestCode;

		public Application Application => Phone.Current.App;
		public LayoutInflater LayoutInflater => new LayoutInflater();

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual bool OnTouchEvent(MotionEvent e) => false;

		internal void Create() => OnCreate(null);
		public void SetContentView(int layoutResID) => Content = Phone.Current.Inflate(layoutResID);
		public T FindViewById<T>(int id) where T : View => Content.FindViewById<T>(id);
		public void StartActivity(Intent intent) => StartActivityForResult(intent, -1);
		public void StartActivityForResult(Intent intent, int requestCode) => Phone.Current.Start(this, intent, requestCode);
		public void SetResult(Result resultCode) => _result = resultCode;
		public void RunOnUiThread(Action action) => Phone.Current.Run(action);

		/// <summary>
		/// Here OnDestroy and the caller's OnActivityResult run at once under the phone's lock, not
		/// later as on Android.
		/// </summary>
		public void Finish() {
			Phone.Current.Run(() => {
				if (Phone.Current.Stack.Remove(this)) {
					OnDestroy();
					Caller?.OnActivityResult(RequestCode, _result, null);
				}
			});
		}
	}
}

namespace Android.Views {
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public enum MotionEventActions { Up = 1 }

	public class MotionEvent {
		public MotionEventActions Action { get; set; }
	}

	public class View {
		internal List<View> Children = new List<View>();
		internal int Id;

		public ViewStates Visibility { get; set; }
		public event EventHandler Click;

		internal virtual void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

		public T FindViewById<T>(int id) where T : View =>
			(T)(Id == id ? this : Children.Select(c => c.FindViewById<View>(id)).FirstOrDefault(v => v != null));
	}

	public class ViewGroup : View { }

	public class LayoutInflater {
		/// <summary>
		/// root is ignored here; Android attaches the inflated view to a non-null root and returns
		/// that root.
		/// </summary>
		public View Inflate(int resource, ViewGroup root) => Phone.Current.Inflate(resource);
	}

	public interface IMenu {
		IMenuItem Add(int groupId, int itemId, int order, string title);
	}

	public interface IMenuItem {
		int ItemId { get; }
		IMenuItem SetIcon(int iconRes);
		IMenuItem SetIntent(Intent intent);
	}
}

namespace Android.Widget {
	public enum ToastLength { Short = 0 }

	public class TextView : View {
		public string Text { get; set; }
		public ColorStateList TextColors { get; private set; }

		public void SetTextColor(ColorStateList colors) => TextColors = colors;
	}

	public class EditText : TextView { }

	public class Button : TextView { }

	public class CheckBox : Button {
		public bool Checked { get; set; }

		internal override void PerformClick() {
			Checked = !Checked;
			base.PerformClick();
		}
	}

	public class ListView : ViewGroup {
		public BaseAdapter Adapter { get; set; }
	}

	public abstract class BaseAdapter {
		public abstract long GetItemId(int position);
		public abstract int Count { get; }
		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter<T> : BaseAdapter {
		public abstract T this[int position] { get; }
	}

	public class Toast {
		private string _text;

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };
		/// <summary>
		/// Nothing is displayed and the duration is ignored; the text becomes a toast line in the
		/// next printed screen.
		/// </summary>
		public void Show() => Phone.Current.Notes.Append("toast: " + _text + "\n");
	}
}
