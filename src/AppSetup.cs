/*
 * Persists app settings in a private shared-preferences store called "setup". Each setter writes
 * one key and commits at once, and each getter falls back to "", false or 0 when its key is
 * absent.
 */
using System;

using Android.Content;
using Android.OS;

namespace xxk {
	public class AppSetup {
		private ISharedPreferences _setup;

		public AppSetup(Context context) {
			_setup = context.GetSharedPreferences("setup", FileCreationMode.Private);
		}

		public string SchoolName {
			get {
				return _setup.GetString("SchoolName", "");
			}
			set {
				// Trimmed, so blank lines around the newline-separated names are not stored.
				_setup.Edit().PutString("SchoolName", value.Trim()).Commit();
			}
		}

		public bool AutoClear {
			get {
				return _setup.GetBoolean("AutoClear", false);
			}
			set {
				_setup.Edit().PutBoolean("AutoClear", value).Commit();
			}
		}

		public float LastShownUpdTxtVer {
			get {
				return _setup.GetFloat("LastShownUpdTxtVer", 0);
			}
			set {
				_setup.Edit().PutFloat("LastShownUpdTxtVer", value).Commit();
			}
		}
	}
}
