/*
 * Sends authenticated form posts to the backend REST monitor endpoint and exposes the outcome
 * through polled flags. A Request waits for a token from Tokens, builds a form from that token,
 * the client key and the caller's payload, posts it, and turns the reply into a status code. On a
 * 401 it fetches a fresh token and leaves the request unfinished, allowing up to three tries.
 * Executer runs the Request's coroutine, restarts it after each 401 while tries remain, and
 * removes itself once the request is done. BackendRequest wraps a Request, and
 * GetAppInstancesRequest parses its reply into host entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Collections;

namespace LanriTo
{
	public sealed class Backend
	{
    /// <summary>
    /// When true, both this class and Tokens send requests to a local development server instead.
    /// </summary>
    public static bool debug = false;
    
		public Backend()
		{
		}


		public class BackendRequest
		{
			protected Request req;



			public BackendRequest()
			{
			}

			/// <summary>
			/// Starts at once by attaching an Executer to obj. With the parameterless constructor
			/// and begin, the caller has to do the starting.
			/// </summary>
			public BackendRequest(string url, string payload, string publicKey, string secretKey, GameObject obj)
			{
				execute(url, payload, publicKey, secretKey, obj);
			}

			public bool isSuccess
			{
				get
				{
					return req.isSuccess;
				}
			}

			public bool isDone
			{
				get
				{
					return req.isDone;
				}
			}

			public string getResponse
			{
				get
				{
					// The empty string comes back both before completion and when a finished
					// request has no text, so callers should check isDone to tell the two apart.
					if (isDone)
					{

						if (req.response == null)
							return string.Empty;
						return req.response;
					}

					return string.Empty;
				}
			}

			protected void execute(string url, string payload, string publicKey, string secretKey, GameObject obj)
			{
				Executer exec = obj.AddComponent<Executer>();
				req = new Request(url, payload, publicKey, secretKey);
				exec.req = req;
			}

			/// <summary>
			/// Only creates the Request. The caller must hand it to an Executer, as
			/// AppSettings.refresh does.
			/// </summary>
			public Request begin(string url, string payload, string publicKey, string secretKey)
			{
				req = new Request(url, payload, publicKey, secretKey);
				return req;
			}
		}


		public class Request
		{
			readonly string payload;
			readonly string url;
			readonly string publicKey;
			readonly string secretKey;
			/// <summary>
			/// done becomes true only on success, on a failure other than 401, or once the tries
			/// run out. reqDone marks the end of a single attempt, and Executer uses it to decide
			/// whether to retry.
			/// </summary>
			bool done;
			bool success;
			public bool reqDone;
			Tokens.TokenRequest treq;
			public int tries;
			public string response;
			public int code;
			public byte[] bytes;

			

			public Request(string url, string payload, string publicKey, string secretKey)
			{
				this.payload = payload;
				this.url = url;
				this.publicKey = publicKey;
				this.secretKey = secretKey;

				done = false;
				success = false;
				// The token request may be a cached one or a newly started one. execute waits for
				// it to finish before posting.
				treq = Tokens.getToken(publicKey, secretKey);
				tries = 3;

			}

			public bool isSuccess
			{
				get
				{
					return success;
				}
			}

			public bool isDone
			{
				get
				{
					return done;
				}
			}

			public IEnumerator execute()
			{
				reqDone = false;
				while (!treq.isDone)
				{

					// Uses real time, so the wait keeps going when Time.timeScale is zero.
					yield return new WaitForSecondsRealtime(0.1f);
				}

				Tokens.Token t = treq.getToken;
				StringBuilder b = getBuilder(t);
				b.Append("&");
				b.Append(payload);
        WWWForm form = new WWWForm();
        // The payload must consist of '&'-separated key=value pairs. Only the text between the
        // first and second '=' is used as the value.
        string[] keyPairs = b.ToString().Split('&');
        foreach(string keyPair in keyPairs)
        {
           string[] keyPairValues = keyPair.Split('=');
           form.AddField(keyPairValues[0],keyPairValues[1]);
        }

				string uri;
				if(debug) uri = "http://localhost:8888/rest/monitor/";
					else		uri = "https://backend.example/rest/monitor/";


				var job = new WWW(uri + url, form);
				while (!job.isDone)
				{

					yield return job;
				}

				// No bytes together with an error, or no headers at all, counts as 404. Otherwise
				// a status header such as "HTTP/1.1 401 Unauthorized" gives its second word, 401,
				// and if neither header key is present the result is 200.
				string stat = null;
				if (job.error != null && job.bytesDownloaded == 0)
					code = 404;
				else if (job.responseHeaders == null)
					code = 404;
				else
				{

					if (job.responseHeaders.ContainsKey("STATUS"))
						stat = job.responseHeaders["STATUS"];
					else if (job.responseHeaders.ContainsKey("NULL"))
						stat = job.responseHeaders["NULL"];

					if (stat != null)
						code = getCode(stat);
					else
						code = 200;
				}

				if (code == 204 || code == 200)
				{
					done = true;
					success = true;
					response = job.text;
					bytes = job.bytes;

				}
				else if (code == 401)
				{
					// After a 401 the cached token is replaced and done stays false, so Executer
					// starts another attempt. The third 401 ends the request with success false
					// and response left unset.
					treq = Tokens.getNewToken(publicKey, secretKey);
					tries--;
					success = false;
					if (tries <= 0)
						done = true;
				}
				else
				{
					done = true;
					success = false;
					response = job.error;
				}

				reqDone = true;
				job.Dispose();
			}

			/// <summary>
			/// Parses the second space-separated word of the header. If it cannot be parsed, the
			/// code is 0, which falls into the failure branch.
			/// </summary>
			int getCode(string str)
			{
				var codeStr = str.Split(' ');
				int code = 0;
				int.TryParse(codeStr[1], out code);
				return code;
			}

			static StringBuilder getBuilder(Tokens.Token t)
			{
				var post = new StringBuilder();
				post.Append("token=");
				post.Append(t.token);
				post.Append("&client=");
				post.Append(t.publicKey);
				return post;
			}
		}

		public class Executer : MonoBehaviour
		{
			public Request req;

			void Start()
			{
				StartCoroutine(req.execute());
			}

			void Update()
			{
				// execute clears reqDone before its first yield, so this condition is false on the
				// next frame and the attempt is not started twice.
				if (req.reqDone && req.code == 401 && req.tries > 0)
				{
					StartCoroutine(req.execute());
				}

				if (req.isDone)
				{
					// Removes only this component, not the GameObject it is attached to.
					Destroy(this);
				}
			}

		}

		public enum Region
		{
			Europe,
			Asia,
			US_West,
			US_Central,
			US_East,
			Sydney,
			Brazil
		}

		public class AppInstance
		{
			public readonly string ip;
			public readonly int port;
			public readonly bool sandbox;

			public AppInstance(string ip, int port, bool sandbox)
			{
				this.ip = ip;
				this.sandbox = sandbox;
				this.port = port;
			}

		}

		public class GetAppInstancesRequest : BackendRequest
		{
			readonly List<AppInstance> instances;
			bool parsed;

			public GetAppInstancesRequest(string publicKey, string secretKey, Region region, GameObject obj)
			{
				// The region is sent by its enum name, for example "US_West".
				string prms = "app=APP_ID_PLACEHOLDER&region=" + region.ToString();
				execute("service/unity/getinstances", prms, publicKey, secretKey, obj);
				instances = new List<AppInstance>();
				parsed = false;
			}

			public List<AppInstance> get
			{
				get
				{
					if (!parsed)
						parseResponse();
					return instances;
				}
			}


			void parseInstance(string s)
			{
				// Each entry has one character stripped from each end, and the rest is read as
				// host:port:sandbox, for example "{host:7777:true}". Entries shorter than two
				// characters are skipped.
				if (s.Length < 2)
					return;
				var val = s.Substring(1, s.Length - 2);
				var values = val.Split(':');
				string ip = values[0];
				int port = int.Parse(values[1]);
				bool sandbox = bool.Parse(values[2]);

				instances.Add(new AppInstance(ip, port, sandbox));
			}

			void parseResponse()
			{
				parsed = true;
				// The reply is parsed once, on the first access of get, so that access should come
				// after isDone.
				var instanceStr = req.response.Split(',');

				foreach (string str in instanceStr)
				{
					parseInstance(str);
				}

			}

		}

	}

}
