// Stand-in for Android's API (Xamarin.Android's Android.Content, .PM and .Res). Not Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.Runtime;
using Android.Views.InputMethods;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		public const string InputMethodService = "input_method";

		public Resources Resources => Resources.Of (GetType ().Assembly);

		public Java.Lang.Object GetSystemService (string name) => name == ClipboardService ? ClipboardManager.Device : name == InputMethodService ? new InputMethodManager () : null;

		public ISharedPreferences GetSharedPreferences (string name, FileCreationMode mode) => new SharedPreferences (Path.Combine (ActivityThread.DataDir, name));
	}

	public enum FileCreationMode { Private = 0 }
	[Flags] public enum ActivityFlags { Null = 0 }
	public enum DialogButtonType { Positive = -1, Negative = -2 }
	public class DialogClickEventArgs : EventArgs { }

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionSend = "android.intent.action.SEND";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryHome = "android.intent.category.HOME";
		public const string ExtraText = "android.intent.extra.TEXT";

		readonly Dictionary<string, string> extras = new Dictionary<string, string> ();

		public Intent () { }
		public Intent (string action) { Action = action; }

		public string Action { get; }
		public string Type { get; private set; }
		public string Category { get; private set; }

		public Intent SetType (string type)
		{
			Type = type;
			return this;
		}

		/// <summary>
		/// Keeps only the last category, where Android's Intent keeps a set of them.
		/// </summary>
		public Intent AddCategory (string category)
		{
			Category = category;
			return this;
		}

		public Intent SetFlags (ActivityFlags flags) => this;

		public Intent PutExtra (string name, string value)
		{
			extras [name] = value;
			return this;
		}

		public string GetStringExtra (string name) => extras.GetValueOrDefault (name);
	}

	public interface ISharedPreferences
	{
		int GetInt (string key, int defValue);
		string GetString (string key, string defValue);
		bool GetBoolean (string key, bool defValue);
		ISharedPreferencesEditor Edit ();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutInt (string key, int value);
		ISharedPreferencesEditor PutString (string key, string value);
		ISharedPreferencesEditor PutBoolean (string key, bool value);
		bool Commit ();
	}

	// key=value lines in a file of that name in the device's data folder
	class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
	{
		readonly string path;
		Dictionary<string, string> values = new Dictionary<string, string> ();

		public SharedPreferences (string path)
		{
			this.path = path;
			if (File.Exists (path))
				values = File.ReadAllLines (path).Select (l => l.Split ('=', 2)).ToDictionary (l => l [0], l => l [1]);
		}

		public int GetInt (string key, int defValue) => int.Parse (GetString (key, defValue.ToString ()));
		public string GetString (string key, string defValue) => values.GetValueOrDefault (key, defValue);
		public bool GetBoolean (string key, bool defValue) => bool.Parse (GetString (key, defValue.ToString ()));
		/// <summary>
		/// The editor is the preferences object itself, so Put calls are visible to readers before
		/// Commit. Android applies an editor's changes only on Commit or Apply.
		/// </summary>
		public ISharedPreferencesEditor Edit () => this;
		public ISharedPreferencesEditor PutInt (string key, int value) => PutString (key, value.ToString ());
		public ISharedPreferencesEditor PutBoolean (string key, bool value) => PutString (key, value.ToString ());

		public ISharedPreferencesEditor PutString (string key, string value)
		{
			values [key] = value;
			return this;
		}

		public bool Commit ()
		{
			Directory.CreateDirectory (Path.GetDirectoryName (Path.GetFullPath (path)));
			File.WriteAllLines (path, values.Select (v => v.Key + "=" + v.Value));
			return true;
		}
	}

	public class ClipboardManager : Java.Lang.Object
	{
		internal static readonly ClipboardManager Device = new ClipboardManager ();

		public ClipData PrimaryClip { get; set; }
		public bool HasPrimaryClip => PrimaryClip != null;
		public ClipDescription PrimaryClipDescription => PrimaryClip?.Description;
	}

	public class ClipDescription : Java.Lang.Object
	{
		readonly string mimeType;
		public ClipDescription (string mimeType) { this.mimeType = mimeType; }
		public bool HasMimeType (string mimeType) => this.mimeType == mimeType;
	}

	public class ClipData : Java.Lang.Object
	{
		readonly Item item;

		public ClipData (string mimeType, Item item)
		{
			this.item = item;
			Description = new ClipDescription (mimeType);
		}

		public ClipDescription Description { get; }
		/// <summary>
		/// The index is ignored and the one item is always returned, where Android throws for an
		/// index past the items it holds.
		/// </summary>
		public Item GetItemAt (int index) => item;

		public class Item : Java.Lang.Object
		{
			public Item (string text) { Text = text; }
			public string Text { get; }
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object { }

	// The app's Resource class, found as Xamarin finds it, and its files in Resources/ beside the app
	public class Resources : Java.Lang.Object
	{
		static Resources app;
		readonly Type designer;
		readonly string folder;
		readonly Dictionary<string, XElement> values = new Dictionary<string, XElement> ();

		internal static Resources Of (Assembly assembly) => app ??= new Resources (assembly);

		Resources (Assembly app)
		{
			designer = app.GetType (app.GetCustomAttribute<ResourceDesignerAttribute> ().FullName);
			folder = Path.Combine (Path.GetDirectoryName (app.Location), "Resources");
			foreach (var file in Directory.GetFiles (Path.Combine (folder, "values"), "*.xml"))
				foreach (var element in XDocument.Load (file).Root.Elements ())
					values [(string)element.Attribute ("name")] = element;
		}

		FieldInfo Field (int id) => designer.GetNestedTypes ().SelectMany (t => t.GetFields ()).FirstOrDefault (f => (int)f.GetValue (null) == id);

		public string GetResourceEntryName (int resid) => Field (resid)?.Name;

		public int GetIdentifier (string name, string defType, string defPackage) => (int?)designer.GetNestedType (char.ToUpperInvariant (defType [0]) + defType.Substring (1))?.GetField (name)?.GetValue (null) ?? 0;

		public string GetString (int id) => Text ("@string/" + GetResourceEntryName (id));

		public string[] GetStringArray (int id) => values [GetResourceEntryName (id)].Elements ("item").Select (i => Text (i.Value)).ToArray ();

		// A literal, or the string that @string/NAME names
		internal string Text (string value) => value.StartsWith ("@string/") ? values [value.Substring (8)].Value : value;

		// Resources/layout/NAME.axml or Resources/menu/NAME.xml
		internal XDocument Xml (int id)
		{
			var field = Field (id);
			return XDocument.Load (Directory.GetFiles (Path.Combine (folder, field.DeclaringType.Name.ToLowerInvariant ()), field.Name + ".*") [0]);
		}
	}
}
