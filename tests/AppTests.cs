/*
 * Runs end-to-end scenarios by typing phone commands into a fresh Phone backed by a temporary
 * SQLite file. It checks the printed screens and counts sms rows through a second connection. Do
 * records when a launch is sent, so Dispose can wait out the splash timer before closing and
 * deleting the database. Text dates are built relative to the local current day.
 */
using System;
using System.IO;
using System.Threading;

using Android;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace xxk.Tests {
	/// <summary>
	/// Drives the app through the phone's commands; each test waits out the splash timer it started.
	/// </summary>
	public class AppTests : IDisposable {
		private readonly string _db = Path.GetTempFileName();
		private readonly Phone _phone;
		private DateTime _launched;

		public AppTests() {
			_phone = new Phone(_db);
		}

		public void Dispose() {
			// With no launch, _launched is DateTime.MinValue, so the wait is negative and nothing
			// sleeps; after a launch 1 s ago it sleeps 2.5 s.
			var wait = _launched.AddSeconds(3.5) - DateTime.UtcNow;
			if (wait > TimeSpan.Zero) {
				Thread.Sleep(wait);
			}
			_phone.Dispose();
			File.Delete(_db);
		}

		/// <summary>
		/// Only the screen after the last command is returned; the screens in between are dropped.
		/// </summary>
		private string Do(params string[] commands) {
			string screen = null;
			foreach (var command in commands) {
				if (command == "launch") {
					_launched = DateTime.UtcNow;
				}
				screen = _phone.Do(command);
			}
			return screen;
		}

		/// <summary>
		/// The phone splits an sms command at its first three spaces only, so the body may contain
		/// spaces.
		/// </summary>
		private static string Sms(int daysAgo, string body, string time = "09:00") {
			return "sms " + DateTime.Now.Date.AddDays(-daysAgo).ToString("yyyy-MM-dd") + " " + time + " " + body;
		}

		/// <summary>
		/// A separate connection, unpooled like the phone's, reads the same file the phone writes.
		/// </summary>
		private long Count(string where, object value) {
			using (var db = new SqliteConnection("Data Source=" + _db + ";Pooling=False")) {
				db.Open();
				var command = db.CreateCommand();
				command.CommandText = "SELECT count(*) FROM sms WHERE " + where;
				command.Parameters.AddWithValue("@v", value);
				return (long)command.ExecuteScalar();
			}
		}

		[Fact]
		public void SplashShowsUpdateNoteOnceAndClearCountThenOpensMain() {
			var s = Do("launch");
			Assert.Contains("tvUpdateTxt", s);
			Assert.Contains("tvClearTip: 已清除 0 条", s);
			Assert.StartsWith("== MainActivity", Do("tap", "type etSchoolName A", "click btnSave"));

			// Even without auto-clear, the second launch removes a 3001-day-old text, and the
			// update note no longer shows.
			s = Do(Sms(3001, "【A】old"), "back", "launch");
			Assert.DoesNotContain("tvUpdateTxt", s);
			Assert.Contains("tvClearTip: 已清除 1 条", s);
			// The splash moves on by itself, so Screen is polled every 100 ms, 50 times, for up to
			// 5 s, without sending a command.
			for (int i = 0; i < 50 && s.StartsWith("== WelcomeActivity"); i++) {
				Thread.Sleep(100);
				s = _phone.Screen();
			}
			Assert.StartsWith("== MainActivity", s);
		}

		[Fact]
		public void ClearOldMsgsDeletesOldSchoolTextsByAutoClear() {
			Do("launch", "tap", "type etSchoolName A", "click cbAutoClear", "click btnSave", "back",
				Sms(8, "【A】old"), Sms(2, "【A】recent"), Sms(8, "【B】other"), Sms(8, "hello"));
			// With auto-clear on, only school A's 8-day-old text goes; the 2-day-old one, school
			// B's and the untagged one stay, so 3 of 4 remain.
			Assert.Contains("已清除 1 条", Do("launch"));
			Assert.Equal(0, Count("body = @v", "【A】old"));
			Assert.Equal(3, Count("type = @v", 1));

			// Auto-clear is switched off again; of the three new texts only the 3001-day-old one
			// is cleared, so 3 + 3 − 1 = 5 remain.
			Do("tap", "menu 1", "click cbAutoClear", "click btnSave", "back", Sms(8, "【A】week"), Sms(2999, "【A】2999"), Sms(3001, "【A】3001"));
			Assert.Contains("已清除 1 条", Do("launch"));
			Assert.Equal(0, Count("body = @v", "【A】3001"));
			Assert.Equal(5, Count("type = @v", 1));
		}

		[Fact]
		public void DayListShowsSchoolTextsSplitAndColouredAndMarksThemRead() {
			Assert.StartsWith("== SetupActivity", Do("launch", "tap"));
			Assert.Contains("txtSchoolName: 请设置学校先：）", Do("back"));

			var s = Do(Sms(0, "【A】hello【Mr B】"), Sms(0, "【B】notice"), Sms(0, "【C】x"), Sms(0, "hello"),
				"menu 1", "type etSchoolName A\\nB", "click btnSave");
			// The tagged body splits into school, content and teacher, each school keeps its own
			// colour, and a missing teacher shows blank; 【C】 and the untagged text are left out,
			// and the two shown are marked read.
			Assert.Contains("txtSchoolName: A #FFCC0000\n  txtContent: hello\n  txtTeacherName: Mr B #FFCC0000\n", s);
			Assert.Contains("txtSchoolName: B #FF0099CC\n  txtContent: notice\n  txtTeacherName:  #FF0099CC\n", s);
			Assert.Equal(2, s.Split("txtSchoolName").Length - 1);
			Assert.Equal(2, Count("read = @v", 1));
			Assert.Contains("txtSchoolName: 今天没有收到校信通短信", Do("click btnPrevDay"));
		}

		[Fact]
		public void DayButtonsStepBackAndForthAndLaunchShowsToday() {
			var s = Do(Sms(1, "【A】yesterday"), Sms(0, "【A】today"), "launch", "tap", "type etSchoolName A", "click btnSave");
			Assert.Contains("txtContent: today", s);
			Assert.DoesNotContain("btnNextDay", s);

			s = Do("click btnPrevDay");
			Assert.Contains("tvThisDay: " + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), s);
			Assert.Contains("txtContent: yesterday", s);
			Assert.Contains("btnNextDay: 后一天", s);

			s = Do("click btnNextDay");
			Assert.Contains("（今天）", s);
			Assert.Contains("txtContent: today", s);
			Assert.DoesNotContain("btnNextDay", s);

			Assert.Contains("txtContent: today", Do("click btnPrevDay", "back", "launch", "tap"));
		}

		[Fact]
		public void SetupRejectsBadNamesSavesTrimmedAndReloadsOnlyAfterSave() {
			// The second space after the id is the typed text, so a blank name is tried first.
			var s = Do("launch", "tap", "type etSchoolName  ", "click btnSave");
			Assert.StartsWith("== SetupActivity", s);
			Assert.Contains("toast: 学校名称不能为空！", s);
			s = Do("type etSchoolName A\\nB\\nC\\nD", "click btnSave");
			Assert.StartsWith("== SetupActivity", s);
			Assert.Contains("toast: 最多可设置三个学校！", s);

			// Surrounding whitespace is trimmed but the inner blank line stays, giving A\n\nB,
			// which Show prints with escaped newlines.
			Assert.Contains("txtContent: hi", Do(Sms(0, "【B】hi"), "type etSchoolName \\n A\\n\\nB \\n", "click cbAutoClear", "click btnSave"));
			s = Do("menu 1");
			Assert.Contains("etSchoolName: A\\n\\nB\n", s);
			Assert.Contains("cbAutoClear: [x]", s);
			// Leaving setup with back, without saving, does not reload the list, so the newer text
			// stays hidden.
			Assert.DoesNotContain("txtContent: new", Do(Sms(0, "【A】new"), "back"));
		}

		[Fact]
		public void MenuOpensSetupAndAboutThroughItsIntent() {
			var s = Do("launch", "tap", "type etSchoolName A", "click btnSave", "menu");
			Assert.Contains("menu 1: 设置\nmenu 2: 关于\n", s);
			Assert.StartsWith("== SetupActivity", Do("menu 1"));
			Assert.StartsWith("== AboutActivity", Do("back", "menu 2"));
		}

		[Fact]
		public void TextBefore8InChinaTimeShowsUnderItsOwnDay() {
			var zone = Environment.GetEnvironmentVariable("TZ");
			// .NET reads TZ on Unix-like systems, and clearing the cache makes TimeZoneInfo.Local
			// pick it up; the finally restores both.
			Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
			TimeZoneInfo.ClearCachedData();
			try {
				// 07:30 in Shanghai is 23:30 UTC the day before, yet the text must appear under
				// today and not under the previous day.
				Assert.Contains("txtContent: early", Do(Sms(0, "【A】early", "07:30"), "launch", "tap", "type etSchoolName A", "click btnSave"));
				Assert.DoesNotContain("txtContent: early", Do("click btnPrevDay"));
			} finally {
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}
	}
}
