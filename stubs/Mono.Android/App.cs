// Stand-in for Android's API (Xamarin.Android's Android.App), run by the host in stubs/host. Not Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute (string[] actions) { }
		public string[] Categories { get; set; }
		public string DataMimeType { get; set; }
		public int Priority { get; set; }
	}

	// The device's side of the app, which the host sets up
	public static class ActivityThread
	{
		public static readonly List<Activity> Task = new List<Activity> ();
		public static readonly List<string> Toasts = new List<string> ();
		public static Dialog Dialog;
		public static SynchronizationContext UiContext;
		public static Thread UiThread;
		public static string DataDir;
		public static bool Left;

		public static Activity Top => Task.LastOrDefault ();
		internal static void Post (Action action) => UiContext.Post (_ => action (), null);

		/// <summary>
		/// Runs OnCreate, OnPostCreate and OnResume back to back with no OnStart, unlike Android,
		/// which calls OnStart between them.
		/// </summary>
		public static void Launch (Type type, Intent intent)
		{
			Top?.OnPause ();
			var activity = (Activity)Activator.CreateInstance (type);
			activity.Intent = intent;
			Task.Add (activity);
			activity.OnCreate (null);
			activity.OnPostCreate (null);
			activity.OnResume ();
			var menu = new Menu ();
			if (activity.OnCreateOptionsMenu (menu))
				activity.OptionsMenu = menu;
		}

		/// <summary>
		/// Destroys the finished activity before resuming the one below it, with no OnStop. Android
		/// resumes the one below first, then stops and destroys the finished one.
		/// </summary>
		internal static void Finish (Activity activity)
		{
			activity.OnPause ();
			Task.Remove (activity);
			activity.OnDestroy ();
			Top?.OnResume ();
			Left = Top == null;
		}

		public static void Back ()
		{
			if (Dialog != null)
				Dialog.Dismiss ();
			else
				Top.OnBackPressed ();
		}

		public static IMenu OpenMenu ()
		{
			if (Top.OptionsMenu != null)
				Top.OnPrepareOptionsMenu (Top.OptionsMenu);
			return Top.OptionsMenu;
		}
	}

	public class Activity : Context
	{
		internal View focus;
		internal IMenu OptionsMenu;

		public Activity () { Window = new Window (this); }

		public Intent Intent { get; internal set; }
		public Window Window { get; }
		public ActionBar ActionBar { get; } = new ActionBar ();
		public MenuInflater MenuInflater => new MenuInflater (this);
		public View CurrentFocus => focus;

		protected internal virtual void OnCreate (Bundle savedInstanceState) { }
		protected internal virtual void OnPostCreate (Bundle savedInstanceState) { }
		protected internal virtual void OnResume () { }
		protected internal virtual void OnPause () { }
		protected internal virtual void OnDestroy () { }
		public virtual void OnConfigurationChanged (Configuration newConfig) { }
		public virtual void OnBackPressed () => Finish ();
		public virtual bool OnCreateOptionsMenu (IMenu menu) => false;
		public virtual bool OnPrepareOptionsMenu (IMenu menu) => true;
		public virtual bool OnOptionsItemSelected (IMenuItem item) => false;

		public void Finish () => ActivityThread.Post (() => ActivityThread.Finish (this));
		public void StartActivity (Type type) => ActivityThread.Post (() => ActivityThread.Launch (type, new Intent ()));
		public T FindViewById<T> (int id) where T : View => Window.DecorView.FindViewById<T> (id);

		// Only home is there to start: the app is left
		public void StartActivity (Intent intent)
		{
			if (intent.Category == Intent.CategoryHome)
				ActivityThread.Post (() => {
					OnPause ();
					ActivityThread.Left = true;
				});
		}

		public void RunOnUiThread (Action action)
		{
			if (Thread.CurrentThread == ActivityThread.UiThread)
				action ();
			else
				ActivityThread.Post (action);
		}

		/// <summary>
		/// Adds the inflated layout beside whatever the window already holds, where Android
		/// replaces the content.
		/// </summary>
		public void SetContentView (int layoutResID) => ((ViewGroup)Window.DecorView).AddView (Inflate (Resources.Xml (layoutResID).Root, null));

		// The view that the element names, with its id, texts and visibility
		View Inflate (XElement element, ViewGroup parent)
		{
			string name = element.Name.LocalName.Split ('.').Last ();
			var type = typeof (View).Assembly.GetTypes ().First (t => t.Name == name && typeof (View).IsAssignableFrom (t));
			var view = (View)Activator.CreateInstance (type);
			view.Context = this;
			view.LayoutParameters = parent is RelativeLayout ? new RelativeLayout.LayoutParams () : new ViewGroup.LayoutParams ();
			foreach (var attribute in element.Attributes ()) {
				var property = type.GetProperty (attribute.Name.LocalName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (attribute.Name.LocalName == "id" && attribute.Value.StartsWith ("@+id/"))
					view.Id = Resources.GetIdentifier (attribute.Value.Substring (5), "id", null);
				else if (property?.PropertyType == typeof (string))
					property.SetValue (view, Resources.Text (attribute.Value));
				else if (property?.PropertyType.IsEnum == true)
					property.SetValue (view, Enum.Parse (property.PropertyType, attribute.Value, true));
			}
			foreach (var child in element.Elements ())
				((ViewGroup)view).AddView (Inflate (child, (ViewGroup)view));
			return view;
		}
	}

	public class ActionBar
	{
		public bool IsShowing { get; private set; } = true;
		public void Hide () => IsShowing = false;
		public void Show () => IsShowing = true;
	}

	public class Dialog : Java.Lang.Object
	{
		public Dialog (Context context) { Context = context; }

		public Context Context { get; }
		public string Title { get; private set; }
		public void SetTitle (string title) => Title = title;
		/// <summary>
		/// Only one dialog is tracked: showing another replaces it as the one that Back and the
		/// host act on, while Android can show several at once.
		/// </summary>
		public void Show () => ActivityThread.Dialog = this;

		public void Dismiss ()
		{
			if (ActivityThread.Dialog == this)
				ActivityThread.Dialog = null;
		}
	}

	public class AlertDialog : Dialog
	{
		readonly Dictionary<int, Button> buttons = new Dictionary<int, Button> ();

		AlertDialog (Context context) : base (context) { }

		public string Message { get; private set; }
		public Button GetButton (int whichButton) => buttons.GetValueOrDefault (whichButton);

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder (Context context) { dialog = new AlertDialog (context); }

			string Text (int id) => dialog.Context.Resources.GetString (id);
			public Builder SetIconAttribute (int attrId) => this;
			public Builder SetPositiveButton (int textId, EventHandler<DialogClickEventArgs> handler) => SetButton ((int)DialogButtonType.Positive, textId, handler);
			public Builder SetNegativeButton (int textId, EventHandler<DialogClickEventArgs> handler) => SetButton ((int)DialogButtonType.Negative, textId, handler);

			public Builder SetTitle (int titleId)
			{
				dialog.SetTitle (Text (titleId));
				return this;
			}

			public Builder SetMessage (int messageId)
			{
				dialog.Message = Text (messageId);
				return this;
			}

			Builder SetButton (int which, int textId, EventHandler<DialogClickEventArgs> handler)
			{
				var button = dialog.buttons [which] = new Button { Text = Text (textId) };
				button.Click += (sender, e) => {
					handler (dialog, new DialogClickEventArgs ());
					dialog.Dismiss ();
				};
				return this;
			}

			public AlertDialog Show ()
			{
				dialog.Show ();
				return dialog;
			}
		}
	}
}
