// Stand-in for the LanriTo backend, which can't be had here: not the real server. It answers the SDK in
// src/LanriTo as Backend.debug expects (HTTP on localhost:8888), runs the lobby (TCP) and the match server
// (UDP) on the loopback address of its data file, reads apps, settings, surveys and news from that file and
// keeps scores, answers and bug reports in memory. The wire code is the SDK's own (Command, ClientData).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using LanriTo;

public sealed class BackendServer
{
	class Player
	{
		public string id, nick;
		public IPEndPoint ep;
		public DateTime seen;
	}

	readonly List<string[]> rows;
	readonly object gate = new object();
	readonly Dictionary<string, (string app, DateTime end)> tokens = new();
	readonly List<(string app, string table, string p, int s, DateTime at)> scores = new();
	readonly HashSet<string> finished = new();
	public readonly List<string> answers = new(), bugs = new();
	readonly Dictionary<string, List<NetworkStream>> waiting = new();
	readonly Dictionary<string, List<Player>> rooms = new();
	readonly List<TcpClient> conns = new();
	readonly HttpListener http = new HttpListener();
	readonly TcpListener lobby;
	readonly UdpClient match;
	readonly string[] lobbyRow, matchRow;
	volatile bool running = true;
	int lastId;

	public int LobbyPort => ((IPEndPoint)lobby.LocalEndpoint).Port;
	public int MatchPort => ((IPEndPoint)match.Client.LocalEndPoint).Port;

	static void Main(string[] args)
	{
		var s = Start(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "backend.txt"));
		Console.WriteLine("LanriTo backend stand-in on http://localhost:8888/, lobby tcp " + s.LobbyPort + ", match udp " + s.MatchPort + ". Ctrl+C stops it.");
		Thread.Sleep(Timeout.Infinite);
	}

	public static BackendServer Start(string dataFile)
	{
		return new BackendServer(File.ReadAllLines(dataFile).Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split('|')).ToList());
	}

	BackendServer(List<string[]> rows)
	{
		this.rows = rows;
		lobbyRow = rows.First(r => r[0] == "lobby");
		matchRow = rows.First(r => r[0] == "match");
		lobby = new TcpListener(IPAddress.Parse(lobbyRow[1]), int.Parse(lobbyRow[2]));
		lobby.Start();
		match = new UdpClient(new IPEndPoint(IPAddress.Parse(matchRow[1]), int.Parse(matchRow[2])));
		http.Prefixes.Add("http://localhost:8888/");
		http.Start();
		Loop(ServeHttp);
		Loop(AcceptLobby);
		Loop(ReceiveMatch);
		Loop(Tick);
	}

	public void Stop()
	{
		running = false;
		http.Close();
		lobby.Stop();
		match.Close();
		lock (gate)
			conns.ForEach(c => c.Close());
	}

	void Loop(Action step)
	{
		new Thread(() =>
		{
			while (running)
				try { step(); }
				catch (Exception e) { if (running) Console.Error.WriteLine("backend: " + e.Message); }
		}) { IsBackground = true }.Start();
	}

	IEnumerable<string[]> Rows(string kind, string app) => rows.Where(r => r[0] == kind && r[1] == app);
	static double Seconds(string s) => double.Parse(s, CultureInfo.InvariantCulture);

	void ServeHttp()
	{
		var c = http.GetContext();
		var f = HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd());
		int code = 200;
		string body;
		lock (gate)
			body = Answer(c.Request.Url.AbsolutePath, f, ref code);
		c.Response.StatusCode = code;
		c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
		c.Response.Close();
	}

	string Answer(string path, NameValueCollection f, ref int code)
	{
		if (path == "/rest/auth/newToken")
		{
			var a = Rows("app", f["key"]).FirstOrDefault();
			if (a == null || f["hmac"] != Tokens.ToHex(HMACSHA256.HashData(Encoding.UTF8.GetBytes(a[2]), Encoding.UTF8.GetBytes(f["key"] + f["data"]))))
				return "Error";
			string t = Guid.NewGuid().ToString("N");
			tokens[t] = (a[1], DateTime.UtcNow.AddSeconds(int.Parse(a[3])));
			return "Ok," + t + "," + a[3];
		}
		if (path == "/rest/news/get")
			return string.Join(";", Rows("news", f["app"]).OrderByDescending(r => r[2], StringComparer.Ordinal)
				.Skip(int.Parse(f["start"])).Take(int.Parse(f["count"]))
				.Select(r => r[2] + "," + r[3] + "," + Utils.strToHex(r[4]) + "," + Utils.strToHex(r[5])));
		if (path == "/rest/bugmetrics/send")
		{
			bugs.Add(f["user"] + "|" + f["game"] + "|" + f["version"] + "|" + f["payload"]);
			Console.WriteLine("bug report: " + bugs[^1]);
			return "ok";
		}
		const string monitor = "/rest/monitor/service/";
		if (!path.StartsWith(monitor))
		{
			code = 404;
			return "Not found";
		}
		if (!tokens.TryGetValue(f["token"] ?? "", out var tk) || tk.end < DateTime.UtcNow || tk.app != f["client"])
		{
			code = 401;
			return "Unauthorized";
		}
		string app = tk.app, sid = f["sid"], table = f["table"];
		var survey = Rows("survey", app).FirstOrDefault(r => r[2] == sid);
		switch (path.Substring(monitor.Length))
		{
			case "settings":
				return string.Join(";", Rows("setting", app).Select(r => r[2] + "," + r[3] + "," + Utils.strToHex(r[4])));
			case "sql/insert":
				scores.Add((app, table, f["p"], int.Parse(f["s"]), DateTime.UtcNow));
				return "ok";
			case "sql/get":
				var ranked = Ranked(app, table, f["t"]);
				int i = ranked.FindIndex(x => x.p == f["p"]);
				return i < 0 ? "0 " + f["p"] + " 0" : (i + 1) + " " + f["p"] + " " + ranked[i].s;
			case "sql/range":
				int start = int.Parse(f["s"]);
				return string.Join(",", Ranked(app, table, f["t"]).Skip(start).Take(int.Parse(f["e"]))
					.Select((x, n) => (start + n + 1) + " " + x.p + " " + x.s));
			case "sql/id":
				return scores.Any(x => x.app == app && x.table == table && x.p == f["p"]) ? "True" : "False";
			case "getOpenSurveys":
				return "ok" + string.Concat(Rows("survey", app).Where(r => r[5] == "open").Select(r => "," + r[2]));
			case "canParticipateInSurvey":
				return (survey != null && survey[5] == "open" && !finished.Contains(app + ":" + sid + ":" + f["aid"]) ? "ok," : "no,") + sid;
			case "getSurvey":
				if (survey == null)
					return string.Empty;
				// Every part is "[part]]" so that Survey.parse, which drops three characters, reads it back.
				var parts = new List<string> { "t:" + survey[3], "id:" + sid, "c:" + survey[4] };
				foreach (var q in Rows("question", app).Where(q => q[2] == sid))
					parts.Add("q:" + q[3] + ";;" + q[4] + ";;" + q[5] + string.Concat(Rows("choice", app)
						.Where(c => c[2] == sid && c[3] == q[3]).Select(c => "{c:" + c[4] + ";;" + c[5] + "}")));
				return "[" + string.Join(",", parts.Select(p => "[" + p + "]]")) + "]";
			case "answerQuestion":
				if (f["part"] == "1")
					finished.Add(app + ":" + sid + ":" + f["aid"]);
				else
				{
					answers.Add(app + ":" + sid + ":" + f["aid"] + ":" + f["qid"] + ":" + (f["cid"] ?? Utils.strFromHex(f["data"])));
					Console.WriteLine("survey answer: " + answers[^1]);
				}
				return "ok";
			case "unity/getinstances":
				return "[" + lobbyRow[1] + ":" + LobbyPort + ":true]";
		}
		code = 404;
		return "Not found";
	}

	// Each player's best score in the period of the type, highest first.
	List<(string p, int s)> Ranked(string app, string table, string type)
	{
		int days = type == "Daily" ? 1 : type == "Weekly" ? 7 : type == "Monthly" ? 30 : 36500;
		return scores.Where(x => x.app == app && x.table == table && x.at > DateTime.UtcNow.AddDays(-days))
			.GroupBy(x => x.p).Select(g => (g.Key, g.Max(x => x.s))).OrderByDescending(x => x.Item2).ToList();
	}

	void AcceptLobby()
	{
		var c = lobby.AcceptTcpClient();
		lock (gate)
			conns.Add(c);
		new Thread(() => ServeLobby(c)) { IsBackground = true }.Start();
	}

	// One Command frame in, at most one frame out.
	void ServeLobby(TcpClient c)
	{
		var s = c.GetStream();
		string app = null;
		try
		{
			while (true)
			{
				var head = new byte[4];
				s.ReadExactly(head);
				var frame = new byte[4 + Utils.fromBigEndian(BitConverter.ToInt32(head))];
				head.CopyTo(frame, 0);
				s.ReadExactly(frame, 4, frame.Length - 4);
				var cmd = Command.fromBytes(frame, frame.Length);
				// A byte command is the client's CLOSE.
				if (cmd == null || cmd.isByteCommand())
					break;
				var p = cmd.getString().Split(':');
				lock (gate)
					if (p[0] == "client")
					{
						app = Rows("app", p[1]).Any() ? p[1] + ":" + p[2] : null;
						Send(s, app != null ? "ok" : "quit");
					}
					else if (p[0] == "room" && app != null)
						Room(app + ":" + p[1], int.Parse(p[1]), s);
			}
		}
		catch (Exception) { }
		lock (gate)
		{
			foreach (var w in waiting.Values)
				w.Remove(s);
			conns.Remove(c);
		}
		c.Close();
	}

	// Once size clients of the same app wait for a room of that size, each gets the match server and a ticket.
	void Room(string key, int size, NetworkStream s)
	{
		if (!waiting.TryGetValue(key, out var w))
			waiting[key] = w = new List<NetworkStream>();
		w.Add(s);
		if (w.Count < size)
			return;
		string ticket = Guid.NewGuid().ToString("N");
		rooms[ticket] = new List<Player>();
		foreach (var x in w)
			Send(x, matchRow[1] + ":" + MatchPort + ":" + ticket);
		w.Clear();
	}

	static void Send(NetworkStream s, string str)
	{
		s.Write(Command.toBytes(str));
	}

	// A MatchCommand packet: length, code, room length, room, payload (see MatchCommand.send).
	void ReceiveMatch()
	{
		var ep = new IPEndPoint(IPAddress.Any, 0);
		var d = match.Receive(ref ep);
		var cmd = Command.fromBytes(d, d.Length);
		if (cmd == null || !cmd.isByteCommand())
			return;
		var r = new BinaryReader(new MemoryStream(cmd.getBytes()));
		int len = Utils.fromBigEndian(r.ReadInt32());
		byte code = r.ReadByte();
		int roomLen = Utils.fromBigEndian(r.ReadInt32());
		string room = Encoding.UTF8.GetString(r.ReadBytes(roomLen));
		byte[] payload = r.ReadBytes(len - 1 - roomLen);
		lock (gate)
		{
			if (!rooms.TryGetValue(room, out var ps))
				return;
			var me = ps.Find(p => p.ep.Equals(ep));
			if (code == 0x2C && me == null)
			{
				ps.Add(me = new Player { id = (++lastId).ToString(), nick = Encoding.UTF8.GetString(payload), ep = ep });
				To(ps, null, "join:" + me.nick + ",id:" + me.id);
			}
			if (me == null)
				return;
			me.seen = DateTime.UtcNow;
			if (code == 0x2D)
			{
				ps.Remove(me);
				To(ps, null, "leave:" + me.nick + ",id:" + me.id);
			}
			else if (code == 0x31)
				To(new[] { me }, null, string.Join(",", ps.Select(p => "[" + p.id + ";" + p.nick + "]")));
			else if (code == 0x2E)
				To(ps, me, payload, me.id);
		}
	}

	// Pings every room and drops the players silent past the timeout.
	void Tick()
	{
		Thread.Sleep(TimeSpan.FromSeconds(Seconds(matchRow[3])));
		lock (gate)
			foreach (var ps in rooms.Values)
			{
				foreach (var p in ps.Where(p => (DateTime.UtcNow - p.seen).TotalSeconds > Seconds(matchRow[4])).ToList())
				{
					ps.Remove(p);
					To(ps, null, "timeout:" + p.id);
				}
				To(ps, null, "ping");
			}
	}

	void To(IEnumerable<Player> ps, Player except, string msg)
	{
		To(ps, except, Encoding.UTF8.GetBytes(msg), "server");
	}

	void To(IEnumerable<Player> ps, Player except, byte[] data, string from)
	{
		var b = new MatchConnection.ClientData(from, data).toBytes();
		foreach (var p in ps)
			if (p != except)
				match.Send(b, b.Length, p.ep);
	}
}
