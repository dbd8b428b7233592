/*
 * Fetches settings from the backend's "service/settings" endpoint when the component starts and
 * keeps them as typed string values keyed by name. refresh starts a Backend request that an
 * Executer component on the same object runs, and Update checks it each frame and passes the
 * finished text to parse. refresh reads the keys stored by setApp, so setApp has to be called
 * before Start for the first request to carry them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LanriTo
{
	public class AppSettings : MonoBehaviour
	{
		private Dictionary<string, Setting> map = new Dictionary<string, Setting>();
		private string pkey;
		private string secret;
		private Backend.BackendRequest req;
		private bool parsed;

		public Dictionary<string, Setting> Values
		{
			get { return map; }
		}

		public bool isRefreshed
		{
			get { return parsed; }
		}

		// Use this for initialization
		void Start()
		{
			refresh();
		}

		public void refresh()
		{
			// While a request is in flight, refresh does nothing, so repeated calls never start a
			// second request.
			if (req != null)
				return;
			parsed = false;
			req = new Backend.BackendRequest();
			var r = req.begin("service/settings", "nada=n", pkey, secret);
			gameObject.AddComponent<Backend.Executer>().req = r;
		}

		// Update is called once per frame
		void Update()
		{
			if (req != null && req.isDone)
			{
				var resp = req.getResponse;
				// req is cleared before parsing so that a later refresh can start a new request.
				req = null;
				parse(resp);
			}
		}

		public void setApp(string publicKey, string secretKey)
		{
			pkey = publicKey;
			secret = secretKey;
		}

		void parse(string str)
		{
			parsed = true;

			// Entries are split on ';' and their fields on ','; entries with fewer than three
			// fields are skipped, and a repeated key overwrites the earlier value. For example,
			// "a,s,6869" stores a -> "hi" with type "s". The map is never cleared, so keys from
			// older replies stay.
			string[] entries = str.Split(';');
			foreach (var entry in entries)
			{
				var fields = entry.Split(',');
				if (fields.Length < 3)
					continue;
				string key = fields[0];
				string type = fields[1];

				var rawbytes = Tokens.hexToBytes(fields[2]);
				var value = Encoding.UTF8.GetString(rawbytes);

				var obj = new Setting(type, value);
				map[key] = obj;
			}
		}

		/// <summary>
		/// Returns null for an unknown key, and for every key before the first reply has been
		/// parsed.
		/// </summary>
		public string getSetting(string key)
		{
			if (map.ContainsKey(key))
			{
				var set = map[key];
				return set.value;
			}
			return null;
		}

		public class Setting
		{
			public readonly string type;
			public readonly string value;

			internal Setting(string t, string v)
			{
				type = t;
				value = v;
			}
		}
	}
}
