// The app's jobs, driven through the host as a user drives them, then the rules and error paths they rest on.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using FuriganaReader.Host;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace FuriganaReader.Tests
{
	// The conversion server's replacement, as the app's HTTP proxy, local addresses bypassed
	public sealed class Server : IDisposable
	{
		public static readonly WebProxy Proxy = new WebProxy ("http://127.0.0.1:" + FreePort (), true);
		readonly Process node;

		public Server ()
		{
			// The path climbs five directories from the test output folder to the stub script, and
			// standard output is redirected so the next ReadLine can wait on it
			var start = new ProcessStartInfo ("node", Path.Combine (AppContext.BaseDirectory, "../../../../../stubs/furigana-server/server.js")) { RedirectStandardOutput = true };
			start.Environment ["PORT"] = Proxy.Address.Port.ToString ();
			node = Process.Start (start);
			// Blocks until node prints its first line, so the constructor returns only after the
			// stub has written something, before any test sends a request
			node.StandardOutput.ReadLine ();
			// Sets the process-wide default proxy, so the app's HttpClient requests reach the
			// stub; the failure test swaps it and then puts this value back
			HttpClient.DefaultProxy = Proxy;
		}

		/// <summary>
		/// Binding port 0 lets the system pick a free port, and the listener is stopped so the
		/// caller can bind that port itself
		/// </summary>
		public static int FreePort ()
		{
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop ();
			return port;
		}

		/// <summary>
		/// xUnit disposes the class fixture after the last test in AppTests, so one node process
		/// serves the whole class
		/// </summary>
		public void Dispose () => node.Kill ();
	}

	public class AppTests : IClassFixture<Server>
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own empty data
		/// directory, while restarts within one test reuse it
		/// </summary>
		readonly string data = Directory.CreateTempSubdirectory ().FullName;
		Device device;

		string Start (params string[] args)
		{
			// Each call builds a new Device and appends the data directory, e.g. Start ("--send",
			// "text/html", "<p>x</p>") passes ["--send", "text/html", "<p>x</p>", "--data", data];
			// it returns the first screen
			device = new Device (args.Append ("--data").Append (data).ToArray ());
			return device.Start ();
		}

		/// <summary>
		/// Commands run in order and only the last screen is returned; with no commands the result
		/// is ""
		/// </summary>
		string Do (params string[] commands) => commands.Aggregate ("", (screen, command) => device.Command (command));

		// Waits for the screen to show the text
		string Until (string text)
		{
			// Polls up to 300 more times with 100 ms pauses, about 30 seconds, then fails with the
			// last screen if the text never showed
			string screen = device.Command ("screen");
			for (int i = 0; i < 300 && !screen.Contains (text); i++, Thread.Sleep (100))
				screen = device.Command ("screen");
			Assert.Contains (text, screen);
			return screen;
		}

		// A server that answers the body to every request
		static string Serve (string body)
		{
			var listener = new HttpListener ();
			listener.Prefixes.Add ("http://127.0.0.1:" + Server.FreePort () + "/");
			listener.Start ();
			Task.Run (() => {
				// The loop never ends while body is set, so the listener keeps answering; a null
				// body means no request is ever answered
				while (body != null)
					using (var response = listener.GetContext ().Response)
						response.OutputStream.Write (Encoding.UTF8.GetBytes (body));
			});
			// The prefix ends with "/", so a caller can append a page name to it
			return listener.Prefixes.First ();
		}

		[Fact]
		public void StartOpensTheOriginalTabAndSavesDefaultSettings ()
		{
			Assert.Contains ("tabHost: tab original", Start ());
			// Defaults are written to a file named Furigana in the data directory as soon as the
			// app starts
			Assert.Contains ("FontSize=16", File.ReadAllText (Path.Combine (data, "Furigana")));
		}

		[Fact]
		public void SharedHtmlIsStrippedIntoTheOriginalTab ()
		{
			Assert.Contains ("editOriginal: 猫と 犬\n", Start ("--send", "text/html", "<p>猫&nbsp;と  <b>犬</b></p>"));
			// A share with no content must not crash the app
			Assert.DoesNotContain ("crashed", Start ("--send", "text/html", null));
		}

		[Fact]
		public void SharedAddressPutsThePageTextInTheOriginalTabAndCutsALongOneOnlyWhenConfirmed ()
		{
			// 2500 characters is over the 2000 the app keeps when cutting, and the title must not
			// appear in the text
			string page = Serve ("<html><head><title>題</title></head><p>" + new string ('字', 2500) + "</p></html>") + "page.html";
			Start ("--send", "text/plain", page);
			Until ("dialog: Cut the text");
			// Backing out of the dialog leaves the original tab empty
			Assert.Contains ("editOriginal: \n", Do ("back"));
			Start ("--send", "text/plain", page);
			Until ("dialog: Cut the text");
			// Confirming keeps the first 2000 characters
			Assert.Contains ("editOriginal: " + new string ('字', 2000) + "\n", Do ("ok"));
			Assert.DoesNotContain ("crashed", Start ("--send", "text/plain", null));
		}

		[Fact]
		public void PastePutsTheClipInTheOriginalTabAndIsDisabledElsewhere ()
		{
			Start ();
			Assert.Contains ("editOriginal: 猫\n", Do ("copy text/plain 猫", "menu Paste"));
			Do ("tab furigana");
			Until ("<rt>ねこ</rt>");
			// Paste stays in the menu but is disabled outside the original tab
			Assert.Contains ("Paste \"Paste\" (disabled)", Do ("menu"));
		}

		[Fact]
		public void AutoPastePastesTheClipAtStart ()
		{
			Start ();
			Do ("menu Settings", "switch switchAutoPaste on", "back", "copy text/html 犬");
			// The second Start builds a new Device over the same data directory, and the clip
			// copied before it is expected to be pasted
			Assert.Contains ("editOriginal: 犬\n", Start ());
		}

		[Fact]
		public void ClearEmptiesTheTextOnlyWhenConfirmed ()
		{
			Start ();
			Assert.Contains ("editOriginal: 猫\n", Do ("type editOriginal 猫", "menu Clear", "cancel"));
			Assert.Contains ("editOriginal: \n", Do ("menu Clear", "ok"));
		}

		[Fact]
		public void FuriganaTabShowsHiraganaReadingsStyledBySettings ()
		{
			Start ();
			// The typed backslash-n is expected to arrive as a line break, which shows up as <br>
			var screen = Do ("type editOriginal 東京へ行きました。\\nコンピューター", "tab furigana");
			Assert.Contains ("window flags: KeepScreenOn", screen);
			Assert.Contains ("adView: ad requested", screen);
			screen = Until ("<ruby>東京<rt>とうきょう</rt></ruby>へ<ruby>行<rt>い</rt></ruby>きました。<br><ruby>コンピューター<rt>こんぴゅーたー</rt></ruby>");
			// The default font size is 16pt and readings are shown at half that, 8pt
			Assert.Contains ("body{font-size:16pt;color:#000000;background-color:#FFFFFF} rt{font-size:8pt;color:#000000}", screen);
		}

		[Fact]
		public void RomajiTabShowsRomajiInTheChosenSystem ()
		{
			Start ();
			Do ("menu Settings", "select spinSystem 0", "back", "type editOriginal 新聞", "tab romaji");
			Until ("<ruby>新聞<rt>shimbun</rt></ruby>");
		}

		[Fact]
		public void SettingsAreSavedOnBackAndConvertAgainOnlyForConversionOptions ()
		{
			Start ();
			Do ("type editOriginal 新聞", "tab romaji");
			Until ("<rt>shinbun</rt>");
			// A seek value of 14 is expected to show as 20pt, and night mode sets the background
			// to #2A2A2A
			var screen = Do ("menu Settings", "seek seekFontSize 14", "switch switchNightMode on", "click btnFontColor", "pick #FF0000", "back");
			Assert.Contains ("body{font-size:20pt;color:#FF0000;background-color:#2A2A2A}", screen);
			// Font and color changes restyle the page without a new conversion, so no processing
			// hud appears
			Assert.DoesNotContain ("hud:", screen);
			Assert.Contains ("hud: Processing", Do ("menu Settings", "select spinSystem 3", "back"));
			Until ("<rt>sinbun</rt>");
		}

		[Fact]
		public void SettingsSurviveARestart ()
		{
			Start ();
			Do ("menu Settings", "switch switchImmersive on", "back");
			Start ();
			Assert.Contains ("switchImmersive: On", Do ("menu Settings"));
		}

		[Fact]
		public void AboutOpensAndBackReturns ()
		{
			Start ();
			Assert.Contains ("textAbout: Furigana Reader shows", Do ("menu About"));
			Assert.Contains ("== Furigana Reader", Do ("back"));
		}

		[Fact]
		public void BackOnceShowsTheToastAndTwiceLeavesTheApp ()
		{
			Start ();
			Assert.Contains ("toast: Press back again", Do ("back"));
			Assert.Contains ("left the app", Do ("back"));
		}

		[Fact]
		public void TurnWithTheBannerShowingRebuildsTheBanner ()
		{
			Start ();
			Do ("type editOriginal 猫", "tab furigana");
			Until ("<rt>ねこ</rt>");
			// The old banner is kept so the test can show that rotating makes a new instance
			var banner = MainActivity.activity.GAdView;
			Assert.Contains ("adView: ad requested, unit ca-app-pub-", Do ("rotate"));
			Assert.NotSame (banner, MainActivity.activity.GAdView);
		}

		// A refusal, a length that differs from the text's, and no server after the retries
		[Fact]
		public void ConversionFailsWhenTheServerRefusesDiffersOrCantBeReached ()
		{
			// The three proxies are one that refuses, one whose origlength of 2 differs from the
			// one-character text, and a free port nobody listens on
			var servers = new[] { Serve ("{\"success\":false,\"origlength\":1}"), Serve ("{\"success\":true,\"origlength\":2,\"data\":\"猫\"}"), "http://127.0.0.1:" + Server.FreePort () };
			foreach (var proxy in servers) {
				HttpClient.DefaultProxy = new WebProxy (proxy, true);
				var watch = Stopwatch.StartNew ();
				Start ();
				Do ("type editOriginal 猫", "tab furigana");
				Assert.Contains ("webFurigana: \n", Until ("toast: The text could not be converted."));
				// Only the unreachable server must take at least 10 seconds, which shows the
				// retries run before the toast
				Assert.True (proxy != servers [2] || watch.Elapsed >= TimeSpan.FromSeconds (10));
			}
			HttpClient.DefaultProxy = Server.Proxy;
		}

		[Fact]
		public void HexToColorReadsSixDigitsAndFallsBackToWhite ()
		{
			Start ();
			// unchecked is needed because 0xFF2A2A2A is above int.MaxValue; the six digits gain an
			// opaque FF alpha
			Assert.Equal (unchecked ((int)0xFF2A2A2A), MainActivity.AppSettings.HexToColor ("#2A2A2A").ToArgb ());
			Assert.Equal (Color.White, MainActivity.AppSettings.HexToColor ("#GGGGGG"));
		}

		[Fact]
		public void UnHtmlKeepsTheTextOfAPage ()
		{
			// Title, style and script are dropped, the entity is decoded, the space, tab and space
			// become one space, and block breaks become one blank line
			Assert.Equal ("見出し\n\n本文 & 続き\n\n次", Formatter.UnHtml ("<html><head><title>題</title><style>p{}</style></head><body><script>x()</script>"
				+ "<h1>見出し</h1><p>本文 &amp;\t 続き</p><br><br><br><div>次</div></body></html>"));
			// Leading spaces and the trailing newline are trimmed, but the inner double space is
			// kept
			Assert.Equal ("a  b", Formatter.UnHtml ("  a  b\n"));
		}
	}
}
