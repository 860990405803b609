// Stand-in for Android's API (Xamarin.Android's Android.Views, .Widget, .Webkit and .Graphics): views that
// keep their state and raise their events, drawing nothing. Not Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	[Flags] public enum WindowManagerFlags { KeepScreenOn = 128 }
	[Flags] public enum SystemUiFlags { Visible = 0, HideNavigation = 2, Fullscreen = 4, LayoutStable = 256, LayoutHideNavigation = 512, LayoutFullscreen = 1024, ImmersiveSticky = 4096 }
	[Flags] public enum StatusBarVisibility { Visible = 0 }
	[Flags] public enum SoftInput { AdjustResize = 16 }

	public class View : Java.Lang.Object
	{
		public View (Context context = null) { Context = context; }

		public Context Context { get; internal set; }
		public int Id { get; set; } = -1;
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public ViewGroup Parent { get; internal set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }
		/// <summary>
		/// Always null, where Android gives a token once the view is attached to a window.
		/// </summary>
		public IBinder WindowToken => null;
		public Color BackgroundColor { get; private set; }
		public event EventHandler Click;

		public void SetBackgroundColor (Color color) => BackgroundColor = color;
		public void PerformClick () => Click?.Invoke (this, EventArgs.Empty);
		public T FindViewById<T> (int id) where T : View => (T)Find (id);
		internal virtual View Find (int id) => Id == id ? this : null;

		/// <summary>
		/// Always takes focus and returns true, without Android's checks that the view is focusable
		/// and visible.
		/// </summary>
		public bool RequestFocus ()
		{
			((Activity)Context).focus = this;
			return true;
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View> ();

		public int ChildCount => children.Count;
		public View GetChildAt (int index) => children [index];
		internal override View Find (int id) => base.Find (id) ?? children.Select (c => c.Find (id)).FirstOrDefault (v => v != null);

		public void AddView (View child)
		{
			children.Add (child);
			child.Parent = this;
		}

		/// <summary>
		/// Leaves the removed view's Parent set, where Android clears it.
		/// </summary>
		public void RemoveView (View view) => children.Remove (view);

		public class LayoutParams : Java.Lang.Object { }
	}

	public class Window
	{
		public Window (Context context) { DecorView = new FrameLayout { Context = context }; }

		public View DecorView { get; }
		public WindowManagerFlags Flags { get; private set; }
		public void AddFlags (WindowManagerFlags flags) => Flags |= flags;
		public void ClearFlags (WindowManagerFlags flags) => Flags &= ~flags;
	}

	public class ViewConfiguration : Java.Lang.Object
	{
		public static ViewConfiguration Get (Context context) => new ViewConfiguration ();
	}

	public interface IMenu
	{
		IMenuItem FindItem (int id);
		int Size ();
		IMenuItem GetItem (int index);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		string Title { get; }
		bool IsEnabled { get; }
		IMenuItem SetEnabled (bool enabled);
	}

	class Menu : List<IMenuItem>, IMenu
	{
		public IMenuItem FindItem (int id) => this.FirstOrDefault (i => i.ItemId == id);
		public int Size () => Count;
		public IMenuItem GetItem (int index) => this [index];
	}

	class MenuItem : IMenuItem
	{
		public int ItemId { get; set; }
		public string Title { get; set; }
		public bool IsEnabled { get; set; } = true;

		public IMenuItem SetEnabled (bool enabled)
		{
			IsEnabled = enabled;
			return this;
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		readonly Context context;

		public MenuInflater (Context context) { this.context = context; }

		public void Inflate (int menuRes, IMenu menu)
		{
			var res = context.Resources;
			// Reads only the id and title of top-level items; groups, submenus and other
			// attributes are skipped.
			foreach (var item in res.Xml (menuRes).Root.Elements ("item"))
				((Menu)menu).Add (new MenuItem {
					ItemId = res.GetIdentifier (((string)item.Attribute (android + "id")).Substring (5), "id", null),
					Title = res.Text ((string)item.Attribute (android + "title"))
				});
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags { NotAlways = 2 }

	// The host has no soft keyboard
	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow (IBinder windowToken, HideSoftInputFlags flags) => true;
	}
}

namespace Android.Widget
{
	using Android.Views;

	public class FrameLayout : ViewGroup { }
	public class LinearLayout : ViewGroup { }
	public class TabWidget : LinearLayout { }

	public class RelativeLayout : ViewGroup
	{
		public new class LayoutParams : ViewGroup.LayoutParams { }
	}

	public class TextView : View
	{
		public string Text { get; set; } = "";
		public int CurrentTextColor { get; private set; }
		public void SetTextColor (Color color) => CurrentTextColor = color.ToArgb ();
	}

	public class EditText : TextView { }
	public class Button : TextView { }

	public class CompoundButton : Button
	{
		bool isChecked;

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked {
			get => isChecked;
			set {
				if (isChecked == value)
					return;
				isChecked = value;
				CheckedChange?.Invoke (this, new CheckedChangeEventArgs (value));
			}
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs (bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class Switch : CompoundButton
	{
		public string TextOn { get; set; }
		public string TextOff { get; set; }
	}

	public class SeekBar : View
	{
		int progress;
		IOnSeekBarChangeListener listener;

		public int Max { get; set; } = 100;
		public void SetOnSeekBarChangeListener (IOnSeekBarChangeListener l) => listener = l;

		public int Progress {
			get => progress;
			// Calls the listener on every set, even when the clamped value is unchanged, where
			// Android reports only a change.
			set {
				progress = Math.Clamp (value, 0, Max);
				listener?.OnProgressChanged (this, progress, false);
			}
		}

		public interface IOnSeekBarChangeListener
		{
			void OnProgressChanged (SeekBar seekBar, int progress, bool fromUser);
			void OnStartTrackingTouch (SeekBar seekBar);
			void OnStopTrackingTouch (SeekBar seekBar);
		}
	}

	public class ArrayAdapter : Java.Lang.Object
	{
		readonly string[] items;

		ArrayAdapter (string[] items) { this.items = items; }

		public static ArrayAdapter CreateFromResource (Context context, int textArrayResId, int textViewResId) => new ArrayAdapter (context.Resources.GetStringArray (textArrayResId));
		public void SetDropDownViewResource (int resource) { }
		public int Count => items.Length;
		public string GetItem (int position) => items [position];
	}

	public class Spinner : View
	{
		public ArrayAdapter Adapter { get; set; }
		public int SelectedItemPosition { get; private set; }
		/// <summary>
		/// Only records the position and raises no selection event, unlike Android's Spinner.
		/// </summary>
		public void SetSelection (int position) => SelectedItemPosition = position;
	}

	// Shows the current tab's content, hides the others'
	public class TabHost : FrameLayout
	{
		readonly List<TabSpec> tabs = new List<TabSpec> ();
		int current = -1;

		public event EventHandler<TabChangeEventArgs> TabChanged;
		public string CurrentTabTag => current < 0 ? null : tabs [current].Tag;
		public void Setup () { }
		public TabSpec NewTabSpec (string tag) => new TabSpec (tag);

		public void AddTab (TabSpec tabSpec)
		{
			tabs.Add (tabSpec);
			FindViewById<View> (tabSpec.content).Visibility = ViewStates.Gone;
			if (current < 0)
				CurrentTab = 0;
		}

		public int CurrentTab {
			get => current;
			set {
				if (value == current)
					return;
				current = value;
				tabs.ForEach (t => FindViewById<View> (t.content).Visibility = t == tabs [value] ? ViewStates.Visible : ViewStates.Gone);
				TabChanged?.Invoke (this, new TabChangeEventArgs (CurrentTabTag));
			}
		}

		public void SetCurrentTabByTag (string tag)
		{
			int index = tabs.FindIndex (t => t.Tag == tag);
			if (index >= 0)
				CurrentTab = index;
		}

		public class TabSpec : Java.Lang.Object
		{
			internal int content;

			public TabSpec (string tag) { Tag = tag; }

			public string Tag { get; }
			/// <summary>
			/// The label is ignored, where Android shows it on the tab.
			/// </summary>
			public TabSpec SetIndicator (string label) => this;

			public TabSpec SetContent (int viewId)
			{
				content = viewId;
				return this;
			}
		}

		public class TabChangeEventArgs : EventArgs
		{
			public TabChangeEventArgs (string tabId) { TabId = tabId; }
			public string TabId { get; }
		}
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		string text;

		public static Toast MakeText (Context context, string text, ToastLength duration) => new Toast { text = text };
		public void Show () => ActivityThread.Toasts.Add (text);
		public void Cancel () => ActivityThread.Toasts.Remove (text);
	}
}

namespace Android.Webkit
{
	public class WebView : Views.View
	{
		public string Page { get; private set; }
		public void LoadDataWithBaseURL (string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Page = data;
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color (int argb) { this.argb = argb; }

		public static Color White => new Color (-1);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;
		public int ToArgb () => argb;
	}
}
