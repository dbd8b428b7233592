using UnityEngine;

namespace LanriTo
{
	public class Bugmetrics : MonoBehaviour
	{
		private WWW job;

		/// <summary>
		/// Posts one report. There are no keys, so no token is taken.
		/// </summary>
		public void send(string userAccount, string gameName, string version, string payLoad)
		{
			var form = new WWWForm();
			form.AddField("user", userAccount);
			form.AddField("game", gameName);
			form.AddField("version", version);
			form.AddField("payload", payLoad);

			string url;
			if (Backend.debug) url = "http://localhost:8888/rest/bugmetrics/send";
			else url = "https://backend.example/rest/bugmetrics/send";
			job = new WWW(url, form);
		}

		// Keeps the post until it is done, then removes itself.
		void Update()
		{
			if (job != null && job.isDone)
			{
				if (job.error != null)
					Debug.Log("Bugmetrics: " + job.error);
				job.Dispose();
				job = null;
				Destroy(this);
			}
		}
	}
}
