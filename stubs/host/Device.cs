// Stand-in for the Android device: runs the app on one UI thread, takes taps as typed commands and prints the
// screen after each (see README). Not Android.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Ads;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidHUD;
using ColorPicker;

namespace FuriganaReader.Host
{
	public class Device : SynchronizationContext
	{
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
		readonly Intent intent = new Intent (Intent.ActionMain);

		// Arguments: [--data DIR] [--send MIME TEXT]
		public Device (params string[] args)
		{
			int data = Array.IndexOf (args, "--data"), send = Array.IndexOf (args, "--send");
			if (send >= 0)
				intent = new Intent (Intent.ActionSend).SetType (args [send + 1]).PutExtra (Intent.ExtraText, Unescape (args.ElementAtOrDefault (send + 2)));
			var thread = new Thread (Loop) { IsBackground = true };
			ActivityThread.Task.Clear ();
			ActivityThread.Toasts.Clear ();
			ActivityThread.Dialog = null;
			ActivityThread.Left = false;
			ActivityThread.DataDir = data >= 0 ? args [data + 1] : "android-data";
			ActivityThread.UiContext = this;
			ActivityThread.UiThread = thread;
			thread.Start ();
		}

		public static void Main (string[] args)
		{
			var device = new Device (args);
			Console.Write (device.Start ());
			string line;
			while (!ActivityThread.Left && (line = Console.ReadLine ()) != null && line.Trim () != "quit")
				Console.Write (device.Command (line));
		}

		/// <summary>
		/// Queues the callback for the one loop thread, where the base SynchronizationContext sends
		/// it to the thread pool.
		/// </summary>
		public override void Post (SendOrPostCallback d, object state) => queue.Add (() => d (state));

		void Loop ()
		{
			SetSynchronizationContext (this);
			foreach (var work in queue.GetConsumingEnumerable ()) {
				// A thrown exception is printed and the loop goes on with the next item, where
				// Android would end the app's process.
				try {
					work ();
				} catch (Exception e) {
					Console.Error.WriteLine ("E/AndroidRuntime: FATAL EXCEPTION: " + e);
				}
			}
		}

		// Runs the step on the UI thread, then the screen once what the step posted has run
		string Show (Func<string> step)
		{
			var done = new TaskCompletionSource<string> ();
			string said = "the app crashed\n";
			Post (_ => {
				try {
					said = step ();
				} finally {
					Post (__ => done.SetResult (said + Screen ()), null);
				}
			}, null);
			return done.Task.Result;
		}

		// Launches the activity marked MainLauncher
		public string Start () => Show (() => {
			ActivityThread.Launch (Assembly.Load ("FuriganaReader").GetTypes ().First (t => t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true), intent);
			return "";
		});

		public string Command (string line) => Show (() => Execute (line.Trim ().Split (' ', 3).Concat (new[] { "", "" }).ToArray ()));

		string Execute (string[] words)
		{
			var activity = ActivityThread.Top;
			var res = activity.Resources;
			int id = res.GetIdentifier (words [1], "id", null);
			var view = id == 0 ? null : activity.FindViewById<View> (id);
			var dialog = ActivityThread.Dialog;
			switch (words [0]) {
			case "type" when view is EditText edit:
				edit.Text = Unescape (words [2]);
				edit.RequestFocus ();
				break;
			case "click" when view != null:
				view.PerformClick ();
				break;
			case "tab" when Views (activity.Window.DecorView).OfType<TabHost> ().FirstOrDefault () is TabHost tabHost:
				tabHost.SetCurrentTabByTag (words [1]);
				return tabHost.CurrentTabTag == words [1] ? "" : "no tab " + words [1] + "\n";
			case "menu" when ActivityThread.OpenMenu () is IMenu menu:
				var item = menu.FindItem (id);
				if (words [1] == "")
					return "menu: " + string.Join (", ", Enumerable.Range (0, menu.Size ()).Select (menu.GetItem)
						.Select (i => res.GetResourceEntryName (i.ItemId) + " \"" + i.Title + "\"" + (i.IsEnabled ? "" : " (disabled)"))) + "\n";
				if (item?.IsEnabled != true)
					return "no enabled menu item " + words [1] + "\n";
				activity.OnOptionsItemSelected (item);
				break;
			case "switch" when view is Switch sw && sw.Enabled && (words [2] == "on" || words [2] == "off"):
				sw.Checked = words [2] == "on";
				break;
			case "seek" when view is SeekBar seekBar && int.TryParse (words [2], out int progress):
				seekBar.Progress = progress;
				break;
			case "select" when view is Spinner spinner && int.TryParse (words [2], out int position) && position >= 0 && position < spinner.Adapter.Count:
				spinner.SetSelection (position);
				break;
			case "ok" when (dialog as AlertDialog)?.GetButton ((int)DialogButtonType.Positive) is Button ok:
				ok.PerformClick ();
				break;
			case "cancel" when (dialog as AlertDialog)?.GetButton ((int)DialogButtonType.Negative) is Button cancel:
				cancel.PerformClick ();
				break;
			case "pick" when dialog is ColorPickerDialog picker:
				picker.Pick (ColorPickerDialog.HexToColor (words [1]));
				break;
			case "copy":
				((ClipboardManager)activity.GetSystemService (Context.ClipboardService)).PrimaryClip = new ClipData (words [1], new ClipData.Item (Unescape (words [2])));
				break;
			case "back":
				ActivityThread.Back ();
				break;
			case "rotate":
				// Only activities that declare Orientation in ConfigurationChanges hear of the
				// turn. Android would destroy and recreate any other activity, while here it is
				// left as it is.
				if (activity.GetType ().GetCustomAttribute<ActivityAttribute> ().ConfigurationChanges.HasFlag (ConfigChanges.Orientation))
					activity.OnConfigurationChanged (new Configuration ());
				break;
			case "screen":
				break;
			default:
				return "unknown command, id or value: " + string.Join (" ", words).Trim () + "\n";
			}
			return "";
		}

		static string Unescape (string text) => text?.Replace ("\\n", "\n");
		static string Hex (int argb) => "#" + (argb & 0xFFFFFF).ToString ("X6");

		static IEnumerable<View> Views (View view)
		{
			var group = view as ViewGroup;
			return Enumerable.Range (0, group?.ChildCount ?? 0).SelectMany (i => Views (group.GetChildAt (i))).Prepend (view);
		}

		string Screen ()
		{
			if (ActivityThread.Left)
				return "left the app\n";
			var activity = ActivityThread.Top;
			var res = activity.Resources;
			string label = activity.GetType ().GetCustomAttribute<ActivityAttribute> ().Label.Substring (8);
			var screen = new StringBuilder ("== " + res.GetString (res.GetIdentifier (label, "string", null)) + " | window flags: " + activity.Window.Flags
				+ " | ui: " + (SystemUiFlags)activity.Window.DecorView.SystemUiVisibility + " | action bar " + (activity.ActionBar.IsShowing ? "shown\n" : "hidden\n"));
			foreach (var view in Views (activity.Window.DecorView).Where (v => res.GetResourceEntryName (v.Id) != null))
				screen.AppendLine (res.GetResourceEntryName (view.Id) + (view.Visibility == ViewStates.Gone ? " (gone)" : "") + ": " + State (view));
			if (ActivityThread.Dialog is AlertDialog dialog)
				screen.AppendLine ("dialog: " + dialog.Title + " | " + dialog.Message + " | ok: " + dialog.GetButton (-1)?.Text + " | cancel: " + dialog.GetButton (-2)?.Text);
			if (ActivityThread.Dialog is ColorPickerDialog picker)
				screen.AppendLine ("colour picker: " + picker.Title + " | " + Hex (picker.Color.ToArgb ()));
			if (AndHUD.Shared.Status != null)
				screen.AppendLine ("hud: " + AndHUD.Shared.Status);
			ActivityThread.Toasts.ForEach (toast => screen.AppendLine ("toast: " + toast));
			ActivityThread.Toasts.Clear ();
			return screen.ToString ();
		}

		static string State (View view) => view switch {
			TabHost tabHost => "tab " + tabHost.CurrentTabTag,
			Switch sw => (sw.Checked ? sw.TextOn : sw.TextOff) + (sw.Enabled ? " " : " (disabled) ") + sw.Text,
			TextView text => text.Text.Replace ("\n", "\\n") + (text.CurrentTextColor == 0 ? "" : " (colour " + Hex (text.CurrentTextColor) + ")"),
			SeekBar seekBar => seekBar.Progress + " of " + seekBar.Max,
			Spinner spinner => spinner.Adapter.GetItem (spinner.SelectedItemPosition),
			WebView web => web.Page,
			AdView ad => (ad.AdRequested ? "ad requested" : "no ad requested") + ", unit " + ad.AdUnitId,
			_ => view.BackgroundColor.ToArgb () == 0 ? "" : "background " + Hex (view.BackgroundColor.ToArgb ())
		};
	}
}
