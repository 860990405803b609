/*
 * Sends text to a remote conversion service and hands the converted text back through callbacks.
 * ProcessContent turns the shared settings into form fields, adds an MD5 signature of the text,
 * and passes them to GetDataAsync on the shared MainActivity.NetIO instance. GetDataAsync posts
 * the form and retries on exceptions. It hands the raw body to a callback that checks the JSON
 * reply before calling OnFinish or OnError.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.IO;
using Android.Util;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FuriganaReader 
{ 
	public class NetworkIO
	{
		/// <summary>
		/// The signature is the MD5 of the UTF-8 bytes of the text plus a fixed suffix, written as
		/// lowercase hex, so it is always 32 characters; a byte 0x0A becomes "0a".
		/// </summary>
		private string SignContent(string input)
		{
			var sMd5 = global::System.Security.Cryptography.MD5.Create ();
			byte[] bUTF = global::System.Text.UTF8Encoding.UTF8.GetBytes (input + "SIGNING_SALT_PLACEHOLDER");
			byte[] hash = sMd5.ComputeHash (bUTF);

			StringBuilder sb = new StringBuilder ();
			foreach (byte h in hash)
				sb.Append (h.ToString ("x2"));

			return sb.ToString ();
		}

		public enum RubyType
		{
			Hiragana,
			Romaji
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class ContentPayload
		{
			[JsonProperty("origlength")]
			public int OriginalLength {get;set;}

			[JsonProperty("success")]
			public bool Success {get;set;}

			[JsonProperty("data")]
			public string Data {get;set;}
		}

		/// <summary>
		/// Both callbacks may be null. OnError gets no detail and covers failures while building
		/// the request as well as those reported later by GetDataAsync.
		/// </summary>
		public void ProcessContent(string Content, RubyType RType, Action<string> OnFinish, Action OnError = null)
		{
			try
			{
				string RubyPosition = MainActivity.AppSettings.RubyPosition == 0 ? "top" : "bottom";
				string NotateKatagana = MainActivity.AppSettings.NotateKatagana ? "true" : "false";
				// This is the fallback when RomajiSystem is outside 0 to 3. The indices follow the
				// order SettingsActivity stores from its romaji spinner.
				string RomajiRule = "hepburn-m"; 
				switch (MainActivity.AppSettings.RomajiSystem)
				{
					case 0: RomajiRule = "hepburn-t"; break;
					case 1: RomajiRule = "hepburn-m"; break;
					case 2: RomajiRule = "nihon"; break;
					case 3: RomajiRule = "kunrei"; break;

				}

				string BaseUrl = "http://apps.example/furigana/furigana_v1.php";
				var PostData = new List<KeyValuePair<string, string>>();
				PostData.Add(new KeyValuePair<string,string>("type", RType == RubyType.Hiragana ? "furi" : "romaji"));
				PostData.Add(new KeyValuePair<string,string>("text", Content));
				PostData.Add(new KeyValuePair<string,string>("sign", SignContent(Content)));
				PostData.Add(new KeyValuePair<string,string>("romaji", RomajiRule));
				PostData.Add(new KeyValuePair<string,string>("position", RubyPosition));
				PostData.Add(new KeyValuePair<string,string>("notatekata", NotateKatagana));

				MainActivity.NetIO.GetDataAsync(BaseUrl, PostData, (string Result) =>
					{
						try
						{
							var ResultPayload = JsonConvert.DeserializeObject<ContentPayload>(Result);
							// A reply counts only if it reports success and echoes a length equal
							// to Content.Length in UTF-16 units, e.g. a 12-character input needs
							// origlength 12. A body that deserializes to null throws here and the
							// catch turns it into OnError.
							if (ResultPayload.Success && ResultPayload.OriginalLength == Content.Length)
							{
								if (OnFinish != null) OnFinish(ResultPayload.Data);
							}
							else			
							{
								if(OnError != null) OnError();
							}
						}
						catch (Exception e)
						{
							Log.Verbose("Furigana", "Process error : {0}", e.Message);
							if(OnError != null) OnError();
						}
					}, () => {
						if(OnError != null) OnError();
					});
			}
			catch (Exception e)
			{
				Log.Verbose("Furigana", "Process error : {0}", e.Message);
				if(OnError != null) OnError();
			}
		}

		/// <summary>
		/// A non-200 status calls OnError at once with no retry. Any exception, including the
		/// 30-second timeout, retries while Retry is above zero, so the default allows six attempts
		/// two seconds apart. Being async void, it reports only through the callbacks.
		/// </summary>
		public async void GetDataAsync(string BaseUrl, List<KeyValuePair<string,string>> PostData, Action<string> OnSuccess, Action OnError, int Retry = 5)
		{
			bool NeedsRetry = false; 

			var Uri = new Uri(BaseUrl);
			using (var Handler = new HttpClientHandler()){

				using (var Client = new HttpClient (Handler)){
					try
					{
						Client.Timeout = TimeSpan.FromSeconds(30);
						Client.DefaultRequestHeaders.ConnectionClose = true;
						Client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (iPhone; CPU iPhone OS 7_0 like Mac OS X) AppleWebKit/537.51.1 (KHTML, like Gecko) Mobile/11A465 Furigana");

						var response = await Client.PostAsync(Uri, new FormUrlEncodedContent(PostData) );
						if (response.StatusCode == System.Net.HttpStatusCode.OK)
						{
							var body = response.Content;
							var data = await body.ReadAsStringAsync();
							if(OnSuccess != null) OnSuccess(data);
						}
						else
						{
							if(OnError != null) OnError();
						}
					}
						catch (TaskCanceledException e)
					{
						Log.Verbose("Furigana", "Network error : {0}", e.Message);
						if(Retry > 0) NeedsRetry = true;
						else if(OnError != null) OnError();
					}
						catch (Exception e)
					{
						Log.Verbose("Furigana", "Network error : {0}", e.Message);
						if(Retry > 0) NeedsRetry = true;
						else if(OnError != null) OnError();
					}
				}
			}

			// The retry starts after the client is disposed, with one fewer retry left.
			if (NeedsRetry)
			{
				await Task.Delay(2000);
				GetDataAsync(BaseUrl, PostData, OnSuccess, OnError, Retry - 1);
			}
		}
	}
}
