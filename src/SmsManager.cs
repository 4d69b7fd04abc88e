/*
 * Reads and prunes the phone's SMS store for messages that begin with a configured school name in
 * 【】 brackets. GetDayMsgs queries the inbox for the application's ThisDate, splits each match into
 * school, content and teacher, marks it read and returns the list. When nothing matches or no
 * school is set, it returns a single placeholder item instead. ClearOldMsgs deletes matching
 * messages older than a cutoff taken from the auto-clear setting. Both methods reread the school
 * list from the shared settings on each call.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Database;
using Android.Net;
using Android.Content;

using Uri = Android.Net.Uri;

namespace xxk {
	public class XxtMsg {
		public string SchoolName, TeacherName, Content;
		public int SchoolOrder;
	}

	public class SmsManager {
		private MainApplication _app;

		public SmsManager(Application application) {
			_app = (MainApplication)application;
		}

		public List<XxtMsg> GetDayMsgs() {
			List<XxtMsg> t = new List<XxtMsg>();

			string[] auSchoolNames = GetShoolNames();
			if (auSchoolNames != null) {
				// 构造获取查询条件
				Uri uriQ = Uri.Parse("content://sms/inbox");
				string[] aQ = new string[] { "_id", "body" };
				// SMS dates are in milliseconds since 1970, so the range covers exactly one day;
				// on a phone set to UTC, for example, 2020-01-02 becomes 1577923200000 to 1578009600000.
				string sSel = "date >= ? and date < ?";
				string[] auSel = new string[]{ 
						ConvertToSmsDateTime(_app.ThisDate).ToString(),
						ConvertToSmsDateTime(_app.ThisDate.AddDays(1)).ToString() };

				int iCount = 0;
				ICursor cForLong = _app.ContentResolver.Query(uriQ, aQ, sSel, auSel, null);
				if (cForLong.MoveToFirst()) {
					do {
						var sbody = cForLong.GetString(cForLong.GetColumnIndex("body"));
						// Only the first three names are tried, matching the three colors in
						// MainActivity, and the break makes the first matching name win.
						for (int iSchoolIndex = 0; iSchoolIndex < auSchoolNames.Length && iSchoolIndex < 3; iSchoolIndex++) {
							if (sbody.StartsWith("【" + auSchoolNames[iSchoolIndex] + "】")) {
								iCount++;

								// For "【A】hello【T】" the split gives A, hello, T; three parts and a
								// closing 】 make T the teacher and hello the content. "【A】hello"
								// gives an empty teacher and hello as content. Brackets themselves
								// never reach the content.
								var aSegs = sbody.Split(new string[] { "【", "】" }, StringSplitOptions.RemoveEmptyEntries);

								// add item
								var xxtMsg = new XxtMsg();
								xxtMsg.SchoolName = aSegs[0];
								xxtMsg.TeacherName = aSegs.Length == 3 && sbody.EndsWith("】") ? aSegs[2] : "";
								xxtMsg.Content = "";
								for (int i = 1; i < (string.IsNullOrEmpty(xxtMsg.TeacherName) ? aSegs.Length : aSegs.Length - 1); i++) {
									xxtMsg.Content += aSegs[i];
								}
								xxtMsg.SchoolOrder = iSchoolIndex;

								t.Add(xxtMsg);

								// mark as read
								var values = new ContentValues();
								values.Put("read", 1);
								_app.ContentResolver.Update(uriQ, values, "_id=?", new string[] { cForLong.GetString(cForLong.GetColumnIndex("_id")) });
								break;
							}
						}
					} while (cForLong.MoveToNext());
				}
				cForLong.Close();

				// The placeholder uses SchoolOrder 0 so the adapter can still color it.
				if (iCount == 0) {
					t.Add(new XxtMsg() { SchoolName = "今天没有收到校信通短信", TeacherName = "", Content = "", SchoolOrder = 0 });
				}
			} else {
				t.Add(new XxtMsg() { SchoolName = "请设置学校先：）", TeacherName = "", Content = "", SchoolOrder = 0 });
			}

			return t;
		}

		public int ClearOldMsgs() {
			int iRlt = 0;

			string[] auSchoolNames = GetShoolNames();
			if (auSchoolNames != null) {
				// 构造删除条件
				int iClearBefore = _app.Setup.AutoClear ? 7 : 3000;

				Uri uriQ = Uri.Parse("content://sms");
				string sWhere = "date < ? and protocol = 0 and body like ?";
				string[] arrWhereArgs = new string[] { ConvertToSmsDateTime(DateTime.Now.AddDays(1 - iClearBefore).Date).ToString(), "" };

				// Unlike GetDayMsgs, every configured name is used here. The arguments array is
				// reused with only the pattern replaced, and the deleted counts are summed.
				for (int i = 0; i < auSchoolNames.Length; i++) {
					arrWhereArgs[1] = "【" + auSchoolNames[i] + "】%";
					iRlt += _app.ContentResolver.Delete(uriQ, sWhere, arrWhereArgs);
				}
			}
			return iRlt;
		}

		private double ConvertToSmsDateTime(DateTime t) {
			return (t.ToUniversalTime() - DateTime.Parse("1970-01-01")).TotalMilliseconds;
		}

		private string[] GetShoolNames() {
			// Returns null rather than an empty array when no name is set; callers test for null
			// to show the setup prompt or skip deletion.
			if (!string.IsNullOrEmpty(_app.Setup.SchoolName)) {
				return _app.Setup.SchoolName.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			}
			return null;
		}
	}
}
