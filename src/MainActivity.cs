using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Gms.Analytics;
using Android.Gms.Ads;
using AndroidHUD;
using System.Text.RegularExpressions;
using Android.Util;
using Java.Lang.Reflect;

namespace FuriganaReader
{
	[Activity (Label = "@string/app_name", MainLauncher = true, Icon = "@drawable/icon", Theme = "@style/MainStyle", WindowSoftInputMode=SoftInput.AdjustResize, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
	[IntentFilter (new[]{Intent.ActionSend}, Categories = new []{Intent.CategoryDefault}, DataMimeType = "text/plain", Priority = -1)]
	[IntentFilter (new[]{Intent.ActionSend}, Categories = new []{Intent.CategoryDefault}, DataMimeType = "text/html", Priority = -1)]
	public class MainActivity : Activity
	{
		public static MainActivity activity;
		public static NetworkIO NetIO;
		public static Settings AppSettings;
		public GoogleAnalytics GAI { get; private set; }
		public Tracker GAITracker { get; private set; }
		ContentWorker cWorker;
		IMenuItem mPasteMenu;
		public AdView GAdView { get; private set; }
		public bool IsAdLoaded;
		public bool IsAutoPasted;
		DateTime LastBackButtonHitTime;
		Toast LastBackButtonToast;

		protected override void OnCreate (Bundle bundle)
		{
			activity = this;
			base.OnCreate (bundle);

			// Get Network IO
			NetIO = new NetworkIO();
			AppSettings = new Settings(this);

			SetContentView (Resource.Layout.Main);

			LastBackButtonHitTime = DateTime.MinValue;

			// Receive notice from context variable whenever.
			// App is created or restored from back stack
			GAI = GoogleAnalytics.GetInstance(this);

			if (GAI != null) {
				GAITracker = GAI.NewTracker(Resource.Xml.app_tracker);
				GAI.SetLocalDispatchPeriod(60);
				GAI.ReportActivityStart(this);
				GAITracker.SetScreenName("Main");
				GAITracker.Send(new HitBuilders.ScreenViewBuilder().Build());
			}

			cWorker = new ContentWorker (this);
			cWorker.SetupView ();

			// Get AdView
			GAdView = FindViewById<AdView> (Resource.Id.adView);

			try {
				// Force the overflow menu even on devices with a hardware menu key
				ViewConfiguration config = ViewConfiguration.Get (this);
				// The field is private to ViewConfiguration, so any failure to find or set it is
				// swallowed and the menu key behaves as usual.
				Java.Lang.Reflect.Field menuKeyField = config.Class.GetDeclaredField ("sHasPermanentMenuKey");
				if (menuKeyField != null) {
					menuKeyField.Accessible = true;
					menuKeyField.SetBoolean (config, false);
				}
			} catch (Exception) {
			}
		}

		protected override void OnPostCreate (Bundle savedInstanceState)
		{
			base.OnPostCreate (savedInstanceState);

			// See if the Activity was triggered via ACTION_SEND intent with text/plain mime-type
			if (Intent.ActionSend.Equals (this.Intent.Action) && this.Intent.Type != null) {
				if (this.Intent.Type.Equals ("text/plain")) {
					IsAutoPasted = true;

					// Extract content from Intent
					string Url = this.Intent.GetStringExtra(Intent.ExtraText) ?? string.Empty;

					// Only shared text that starts with an http or https scheme is downloaded; any
					// other plain text shared here is left unused, and IsAutoPasted is already
					// true so OnResume will not paste over it.
					if (Url.StartsWith("http://") || Url.StartsWith("https://")) {
						// Show HUD
						AndHUD.Shared.Show(this, this.Resources.GetString(Resource.String.Downloading), maskType: global::AndroidHUD.MaskType.Black);

						// Download
						MainActivity.NetIO.GetDataAsync(Url, new List<KeyValuePair<string,string>>(), async (Result) => {
							AndHUD.Shared.Show(this, this.Resources.GetString(Resource.String.Processing), maskType: global::AndroidHUD.MaskType.Black);

							// Convert possible HTML string into plain text
							string text = await Task.Run(()=>Formatter.UnHtml(Result));
					
							// The HUD is dismissed here on every successful download, before the
							// length check, so the dialog is not covered by the black mask.
							AndHUD.Shared.Dismiss(this);

							// Add text to Content field if input is less than 2000 characters
							RunOnUiThread(() => {
								// Text over 2000 characters is cut to its first 2000 only if the
								// user confirms the dialog; dismissing it leaves the content
								// unchanged. For example, a page of 3500 characters becomes its
								// first 2000.
								if (text.Length > 2000) {
									using (var builder = new AlertDialog.Builder(MainActivity.activity)) {
										builder
											.SetIconAttribute(global::Android.Resource.Attribute.AlertDialogIcon)
											.SetTitle(Resource.String.CutText)
											.SetMessage(Resource.String.CutTextDescription)
											.SetPositiveButton(Resource.String.Okay, (s, e) => cWorker.SetContent(text.Substring(0, 2000)))
											.Show();
									}
								} else {
									cWorker.SetContent(text);
								}
							});
						}, () => { AndHUD.Shared.Dismiss(this); Log.Debug("Grabber", "Network Error."); }, 5);
					}
				} else if (this.Intent.Type.Equals ("text/html")) {
					IsAutoPasted = true;

					// Extract content from Intent
					string text = this.Intent.GetStringExtra(Intent.ExtraText) ?? string.Empty;

					// Shared HTML is stripped in place without the 2000 character check used for
					// downloaded pages.
					cWorker.SetContent(StripTags(text));
				}
			}
		}

		protected override void OnPause ()
		{
			// Pause AdView
			if (GAdView != null)
				GAdView.Pause ();

			base.OnPause ();
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			// Auto Paste if enabled and OnCreate/OnPostCreate hasn't autopasted from ACTION_SEND Intent
			// OR still hasn't pasted
			if (!IsAutoPasted && AppSettings.AutoPaste) {
				// Set before pasting so each later resume does not paste the clipboard again over
				// what the user has since edited.
				IsAutoPasted = true;
				TryPasteFromClipboard ();
			}

			// Resume AdView
			if (GAdView != null)
				GAdView.Resume ();

			// Proper focusing of Original tab's EditText
			cWorker.FocusInput ();
		}

		protected override void OnDestroy ()
		{
			// Destroy AdView
			if (GAdView != null)
				GAdView.Destroy ();

			if (GAI != null)
				GAI.ReportActivityStop (this);
			
			base.OnDestroy ();
		}

		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged (newConfig);

			// When orientation is changed/isn't this.... The AdView needs to change orientations too
			// 1. check if the AdView is shown
			if (GAdView.Visibility == ViewStates.Visible) {
				// 2. store current LayoutParams
				RelativeLayout.LayoutParams AdViewParams = (RelativeLayout.LayoutParams)GAdView.LayoutParameters;
				RelativeLayout AdViewLayout = (RelativeLayout)GAdView.Parent;

				// 3. destroy old AdView
				AdViewLayout.RemoveView (GAdView);
				GAdView.Destroy ();
				GAdView = null;

				// 4. Create new AdView with new configuration
				GAdView = new AdView (this);
				GAdView.AdSize = AdSize.SmartBanner;
				GAdView.AdUnitId = Resources.GetString (Resource.String.adUnitId);
				// The same id is reused so FindViewById and layout rules that refer to adView
				// still find the new view.
				GAdView.Id = Resource.Id.adView;
				GAdView.LayoutParameters = AdViewParams;
				AdViewLayout.AddView (GAdView);

				// 5. Request new Ad
				GAdView.LoadAd (new AdRequest.Builder ().Build ());
			}
		}


		public void HideInput()
		{
			if (CurrentFocus != null) {
				try {
					Android.Views.InputMethods.InputMethodManager inputManager = (Android.Views.InputMethods.InputMethodManager)GetSystemService(global::Android.Content.Context.InputMethodService);
					inputManager.HideSoftInputFromWindow (this.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
				} catch (Exception) {
				}
			}
		}

		public void KeepScreenOn()
		{
			Window.AddFlags (WindowManagerFlags.KeepScreenOn);
		}

		public void ResetKeepScreenOn()
		{
			Window.ClearFlags (WindowManagerFlags.KeepScreenOn);
		}

		public override void OnBackPressed ()
		{
			// Prompt user to exit app.
			if (DateTime.Now.Subtract (LastBackButtonHitTime).TotalSeconds <= 2.0) {
				// LastBackButtonToast is set by the earlier press, since that press always ran the
				// else branch first.
				LastBackButtonToast.Cancel ();

				Intent startMain = new Intent (Intent.ActionMain);
				startMain.AddCategory (Intent.CategoryHome);
				startMain.SetFlags (ActivityFlags.Null);
				this.StartActivity (startMain);

				// Call Garbage Collector
				GC.Collect ();
				Java.Lang.Runtime.GetRuntime ().Gc ();
			} else {
				RunOnUiThread (() => {
					LastBackButtonToast = Toast.MakeText (this, this.Resources.GetString (Resource.String.PressBackAgain), ToastLength.Short);
					LastBackButtonToast.Show ();
				});
			}

			// Updated on every press, so each press starts a new 2 second window.
			LastBackButtonHitTime = DateTime.Now;
		}

		public void SetAdViewVisibility(bool Visible)
		{
			if (GAdView != null) {
				if (Visible) {
					// Change visibility
					GAdView.Visibility = ViewStates.Visible;

					// The first time the banner is shown an ad is requested; later shows only
					// resume the already loaded view.
					if (!IsAdLoaded) {
						IsAdLoaded = true;
						GAdView.LoadAd (new AdRequest.Builder ().Build ());
					} else {
						GAdView.Resume ();
					}
				} else {
					GAdView.Pause ();
					GAdView.Visibility = ViewStates.Gone;
				}
			}
		}
			
		public async void SetImmersiveMode(bool Immersive)
		{
			if (Immersive) {
				ActionBar.Hide (); // Hide ActionBar (Honeycomb+) // can't call this in a thread (uh, okay...)
				var uiOptions = (int)Window.DecorView.SystemUiVisibility; // kind of old code...
				uiOptions |= (int) SystemUiFlags.Fullscreen; // 4
				uiOptions |= (int) SystemUiFlags.ImmersiveSticky; // 0x1000
				uiOptions |= (int) SystemUiFlags.LayoutStable; // 0x0100
				uiOptions |= (int) SystemUiFlags.HideNavigation; // 0x0002
				uiOptions |= (int) SystemUiFlags.LayoutHideNavigation; // 0x0200
				uiOptions |= (int) SystemUiFlags.LayoutFullscreen; // 0x0400
				// The new flags are applied after a 1 second delay; the ActionBar is hidden or
				// shown at once because it must be changed on the UI thread before the await.
				await Task.Delay (1000);
				// The flags are computed before the delay from the current visibility, so a change
				// made during that second is overwritten.
				RunOnUiThread(() => Window.DecorView.SystemUiVisibility = (StatusBarVisibility) uiOptions);
			} else {
				ActionBar.Show ();
				// This is mostly old code, so it doesn't really matter if main thread or background thread,
				// becuase current Main Thread is paused via await Delay.
				var uiOptions = (int)Window.DecorView.SystemUiVisibility;
				// Alernatively, flip the bit to 0 to show status bar or nav bar
				uiOptions &= ~((int) SystemUiFlags.Fullscreen); // 4
				uiOptions &= ~((int) SystemUiFlags.ImmersiveSticky);
				uiOptions &= ~((int) SystemUiFlags.HideNavigation); // 0x0002
				uiOptions &= ~((int) SystemUiFlags.LayoutHideNavigation); // 0x0200
				uiOptions &= ~((int) SystemUiFlags.LayoutFullscreen); // 0x0400
				await Task.Delay (1000);
				RunOnUiThread(() => Window.DecorView.SystemUiVisibility = (StatusBarVisibility) uiOptions);
			}
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.common, menu);
			mPasteMenu = menu.FindItem (Resource.Id.Paste);

			return base.OnPrepareOptionsMenu (menu);
		}

		public override bool OnPrepareOptionsMenu (Android.Views.IMenu menu)
		{
			ClipboardManager cManager = (ClipboardManager)GetSystemService(Context.ClipboardService);

			// Paste is enabled only on the original tab while the clipboard holds plain text or
			// HTML, matching the checks in TryPasteFromClipboard.
			if (cWorker.CurrentTab != "original")
				mPasteMenu.SetEnabled (false);
			else if (cManager.HasPrimaryClip == false)
				mPasteMenu.SetEnabled (false);
			else if (cManager.PrimaryClipDescription.HasMimeType ("text/plain")
				|| cManager.PrimaryClipDescription.HasMimeType ("text/html"))
				mPasteMenu.SetEnabled (true);
			else
				mPasteMenu.SetEnabled (false);

			return base.OnPrepareOptionsMenu (menu);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
				case Resource.Id.About:
					StartActivity (typeof(AboutActivity));
					return true;

				case Resource.Id.Settings:
					StartActivity (typeof(SettingsActivity));
					return true;

				case Resource.Id.Paste:
					TryPasteFromClipboard ();
					return true;

				case Resource.Id.Clear:
					using (var builder = new AlertDialog.Builder (this)) {
						builder.SetIconAttribute (global::Android.Resource.Attribute.AlertDialogIcon)
							.SetMessage (Resource.String.ClearContentWarning)
							.SetPositiveButton (Resource.String.Okay, (s, e) => cWorker.SetContent (string.Empty))
							.SetNegativeButton (Resource.String.Cancel, (s, e) => { })
							.Show ();
					};
					return true;
			}
			return base.OnOptionsItemSelected (item);
		}

		void TryPasteFromClipboard ()
		{
			ClipboardManager cManager = (ClipboardManager)GetSystemService (Context.ClipboardService);
			if (cManager.HasPrimaryClip && cWorker.CurrentTab == "original") {
				// Filter out contents not text. http://developer.android.com/reference/android/content/ClipDescription.html#anchor_mimetype
				if (cManager.PrimaryClipDescription.HasMimeType ("text/plain")
				    || cManager.PrimaryClipDescription.HasMimeType ("text/html")) {
					// Peek at latest (0) clip item only. Calling Clipboard.Text or peeking at items > 0 will give errors.
					ClipData.Item item = cManager.PrimaryClip.GetItemAt (0);
					cWorker.SetContent (item.Text);
				}
			}
		}

		string StripTags (string source)
		{
			// Removes every tag and the nbsp entity, then trims; other entities are left as they
			// are. For example "<p>a&nbsp;b</p>" becomes "ab".
			string cleanText = Regex.Replace(source, @"<[^>]+>|&nbsp;", "").Trim();
			// Collapses any run of two or more whitespace characters, newlines included, into a
			// single space.
			cleanText = Regex.Replace(cleanText, @"\s{2,}", " ");
			return cleanText;
		}
	}
}
