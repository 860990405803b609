/*
 * Shows the About screen, an activity titled by the menu_about string that only sets the About
 * layout.
 */
using Android.App;
using Android.OS;

namespace FuriganaReader
{
	[Activity (Label = "@string/menu_about", Icon = "@drawable/icon", Theme = "@style/MainStyle")]
	public class AboutActivity : Activity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.About);
		}
	}
}
