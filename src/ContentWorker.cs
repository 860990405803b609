/*
 * Drives the reader's three tabs: the source text in an edit box, and two web views that show it
 * with hiragana or romaji readings. SetupView must run once the activity's layout is set and
 * before the other members. Selecting a reading tab calls ShowResult. ShowResult reuses a stored
 * result made from the same text, or else sends the text to MainActivity.NetIO under a HUD and
 * stores and renders the reply. Render styles the reply from MainActivity.AppSettings.
 */
using System;
using System.Collections.Generic;
using Android.Webkit;
using Android.Widget;
using AndroidHUD;

namespace FuriganaReader
{
	public class ContentWorker
	{
		MainActivity activity;
		TabHost tabHost;
		EditText editOriginal;
		// Each reading tab's result, kept with the text that it was made from
		Dictionary<string, string[]> results = new Dictionary<string, string[]> ();

		public ContentWorker (MainActivity activity)
		{
			this.activity = activity;
		}

		public string CurrentTab {
			get { return tabHost.CurrentTabTag; }
		}

		public void SetupView ()
		{
			tabHost = activity.FindViewById<TabHost> (Resource.Id.tabHost);
			editOriginal = activity.FindViewById<EditText> (Resource.Id.editOriginal);

			tabHost.Setup ();
			AddTab ("original", Resource.String.tab_original, Resource.Id.editOriginal);
			AddTab ("furigana", Resource.String.tab_furigana, Resource.Id.webFurigana);
			AddTab ("romaji", Resource.String.tab_romaji, Resource.Id.webRomaji);
			// This handler is hooked after the tabs are added, so making the first tab current
			// during AddTab does not reach OnTabChanged.
			tabHost.TabChanged += (sender, e) => OnTabChanged (e.TabId);

			// A change of the conversion options converts again; other changes only redraw
			MainActivity.AppSettings.AppSettingsChanged += (reload) => {
				if (reload)
					results.Clear ();
				// Only the reading tab on screen is refreshed now; the other one picks up the
				// change when it is next selected, since ShowResult runs on every switch.
				if (CurrentTab != "original")
					ShowResult (CurrentTab);
			};
		}

		void AddTab (string tag, int label, int content)
		{
			tabHost.AddTab (tabHost.NewTabSpec (tag).SetIndicator (activity.Resources.GetString (label)).SetContent (content));
		}

		public void SetContent (string text)
		{
			editOriginal.Text = text;
			// Returns to the original tab for editing. Stored results are kept, but they are not
			// reused for the new text because ShowResult compares their source text.
			tabHost.SetCurrentTabByTag ("original");
		}

		public void FocusInput ()
		{
			if (CurrentTab == "original")
				editOriginal.RequestFocus ();
		}

		void OnTabChanged (string tag)
		{
			if (tag == "original") {
				activity.SetImmersiveMode (false);
				activity.ResetKeepScreenOn ();
				activity.SetAdViewVisibility (false);
				FocusInput ();
			} else {
				activity.HideInput ();
				activity.KeepScreenOn ();
				activity.SetImmersiveMode (MainActivity.AppSettings.Immersive);
				activity.SetAdViewVisibility (true);
				ShowResult (tag);
			}
		}

		// Shows the tab's result when it was made from the current text, else converts the text first
		void ShowResult (string tag)
		{
			string text = editOriginal.Text;
			string[] result;
			// A stored result counts only if its source text matches exactly; for example, one
			// added space sends the text for conversion again.
			if (results.TryGetValue (tag, out result) && result [0] == text) {
				Render (tag, result [1]);
				return;
			}

			AndHUD.Shared.Show (activity, activity.Resources.GetString (Resource.String.Processing), maskType: MaskType.Black);
			MainActivity.NetIO.ProcessContent (text, tag == "furigana" ? NetworkIO.RubyType.Hiragana : NetworkIO.RubyType.Romaji, (data) => {
				AndHUD.Shared.Dismiss (activity);
				// Stores the text captured before the request, not what the box holds now. A
				// failure stores nothing, so the next visit to the tab tries again.
				results [tag] = new [] { text, data };
				Render (tag, data);
			}, () => {
				AndHUD.Shared.Dismiss (activity);
				activity.RunOnUiThread (() => Toast.MakeText (activity, activity.Resources.GetString (Resource.String.ConvertError), ToastLength.Short).Show ());
			});
		}

		// Night mode has the settings preview's background
		void Render (string tag, string data)
		{
			Settings s = MainActivity.AppSettings;
			// Doubled braces are literal CSS braces. With FontSize 18 and night mode off, the body
			// rule reads font-size:18pt and background-color:#FFFFFF.
			string page = String.Format ("<style>body{{font-size:{0}pt;color:{1};background-color:{2}}} rt{{font-size:{3}pt;color:{4}}}</style>{5}",
				s.FontSize, s.NightMode ? s.FontColorNight : s.FontColor, s.NightMode ? "#2A2A2A" : "#FFFFFF",
				s.RubySize, s.NightMode ? s.RubyColorNight : s.RubyColor, data);
			WebView web = activity.FindViewById<WebView> (tag == "furigana" ? Resource.Id.webFurigana : Resource.Id.webRomaji);
			activity.RunOnUiThread (() => web.LoadDataWithBaseURL (null, page, "text/html", "UTF-8", null));
		}
	}
}
