/*
 * Holds the reader's display and conversion options and persists them in the private "Furigana"
 * shared-preferences file. On first run, detected by an "Installed" value of 0, the constructor
 * writes defaults; later runs load the stored values. SaveSettings writes every field plus that
 * flag and then raises AppSettingsChanged, passing on whether a reload is wanted.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Text;
using Android.Graphics;
using Android.Provider;
using System.Globalization;

namespace FuriganaReader
{
	public class Settings
	{

		public int FontSize { get; set; }
		public int RubySize { get; set; }
		public string FontColor { get; set; }
		public string RubyColor { get; set; }
		public string FontColorNight { get; set; }
		public string RubyColorNight { get; set; }
		public bool NightMode { get; set; }
		public bool Immersive { get; set; }
		public bool AutoPaste { get; set; }
		public bool NotateKatagana { get; set; }
		/// <summary>
		/// A value of 0 sends ruby position "top" to the conversion service; any other value sends
		/// "bottom".
		/// </summary>
		public int RubyPosition { get; set; }
		/// <summary>
		/// This is an index from 0 to 3 that NetworkIO.ProcessContent maps to a romaji rule.
		/// </summary>
		public int RomajiSystem { get; set; }



		#region Constructors

		private ISharedPreferences prefs;

		public Settings(Context context)
		{
			prefs = context.GetSharedPreferences ("Furigana", FileCreationMode.Private);
			// CreateDefaultSettings saves, which sets Installed to 1, so only the first
			// construction takes this branch. No handler can be attached yet, so that save raises
			// no event.
			if (prefs.GetInt ("Installed", 0) == 0) {
				CreateDefaultSettings ();
			} else {
				LoadSettings ();
			}
		}

		#endregion

		#region Methods

		public void CreateDefaultSettings()
		{
			FontSize = 16;
			RubySize = 8;
			FontColor = "#000000";
			RubyColor = "#000000";
			FontColorNight = "#FFFFFF";
			RubyColorNight = "#FFFFFF";
			NightMode = false;
			Immersive = false;
			AutoPaste = false;
			NotateKatagana = true;
			RubyPosition = 0;
			RomajiSystem = 1;

			SaveSettings();
		}

		/// <summary>
		/// The fallbacks repeat CreateDefaultSettings so that a missing key gives the same default.
		/// The keys must match those written in SaveSettings.
		/// </summary>
		public void LoadSettings()
		{
			FontSize = prefs.GetInt ("FontSize", 16);
			RubySize = prefs.GetInt ("RubySize", 8);
			FontColor = prefs.GetString ("FontColor", "#000000");
			RubyColor = prefs.GetString ("RubyColor", "#000000");
			FontColorNight = prefs.GetString ("FontColorNight", "#FFFFFF");
			RubyColorNight = prefs.GetString ("RubyColorNight", "#FFFFFF");
			NightMode = prefs.GetBoolean ("NightMode", false);
			Immersive = prefs.GetBoolean ("Immersive", false);
			AutoPaste = prefs.GetBoolean ("AutoPaste", false);
			NotateKatagana = prefs.GetBoolean ("NotateKatagana", true);
			RubyPosition = prefs.GetInt ("RubyPosition", 0);
			RomajiSystem = prefs.GetInt ("RomajiSystem", 1);
		}

		/// <summary>
		/// Commit writes synchronously before listeners are told. SettingsActivity sets reload when
		/// an option sent to the conversion service changed.
		/// </summary>
		public void SaveSettings(bool reload = false)
		{
			ISharedPreferencesEditor editor = prefs.Edit();

			editor.PutInt ("Installed", 1);
			editor.PutInt ("FontSize", FontSize);
			editor.PutInt ("RubySize", RubySize);
			editor.PutString ("FontColor", FontColor);
			editor.PutString ("RubyColor", RubyColor);
			editor.PutString ("FontColorNight", FontColorNight);
			editor.PutString ("RubyColorNight", RubyColorNight);
			editor.PutBoolean ("NightMode", NightMode);
			editor.PutBoolean ("Immersive", Immersive);
			editor.PutBoolean ("AutoPaste", AutoPaste);
			editor.PutBoolean ("NotateKatagana", NotateKatagana);
			editor.PutInt ("RubyPosition", RubyPosition);
			editor.PutInt ("RomajiSystem", RomajiSystem);

			editor.Commit ();

			if (AppSettingsChanged != null)
				AppSettingsChanged (reload);
		}

		public delegate void AppSettingsChangedHandler(bool reload);
		public event AppSettingsChangedHandler AppSettingsChanged;
		/// <summary>
		/// Six hex digits get "FF" in place of "#" for full opacity, so "#2A2A2A" becomes
		/// "FF2A2A2A"; eight digits are used as given. Hex values from 80000000 up parse to a
		/// negative int, which Color reads as ARGB bits. Null or unparsable input returns white.
		/// </summary>
		public Color HexToColor(string Hex)
		{
			try
			{
				string color = Hex.Replace("#", "").Length == 6 ? Hex.Replace("#", "FF") : Hex.Replace("#", "");
				return new Color(Int32.Parse(color, NumberStyles.AllowHexSpecifier));
			}
			catch (Exception)
			{
				return Color.White;
			}
		}
		#endregion

	}
}
