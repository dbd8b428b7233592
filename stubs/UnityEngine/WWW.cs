// Stand-in for the Unity engine (not Unity itself): WWW performs the real HTTP request (a POST of its
// WWWForm) and exposes the answer the way Unity's WWW does (the status line under "STATUS").
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<string> fields = new List<string>();
		public void AddField(string fieldName, string value) => fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
	}

	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });
		readonly Task task;
		byte[] body = new byte[0];
		string failure;
		Dictionary<string, string> headers = new Dictionary<string, string>();

		public WWW(string url, WWWForm form)
		{
			var content = new ByteArrayContent(form.data) { Headers = { { "Content-Type", "application/x-www-form-urlencoded" } } };
			task = Fetch(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
		}

		async Task Fetch(HttpRequestMessage message)
		{
			try
			{
				using HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false);
				var h = new Dictionary<string, string>();
				foreach (var header in response.Headers) h[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
				foreach (var header in response.Content.Headers) h[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
				h["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
				body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if ((int)response.StatusCode >= 400) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				headers = h;
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
		}

		public bool isDone => task.IsCompleted;
		public override bool keepWaiting => !isDone;
		public string error => isDone ? failure : null;
		public byte[] bytes => isDone ? body : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
		public int bytesDownloaded => bytes.Length;
		public Dictionary<string, string> responseHeaders => isDone ? headers : new Dictionary<string, string>();
		/// <summary>
		/// Dispose does nothing here, whereas Unity's WWW aborts a request that is still running
		/// and frees it.
		/// </summary>
		public void Dispose() { }
	}
}
