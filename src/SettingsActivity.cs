/*
 * Lets the user edit the reader settings and writes them into the shared MainActivity.AppSettings
 * on back press. OnCreate fills the controls from the current settings and copies the four colour
 * strings into local fields, which one colour picker dialog edits. The sample text and background
 * follow the night-mode switch through UpdateTextColors. OnBackPressed copies every control into
 * the settings and saves them, asking for a reload only when an option sent to the conversion
 * service changed. An ad view is loaded and paused, resumed and destroyed along with the activity.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Util;
using Android.Media;
using Android.Speech;
using Java.Util;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Webkit;
using ColorPicker;
using Android.Graphics;
using Android.Gms.Ads;
using Android.Net;

namespace FuriganaReader
{
	[Activity(Label = "@string/menu_settings", Icon = "@drawable/icon", Theme = "@style/MainStyle")]
	public class SettingsActivity : Activity, SeekBar.IOnSeekBarChangeListener
	{
		private Spinner spinPosition;
		private Spinner spinSystem;

		private SeekBar seekFontSize;
		private SeekBar seekRubySize;
		private TextView textFontSize;
		private TextView textRubySize;
		private Switch switchNightMode;
		private Switch switchImmersive;
		private Switch switchAutoPaste;
		private Switch switchNotateKatagana;
		private RelativeLayout layoutFontBG;
		private TextView txtFontColor;
		private TextView txtRubyColor;

		/// <summary>
		/// A single dialog serves all four colour targets, and ColorTarget records which field the
		/// next picked colour goes to.
		/// </summary>
		private ColorPickerDialog ColorPicker;
		/// <summary>
		/// These are working copies of the colours; the shared settings receive them only when
		/// OnBackPressed saves.
		/// </summary>
		private string FontColor;
		private string FontColorNight;
		private string RubyColor;
		private string RubyColorNight;
		private TargetColor ColorTarget;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Settings);

			textFontSize = FindViewById<TextView>(Resource.Id.textFontSize);
			textFontSize.Text = String.Format("{0}pt", MainActivity.AppSettings.FontSize);
			textRubySize = FindViewById<TextView>(Resource.Id.textRubySize);
			textRubySize.Text = String.Format("{0}pt", MainActivity.AppSettings.RubySize);

			seekFontSize = FindViewById<SeekBar>(Resource.Id.seekFontSize);
			// Progress is offset by 6, so the bar covers 6 to 72 pt, and a size of 16 gives
			// progress 10. OnProgressChanged and OnBackPressed add the same 6 back.
			seekFontSize.Max = 66;
			seekFontSize.Progress = MainActivity.AppSettings.FontSize - 6;
			seekFontSize.SetOnSeekBarChangeListener(this);

			seekRubySize = FindViewById<SeekBar>(Resource.Id.seekRubySize);
			seekRubySize.Max = 66;
			seekRubySize.Progress = MainActivity.AppSettings.RubySize - 6;
			seekRubySize.SetOnSeekBarChangeListener(this);

			layoutFontBG = FindViewById<RelativeLayout>(Resource.Id.layoutFontBG);
			txtFontColor = FindViewById<TextView>(Resource.Id.txtFontColor);
			txtRubyColor = FindViewById<TextView>(Resource.Id.txtRubyColor);

			// Create an ArrayAdapter using the string array and a default spinner layout
			spinPosition = FindViewById<Spinner>(Resource.Id.spinPosition);
			var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.SpinnerPositionList, Android.Resource.Layout.SimpleSpinnerItem);
			// Specify the layout to use when the list of choices appears
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			// Apply the adapter to the spinner
			spinPosition.Adapter = adapter;
			// The selected index is stored directly as RubyPosition, so SpinnerPositionList must
			// keep that order; index 0 is sent as "top".
			spinPosition.SetSelection(MainActivity.AppSettings.RubyPosition);

			spinSystem = FindViewById<Spinner>(Resource.Id.spinSystem);
			// Create an ArrayAdapter using the string array and a default spinner layout
			var adapter2 = ArrayAdapter.CreateFromResource(this, Resource.Array.SpinnerSystemList, Android.Resource.Layout.SimpleSpinnerItem);
			// Specify the layout to use when the list of choices appears
			adapter2.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			// Apply the adapter to the spinner
			spinSystem.Adapter = adapter2;
			// The index becomes RomajiSystem, whose values 0 to 3 NetworkIO maps to romaji rules,
			// so SpinnerSystemList must list them in that order.
			spinSystem.SetSelection(MainActivity.AppSettings.RomajiSystem);

			switchNightMode = FindViewById<Switch>(Resource.Id.switchNightMode);
			LocalizeSwitch(switchNightMode);
			switchNightMode.Checked = MainActivity.AppSettings.NightMode;
			// Only the preview changes here; NightMode is taken from the switch state in
			// OnBackPressed.
			switchNightMode.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
			{
				layoutFontBG.SetBackgroundColor(MainActivity.AppSettings.HexToColor( e.IsChecked ? "#2A2A2A" : "#FFFFFF"));
				UpdateTextColors();
			};
			// The initial preview is drawn from the saved settings, which match the switch state
			// set just above.
			layoutFontBG.SetBackgroundColor(MainActivity.AppSettings.HexToColor( MainActivity.AppSettings.NightMode ? "#2A2A2A" : "#FFFFFF"));
			txtFontColor.SetTextColor(MainActivity.AppSettings.HexToColor( MainActivity.AppSettings.NightMode ? MainActivity.AppSettings.FontColorNight : MainActivity.AppSettings.FontColor));
			txtRubyColor.SetTextColor(MainActivity.AppSettings.HexToColor( MainActivity.AppSettings.NightMode ? MainActivity.AppSettings.RubyColorNight : MainActivity.AppSettings.RubyColor));

			switchImmersive = FindViewById<Switch>(Resource.Id.switchImmersive);
			LocalizeSwitch(switchImmersive);
			// Below KitKat the switch is forced off and disabled, so OnBackPressed saves Immersive
			// as false on those devices.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				switchImmersive.Checked = MainActivity.AppSettings.Immersive;
			}
			else
			{
				switchImmersive.Checked = false;
				switchImmersive.Enabled = false;
			}

			switchAutoPaste = FindViewById<Switch>(Resource.Id.switchAutoPaste);
			LocalizeSwitch(switchAutoPaste);
			switchAutoPaste.Checked = MainActivity.AppSettings.AutoPaste;

			switchNotateKatagana = FindViewById<Switch>(Resource.Id.switchNotateKatagana);
			LocalizeSwitch(switchNotateKatagana);
			switchNotateKatagana.Checked = MainActivity.AppSettings.NotateKatagana;

			FontColor = MainActivity.AppSettings.FontColor;
			FontColorNight = MainActivity.AppSettings.FontColorNight;
			RubyColor = MainActivity.AppSettings.RubyColor;
			RubyColorNight = MainActivity.AppSettings.RubyColorNight;

			// Font is only a starting value; each colour button sets the target before it shows
			// the picker.
			ColorTarget = TargetColor.Font;
			UpdateTextColors();
			ColorPicker = new ColorPickerDialog(this, global::ColorPicker.ColorPickerDialog.HexToColor( FontColor ));
			ColorPicker.setAlphaSliderVisible(false);
			ColorPicker.SetTitle(String.Empty);
			// Alpha is dropped and the colour is stored as uppercase "#RRGGBB" in the field chosen
			// by ColorTarget. For example, R 255, G 0, B 16 gives "#FF0010".
			ColorPicker.OnColorPicked += (Color color) =>
			{
				string Hex = "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
				switch(ColorTarget)
				{
					case TargetColor.Font : FontColor = Hex; break;
					case TargetColor.FontNight : FontColorNight = Hex; break;
					case TargetColor.Ruby : RubyColor = Hex; break;
					case TargetColor.RubyNight : RubyColorNight = Hex; break;
				}
				UpdateTextColors();
			};

			Button btnFontColor = FindViewById<Button>(Resource.Id.btnFontColor);
			btnFontColor.Click += (object sender, EventArgs e) =>
			{
				// The target follows the night-mode switch at click time, so the day or night
				// colour is edited to match the preview being shown.
				ColorTarget = (switchNightMode.Checked) ? TargetColor.FontNight : TargetColor.Font;
				ColorPicker.setColor( global::ColorPicker.ColorPickerDialog.HexToColor( switchNightMode.Checked ? FontColorNight : FontColor));
				ColorPicker.SetTitle(Resources.GetString(Resource.String.SelectFontColor));
				ColorPicker.Show();
			};
			Button btnRubyColor = FindViewById<Button>(Resource.Id.btnRubyColor);
			btnRubyColor.Click += (object sender, EventArgs e) =>
			{
				ColorTarget = (switchNightMode.Checked) ? TargetColor.RubyNight : TargetColor.Ruby; 
				ColorPicker.setColor( global::ColorPicker.ColorPickerDialog.HexToColor( switchNightMode.Checked ? RubyColorNight : RubyColor));
				ColorPicker.SetTitle(Resources.GetString(Resource.String.SelectRubyColor));
				ColorPicker.Show();
			};

			GAdView = FindViewById<Android.Gms.Ads.AdView>(Resource.Id.adView);

			PopulateAdview();
		}

		/// <summary>
		/// This only updates the label while the bar moves; the size itself is read from the bar in
		/// OnBackPressed.
		/// </summary>
		public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
		{
			if (seekBar == seekFontSize)
			{
				textFontSize.Text = String.Format("{0}pt", 6 + progress);
			}
			else if (seekBar == seekRubySize)
			{
				textRubySize.Text = String.Format("{0}pt", 6 + progress);
			}
		}
		/// <summary>
		/// Both tracking methods are empty because the listener interface requires them.
		/// </summary>
		public void OnStartTrackingTouch(SeekBar seekBar)
		{
		}
		public void OnStopTrackingTouch(SeekBar seekBar)
		{

		}

		public AdView GAdView { get; private set; }
		/// <summary>
		/// GAdView is null when the layout has no adView, and every ad call checks for that.
		/// </summary>
		public void PopulateAdview()
		{
			if (this.GAdView != null)
			{
				var adRequestBuilder = new AdRequest.Builder();

				this.GAdView.LoadAd(adRequestBuilder.Build());
			}
		}

		private enum TargetColor
		{
			Font,
			FontNight,
			Ruby,
			RubyNight
		}

		/// <summary>
		/// The sample labels take the night or day pair of working colours according to the switch,
		/// not the saved NightMode.
		/// </summary>
		private void UpdateTextColors()
		{
			if (switchNightMode.Checked)
			{
				txtFontColor.SetTextColor( global::ColorPicker.ColorPickerDialog.HexToColor( FontColorNight ) );
				txtRubyColor.SetTextColor( global::ColorPicker.ColorPickerDialog.HexToColor( RubyColorNight ) );
			}
			else
			{
				txtFontColor.SetTextColor( global::ColorPicker.ColorPickerDialog.HexToColor( FontColor ) );
				txtRubyColor.SetTextColor( global::ColorPicker.ColorPickerDialog.HexToColor( RubyColor ) );
			}
		}

		/// <summary>
		/// The on and off labels come from string resources, and a null switch is ignored.
		/// </summary>
		private void LocalizeSwitch(Switch sw)
		{
			if (sw != null)
			{
				sw.TextOn = Resources.GetString (Resource.String.MENU_ON);
				sw.TextOff = Resources.GetString (Resource.String.MENU_OFF);
			}
		}
		/// <summary>
		/// This activity writes edits into the shared settings only here, so leaving it another way
		/// keeps the old values.
		/// </summary>
		public override void OnBackPressed()
		{
			base.OnBackPressed();

			bool ReloadNeeded = false;

			MainActivity.AppSettings.FontSize = seekFontSize.Progress + 6;
			MainActivity.AppSettings.RubySize = seekRubySize.Progress + 6;
			MainActivity.AppSettings.NightMode = switchNightMode.Checked;
			MainActivity.AppSettings.Immersive = switchImmersive.Checked;
			MainActivity.AppSettings.AutoPaste = switchAutoPaste.Checked;
			// These comparisons must run before the new values are assigned below, or ReloadNeeded
			// could never become true. Romaji system, ruby position and katakana notation go with
			// every conversion request, so changing them needs new conversion; sizes and colours
			// change only the display.
			if(MainActivity.AppSettings.RomajiSystem != spinSystem.SelectedItemPosition) ReloadNeeded = true;
			if(MainActivity.AppSettings.RubyPosition != spinPosition.SelectedItemPosition) ReloadNeeded = true;
			if(MainActivity.AppSettings.NotateKatagana != switchNotateKatagana.Checked) ReloadNeeded = true;
			MainActivity.AppSettings.FontColor = FontColor;
			MainActivity.AppSettings.FontColorNight = FontColorNight;
			MainActivity.AppSettings.RubyColor = RubyColor;
			MainActivity.AppSettings.RubyColorNight = RubyColorNight;
			MainActivity.AppSettings.NotateKatagana = switchNotateKatagana.Checked;
			MainActivity.AppSettings.RomajiSystem = spinSystem.SelectedItemPosition;
			MainActivity.AppSettings.RubyPosition = spinPosition.SelectedItemPosition;
			MainActivity.AppSettings.SaveSettings(ReloadNeeded);
		}

		/// <summary>
		/// The ad is paused before the base call, and OnResume resumes it after the base call.
		/// </summary>
		protected override void OnPause()
		{
			if (GAdView != null)
				GAdView.Pause();
			base.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (GAdView != null)
				GAdView.Resume();
		}

		protected override void OnDestroy()
		{
			if (GAdView != null)
				GAdView.Destroy();
			base.OnDestroy();
		}
	}
}
