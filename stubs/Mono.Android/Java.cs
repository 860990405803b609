// Stand-in for Android's API (Xamarin.Android's Android.OS, .Util, .Runtime, Android.Resource, Java.Lang),
// with one empty type for each namespace that the app only imports. Not Android.
using System;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object { }

	public interface IBinder { }

	public enum BuildVersionCodes { Kitkat = 19 }

	public static class Build
	{
		/// <summary>
		/// SdkInt is fixed at Kitkat in this stub, whereas Android reports the running device's API
		/// level.
		/// </summary>
		public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Kitkat; }
	}
}

namespace Android.Util
{
	// To standard error, as logcat shows it
	public static class Log
	{
		public static void Debug (string tag, string msg) => Console.Error.WriteLine ("D/" + tag + ": " + msg);
		public static void Verbose (string tag, string format, params object[] args) => Console.Error.WriteLine ("V/" + tag + ": " + string.Format (format, args));
	}
}

namespace Android.Runtime
{
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute (string fullName) { FullName = fullName; }
		public string FullName { get; }
		public bool IsApplication { get; set; }
	}
}

namespace Android
{
	// The framework's resource ids
	public static class Resource
	{
		public static class Attribute { public const int AlertDialogIcon = 16843605; }
		public static class Layout { public const int SimpleSpinnerItem = 17367048, SimpleSpinnerDropDownItem = 17367049; }
	}
}

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public Class Class => new Class ();
		public void Dispose () { }
	}

	// The host has no hidden fields to set
	public class Class : Object
	{
		/// <summary>
		/// Any name gives a Field here, unlike Java, which throws NoSuchFieldException for an
		/// undeclared field; its SetBoolean does nothing.
		/// </summary>
		public Reflect.Field GetDeclaredField (string name) => new Reflect.Field ();
	}

	public class Runtime : Object
	{
		public static Runtime GetRuntime () => new Runtime ();
		public void Gc () => GC.Collect ();
	}
}

namespace Java.Lang.Reflect
{
	public class Field : Object
	{
		public bool Accessible { get; set; }
		public void SetBoolean (Object obj, bool z) { }
	}
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object { }
}

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object { }
}

namespace Android.Speech
{
	public class SpeechRecognizer : Java.Lang.Object { }
}

namespace Android.Text
{
	public static class TextUtils { }
}

namespace Android.Provider
{
	public static class MediaStore { }
}

namespace Android.Net
{
	public class ConnectivityManager : Java.Lang.Object { }
}
