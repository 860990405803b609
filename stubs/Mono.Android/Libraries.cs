// Stand-ins for Google Play services' ads and analytics (nothing is fetched or sent), AndHUD and
// ColorPickerDialog, which no registry serves for net10.0. They keep the state that the host shows.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Gms.Ads
{
	public class AdView : View
	{
		public AdView () { }
		public AdView (Context context) : base (context) { }

		public AdSize AdSize { get; set; }
		public string AdUnitId { get; set; }
		public bool AdRequested { get; private set; }

		public void LoadAd (AdRequest request) => AdRequested = true;
		public void Pause () { }
		public void Resume () { }
		public void Destroy () { }
	}

	public class AdSize : Java.Lang.Object
	{
		public static readonly AdSize SmartBanner = new AdSize ();
	}

	public class AdRequest : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			public AdRequest Build () => new AdRequest ();
		}
	}
}

namespace Android.Gms.Analytics
{
	public class GoogleAnalytics : Java.Lang.Object
	{
		/// <summary>
		/// Returns a new object on each call, where the library's GetInstance returns one shared
		/// instance.
		/// </summary>
		public static GoogleAnalytics GetInstance (Context context) => new GoogleAnalytics ();

		public Tracker NewTracker (int configResId) => new Tracker ();
		public void SetLocalDispatchPeriod (int dispatchPeriodInSeconds) { }
		public void ReportActivityStart (Activity activity) { }
		public void ReportActivityStop (Activity activity) { }
	}

	public class Tracker : Java.Lang.Object
	{
		public void SetScreenName (string screenName) { }
		public void Send (IDictionary<string, string> parameters) { }
	}

	public class HitBuilders
	{
		public class ScreenViewBuilder
		{
			public IDictionary<string, string> Build () => new Dictionary<string, string> ();
		}
	}
}

namespace AndroidHUD
{
	public enum MaskType { None = 1, Clear, Black }

	public class AndHUD
	{
		public static AndHUD Shared { get; } = new AndHUD ();

		public string Status { get; private set; }

		/// <summary>
		/// Keeps only the status text; the progress and mask type are ignored.
		/// </summary>
		public void Show (Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black) => Status = status ?? "";
		public void Dismiss (Context context = null) => Status = null;
	}
}

namespace ColorPicker
{
	public class ColorPickerDialog : Dialog
	{
		public ColorPickerDialog (Context context, Color initialColor) : base (context) { Color = initialColor; }

		public event Action<Color> OnColorPicked;

		public Color Color { get; private set; }

		public void setAlphaSliderVisible (bool visible) { }
		public void setColor (Color color) => Color = color;

		// The user picks a colour and confirms it
		public void Pick (Color color)
		{
			Color = color;
			OnColorPicked?.Invoke (color);
			Dismiss ();
		}

		// "#RRGGBB" or "#AARRGGBB"
		public static Color HexToColor (string hex)
		{
			string digits = hex.TrimStart ('#');
			return new Color ((int)Convert.ToUInt32 (digits.Length == 6 ? "FF" + digits : digits, 16));
		}
	}
}
