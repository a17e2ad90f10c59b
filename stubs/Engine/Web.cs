// Stand-in for the Unity engine's web requests (UnityEngine.Networking): UnityWebRequest over HttpClient. A
// certificate is accepted beyond the default validation only when the host is loopback (127.0.0.1, ::1, localhost).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
	public class DownloadHandler {
		public byte[] data { get; internal set; }
		public string text { get; internal set; }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation {
		internal Task task;
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable {
		public enum Result { InProgress, Success, ConnectionError, ProtocolError }

		static readonly HttpClient client = new HttpClient(new HttpClientHandler {
			ServerCertificateCustomValidationCallback = (request, cert, chain, errors) => errors == SslPolicyErrors.None || IsLoopback(request.RequestUri.Host)
		}) { Timeout = Timeout.InfiniteTimeSpan };
		static bool IsLoopback(string host) => host == "localhost" || (IPAddress.TryParse(host.Trim('[', ']'), out IPAddress a) && IPAddress.IsLoopback(a));

		HttpContent content;

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public string url { get; set; }
		public string method { get; set; }
		/// <summary>Seconds; 0 = no timeout.</summary>
		public int timeout { get; set; }
		public Result result { get; private set; } = Result.InProgress;
		public string error { get; private set; }
		public long responseCode { get; private set; }
		/// <summary>
		/// Always present in this stub; in Unity, a request built with the (url, method)
		/// constructor has no download handler until one is set.
		/// </summary>
		public DownloadHandler downloadHandler { get; } = new DownloadHandler();

		/// <summary>Sends the form as application/x-www-form-urlencoded.</summary>
		public static UnityWebRequest Post(string url, Dictionary<string, string> formFields) =>
			new UnityWebRequest(url, "POST") { content = new FormUrlEncodedContent(formFields) };

		/// <summary>Sends on a background task; the operation is done (and completed raised) in a later EngineLoop.Step.</summary>
		public UnityWebRequestAsyncOperation SendWebRequest() {
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			Result r = Result.InProgress;
			string err = null, text = null;
			byte[] data = null;
			long code = 0;
			op.task = Task.Run(async () => {
				try {
					using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
					var msg = new HttpRequestMessage(new HttpMethod(method), url) { Content = content };
					using HttpResponseMessage resp = await client.SendAsync(msg, cts.Token);
					code = (long)resp.StatusCode;
					data = await resp.Content.ReadAsByteArrayAsync(cts.Token);
					text = System.Text.Encoding.UTF8.GetString(data);
					if (code >= 400) { r = Result.ProtocolError; err = "HTTP/1.1 " + code + " " + resp.ReasonPhrase; }
					else r = Result.Success;
				} catch (Exception e) {
					r = Result.ConnectionError;
					err = e is OperationCanceledException ? "Request timeout" : e.GetBaseException().Message;
				}
			});
			op.completedAction = () => {
				responseCode = code;
				downloadHandler.data = data;
				downloadHandler.text = text;
				error = err;
				result = r;
			};
			EngineLoop.webRequests.Add(op);
			return op;
		}

		/// <summary>
		/// Empty in this stub: nothing is released, unlike Unity, which frees the request's native
		/// resources and handlers.
		/// </summary>
		public void Dispose() { }
	}
}
