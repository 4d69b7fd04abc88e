/*
 * Holds the state all activities share for the process: the browsed date, which starts at today,
 * and the single settings and SMS-manager instances created once in the constructor.
 */
using System;

using Android.App;
using Android.Runtime;

namespace xxk {
	[Application]
	public class MainApplication : Application {
		public DateTime ThisDate { get; set; }
		public AppSetup Setup { get; private set; }
		public SmsManager SmsMan { get; private set; }

		public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer) {

			ThisDate = DateTime.Now.Date;

			Setup = new AppSetup(Context);
			SmsMan = new SmsManager(this);
		}
	}
}
