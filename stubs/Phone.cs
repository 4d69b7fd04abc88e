// Stand-in for the phone that hosts the app: one SQLite file holds its SMS store and shared
// preferences; it creates the application, keeps the activity stack, builds screens from the
// layout files and takes commands from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml.Linq;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Data.Sqlite;

namespace Android {
	public class Phone : IDisposable {
		private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		private readonly object _lock = new object();
		private readonly SqliteConnection _db;
		private int _depth;

		public static Phone Current { get; private set; }
		internal Application App;
		internal readonly List<Activity> Stack = new List<Activity>();
		internal readonly StringBuilder Notes = new StringBuilder();

		public Phone(string dbPath) {
			_db = new SqliteConnection("Data Source=" + dbPath + ";Pooling=False");
			_db.Open();
			Sql("CREATE TABLE IF NOT EXISTS sms (_id INTEGER PRIMARY KEY, date INTEGER, protocol INTEGER, read INTEGER, type INTEGER, body TEXT);" +
				"CREATE TABLE IF NOT EXISTS prefs (name TEXT, key TEXT, value TEXT, PRIMARY KEY (name, key))").ExecuteNonQuery();
			Current = this;
		}

		public static void Main(string[] args) {
			using (var phone = new Phone(args.Length > 0 ? args[0] : "phone.db")) {
				string line;
				while ((line = Console.ReadLine()) != null) {
					try {
						Console.Write(phone.Do(line));
					} catch (Exception e) {
						Console.WriteLine("error: " + e.Message);
					}
				}
			}
		}

		public void Dispose() => _db.Dispose();

		/// <summary>
		/// Runs one typed command and returns the screen after it.
		/// </summary>
		public string Do(string command) {
			lock (_lock) {
				_depth++;
				try {
					Command(command.Split(' ', 3), command);
				} finally {
					_depth--;
				}
				return Screen();
			}
		}

		/// <summary>
		/// Runs work under the phone's lock; work from outside a command that changes the top
		/// activity, such as a timer's, prints the new screen.
		/// </summary>
		internal void Run(Action work) {
			lock (_lock) {
				var top = Stack.LastOrDefault();
				_depth++;
				try {
					work();
				} finally {
					_depth--;
				}
				if (_depth == 0 && Stack.LastOrDefault() != top) {
					Console.Write(Screen());
				}
			}
		}

		private void Command(string[] w, string command) {
			var top = Stack.LastOrDefault();
			switch (w[0]) {
				case "sms":
					var p = command.Split(' ', 4);
					var date = new DateTimeOffset(DateTime.ParseExact(p[1] + " " + p[2], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
					Sql("INSERT INTO sms (date, protocol, read, type, body) VALUES (?1, 0, 0, 1, ?2)", date.ToUnixTimeMilliseconds(), p[3]).ExecuteNonQuery();
					break;
				case "launch":
					var types = GetType().Assembly.GetTypes();
					if (App == null) {
						App = (Application)Activator.CreateInstance(types.First(t => t.IsDefined(typeof(ApplicationAttribute))), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
					}
					Start(null, new Intent(App, types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)), -1);
					break;
				case "tap":
					top.OnTouchEvent(new MotionEvent { Action = MotionEventActions.Up });
					break;
				case "click":
					top.FindViewById<View>(ResId("Id", w[1])).PerformClick();
					break;
				case "type":
					top.FindViewById<EditText>(ResId("Id", w[1])).Text = w[2].Replace("\\n", "\n");
					break;
				case "menu":
					var menu = new Menu();
					top.OnCreateOptionsMenu(menu);
					if (w.Length == 1) {
						foreach (var i in menu.Items) {
							Notes.Append("menu " + i.ItemId + ": " + i.Title + "\n");
						}
					} else {
						var item = menu.Items.First(i => i.ItemId == int.Parse(w[1]));
						// As on Android, an item that the activity does not handle starts its intent.
						if (!top.OnOptionsItemSelected(item) && item.Intent != null) {
							top.StartActivity(item.Intent);
						}
					}
					break;
				case "back":
					top.Finish();
					break;
				default:
					throw new ArgumentException("unknown command: " + w[0]);
			}
		}

		/// <summary>
		/// The top activity's name, its visible views and any toast or menu shown since the last
		/// screen.
		/// </summary>
		public string Screen() {
			lock (_lock) {
				var top = Stack.LastOrDefault();
				var sb = new StringBuilder("== " + (top == null ? "home" : top.GetType().Name) + "\n");
				if (top != null) {
					Show(sb, top.Content, "");
				}
				sb.Append(Notes);
				Notes.Clear();
				return sb.ToString();
			}
		}

		private void Show(StringBuilder sb, View view, string indent) {
			if (view.Visibility != ViewStates.Visible) {
				return;
			}
			var text = view as TextView;
			if (text != null) {
				var check = view is CheckBox ? (((CheckBox)view).Checked ? " [x]" : " [ ]") : "";
				var color = text.TextColors != null ? " " + text.TextColors : "";
				sb.Append(indent + (view.Id != 0 ? ResName("Id", view.Id) : "text") + ":" + check + " " + text.Text.Replace("\n", "\\n") + color + "\n");
			}
			foreach (var child in view.Children) {
				Show(sb, child, indent);
			}
			var list = view as ListView;
			if (list != null && list.Adapter != null) {
				for (int i = 0; i < list.Adapter.Count; i++) {
					Show(sb, list.Adapter.GetView(i, null, list), indent + "  ");
				}
			}
		}

		/// <summary>
		/// Creates the activity that the intent names on top of the stack, then runs its OnCreate.
		/// </summary>
		internal void Start(Activity caller, Intent intent, int requestCode) {
			// OnCreate runs before StartActivity returns, whereas Android creates the new activity
			// later.
			Run(() => {
				if (!intent.Type.IsDefined(typeof(ActivityAttribute))) {
					throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Type.FullName);
				}
				var activity = (Activity)Activator.CreateInstance(intent.Type);
				activity.Caller = requestCode >= 0 ? caller : null;
				activity.RequestCode = requestCode;
				Stack.Add(activity);
				activity.Create();
			});
		}

		internal View Inflate(int layout) => Build(Load("Resources/layout/" + ResName("Layout", layout) + ".axml"));
		private XElement Load(string file) => XElement.Load(Path.Combine(AppContext.BaseDirectory, file));

		private View Build(XElement e) {
			// A tag with no matching widget class becomes a plain ViewGroup, whereas Android's
			// inflater throws.
			var view = (View)Activator.CreateInstance(Type.GetType("Android.Widget." + e.Name.LocalName) ?? typeof(ViewGroup));
			var id = (string)e.Attribute(AndroidNs + "id");
			if (id != null) {
				view.Id = ResId("Id", id.Substring(id.IndexOf('/') + 1));
			}
			var visibility = (string)e.Attribute(AndroidNs + "visibility");
			if (visibility != null) {
				view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
			}
			var text = view as TextView;
			if (text != null) {
				// The text attribute is taken as written, so an @string reference is not resolved
				// as Android would resolve it.
				text.Text = (string)e.Attribute(AndroidNs + "text") ?? "";
				var color = (string)e.Attribute(AndroidNs + "textColor");
				if (color != null) {
					text.SetTextColor(new ColorStateList(color));
				}
			}
			foreach (var child in e.Elements()) {
				view.Children.Add(Build(child));
			}
			return view;
		}

		internal string GetResString(int id) {
			return Load("Resources/values/Strings.xml").Elements("string").First(e => (string)e.Attribute("name") == ResName("String", id)).Value;
		}

		/// <summary>
		/// kind is a class nested in the app's Resource class, such as Layout or Id.
		/// </summary>
		private Type Res(string kind) => App.GetType().Assembly.GetType(App.GetType().Namespace + ".Resource+" + kind);

		private string ResName(string kind, int id) => Res(kind).GetFields().First(f => (int)f.GetValue(null) == id).Name;
		private int ResId(string kind, string name) => (int)Res(kind).GetField(name).GetValue(null);

		internal void CheckPermission(string permission) {
			if (!Load("Properties/AndroidManifest.xml").Elements("uses-permission").Any(e => (string)e.Attribute(AndroidNs + "name") == "android.permission." + permission)) {
				throw new SecurityException("Permission Denial: requires android.permission." + permission);
			}
		}

		/// <summary>
		/// The arguments are bound to ?1, ?2 … in order.
		/// </summary>
		internal SqliteCommand Sql(string sql, params object[] args) {
			var command = _db.CreateCommand();
			command.CommandText = sql;
			for (int i = 0; i < args.Length; i++) {
				command.Parameters.AddWithValue("?" + (i + 1), args[i]);
			}
			return command;
		}

		private class Menu : IMenu {
			public List<MenuItem> Items = new List<MenuItem>();

			/// <summary>
			/// groupId and order are ignored, so items keep the order they were added in, rather
			/// than the sorting Android applies by order.
			/// </summary>
			public IMenuItem Add(int groupId, int itemId, int order, string title) {
				Items.Add(new MenuItem { ItemId = itemId, Title = title });
				return Items.Last();
			}
		}

		private class MenuItem : IMenuItem {
			public int ItemId { get; set; }
			public string Title;
			public Intent Intent;

			/// <summary>
			/// The icon is ignored.
			/// </summary>
			public IMenuItem SetIcon(int iconRes) => this;

			public IMenuItem SetIntent(Intent intent) {
				Intent = intent;
				return this;
			}
		}

		/// <summary>
		/// A query's rows, read whole when it runs.
		/// </summary>
		internal class Cursor : ICursor {
			private readonly List<object[]> _rows = new List<object[]>();
			private readonly string[] _columns;
			private int _position = -1;

			internal Cursor(SqliteDataReader reader) {
				_columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
				while (reader.Read()) {
					_rows.Add(new object[reader.FieldCount]);
					reader.GetValues(_rows.Last());
				}
			}

			public bool MoveToFirst() => (_position = 0) < _rows.Count;
			public bool MoveToNext() => ++_position < _rows.Count;
			public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
			public string GetString(int columnIndex) => Convert.ToString(_rows[_position][columnIndex], CultureInfo.InvariantCulture);
			/// <summary>
			/// Close frees nothing, as the rows are already held in memory.
			/// </summary>
			public void Close() { }
		}

		/// <summary>
		/// One preferences file; Edit gives a new editor whose puts are saved on Commit.
		/// </summary>
		internal class Prefs : ISharedPreferences, ISharedPreferencesEditor {
			private readonly string _name;
			private readonly Dictionary<string, string> _edits = new Dictionary<string, string>();

			internal Prefs(string name) {
				_name = name;
			}

			/// <summary>
			/// Every value is stored as text and converted on read, so a key put as one type can be
			/// read as another, where Android throws ClassCastException.
			/// </summary>
			private T Get<T>(string key, T defValue) {
				var value = Current.Sql("SELECT value FROM prefs WHERE name = ?1 AND key = ?2", _name, key).ExecuteScalar();
				return value == null ? defValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}

			private ISharedPreferencesEditor Put(string key, object value) {
				_edits[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
				return this;
			}

			public string GetString(string key, string defValue) => Get(key, defValue);
			public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
			public float GetFloat(string key, float defValue) => Get(key, defValue);
			public ISharedPreferencesEditor Edit() => new Prefs(_name);
			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

			public bool Commit() {
				foreach (var edit in _edits) {
					Current.Sql("INSERT OR REPLACE INTO prefs VALUES (?1, ?2, ?3)", _name, edit.Key, edit.Value).ExecuteNonQuery();
				}
				// Commit always reports success, whereas Android returns false when the write
				// fails.
				return true;
			}
		}
	}
}
