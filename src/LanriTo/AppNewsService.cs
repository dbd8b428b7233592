using System.Collections.Generic;
using UnityEngine;

namespace LanriTo
{
	public class AppNewsService : MonoBehaviour
	{
		private List<AppNews> news = new List<AppNews>();
		private string app;
		private string pkey;
		private WWW job;
		private bool parsed;

		public bool isRefreshed
		{
			get { return parsed; }
		}

		public List<AppNews> getNewsList
		{
			get { return news; }
		}

		public void setApp(string app, string publicKey)
		{
			this.app = app;
			pkey = publicKey;
		}

		/// <summary>
		/// Fetches count news from start (0 is the latest). Only one fetch at a time, so a call
		/// while one is pending is ignored.
		/// </summary>
		public void getNews(int start, int count)
		{
			if (job != null)
				return;
			parsed = false;
			var form = new WWWForm();
			form.AddField("app", app);
			form.AddField("key", pkey);
			form.AddField("start", start.ToString());
			form.AddField("count", count.ToString());

			string url;
			if (Backend.debug) url = "http://localhost:8888/rest/news/get";
			else url = "https://backend.example/rest/news/get";
			job = new WWW(url, form);
		}

		void Update()
		{
			if (job != null && job.isDone)
			{
				// A failed fetch ends with an empty list.
				string resp = job.error == null ? job.text : string.Empty;
				job.Dispose();
				job = null;
				parse(resp);
			}
		}

		/// <summary>
		/// Entries are "created,id,hexname,hextext" joined by ';', name and text hex-encoded UTF-8.
		/// Entries with fewer than four fields are skipped.
		/// </summary>
		void parse(string str)
		{
			parsed = true;
			news.Clear();
			foreach (var entry in str.Split(';'))
			{
				var fields = entry.Split(',');
				if (fields.Length < 4)
					continue;
				var n = new AppNews();
				n.created = fields[0];
				n.id = long.Parse(fields[1]);
				n.name = Utils.strFromHex(fields[2]);
				n.text = Utils.strFromHex(fields[3]);
				news.Add(n);
			}
		}

		public class AppNews
		{
			public string created;
			public long id;
			public string name;
			public string text;
		}
	}
}
