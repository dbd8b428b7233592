/*
 * Tests for the online parts: tokens, signed backend requests, app settings, the leaderboard,
 * surveys, the news, bug and match samples, the lobby's command queue and reliable messaging over
 * match connections. `OnlineServer` starts the backend server once for the whole class, and xUnit
 * stops it after the last test. Each test instance resets UnityHost and drives the scripts with
 * `Until`, which runs short frames with real pauses so that network replies arrive while frames
 * advance. `Calls` records the callbacks a script receives, `Room` uses the lobby to set up
 * matched connections, and `Exchange` pumps two reliable channels and collects what the second one
 * delivers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using LanriTo;
using UnityEngine;
using Xunit;
using Survey = LanriTo.SurveyService.Survey;

// The backend stand-in, started once for the online tests.
public sealed class OnlineServer : IDisposable
{
	/// <summary>
	/// The server is started from backend.txt in the test output folder. The field is created with
	/// the fixture, so it exists before any test in the class runs.
	/// </summary>
	public readonly BackendServer server = BackendServer.Start(Path.Combine(AppContext.BaseDirectory, "backend.txt"));

	public OnlineServer()
	{
		LanriTo.Backend.debug = true;
	}

	public void Dispose()
	{
		// Called once, after the last test of the class.
		server.Stop();
	}
}

// What a script's callbacks are told.
sealed class Calls : SurveyService.SurveyCallback, LobbyClient.Callback
{
	/// <summary>
	/// `open` starts as null and is replaced with each list received. The other lists add one entry
	/// per callback, so tests can count repeats.
	/// </summary>
	public List<long> open, sent = new List<long>();
	public List<(long, bool)> can = new List<(long, bool)>();
	public List<Survey> surveys = new List<Survey>();
	/// <summary>
	/// Set when the lobby hands over a connection. `Room` waits for it to appear.
	/// </summary>
	public MatchConnection con;

	public void onOpenListReceived(List<long> ids) { open = ids; }
	public void onCanParticipateReceived(long id, bool yes) { can.Add((id, yes)); }
	public void onSurveyReceived(Survey s) { surveys.Add(s); }
	public void onSurveyAnswersSent(long id) { sent.Add(id); }
	public void onConnection(MatchConnection c) { con = c; }
	/// <summary>
	/// Join, leave, timeout and failure are not recorded.
	/// </summary>
	public void onJoin(MatchConnection.Player p) { }
	public void onLeave(MatchConnection.Player p) { }
	public void onTimeout(MatchConnection.Player p) { }
	public void onFailed() { }
}

// The online services against the backend stand-in, frames at about real speed, and the rules they rest on.
public class OnlineTests : IClassFixture<OnlineServer>
{
	/// <summary>
	/// The credentials most tests sign with. The answers the server records start with this app id.
	/// </summary>
	const string App = "YOUR_APP_ID", Secret = "YOUR_SECRET_KEY";
	readonly BackendServer server;

	public OnlineTests(OnlineServer s)
	{
		server = s.server;
		// Runs for each test, because xUnit makes a new instance for every test.
		UnityHost.Reset();
	}

	/// <summary>
	/// Each loop runs a frame of 0.02 s and then sleeps 20 ms, so game time keeps close to real
	/// time. The loop stops when `done` is true or time runs out, and the result is checked once
	/// more at the end. Passing `() =&gt; false` simply runs frames for the whole time.
	/// </summary>
	static bool Until(Func<bool> done, double seconds = 10)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (!done() && DateTime.UtcNow < end)
		{
			UnityHost.Frame(0.02f);
			Thread.Sleep(20);
		}
		return done();
	}

	static T Add<T>() where T : Component, new()
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	[Fact]
	public void TokenIsSignedCachedAndRefusedForAWrongApp()
	{
		// Requests a token and waits for the request to finish.
		Tokens.TokenRequest t = Tokens.getToken(App, Secret);
		Assert.True(Until(() => t.isDone));
		Assert.Equal(Tokens.Result.Ok, t.getToken.result);
		Assert.Equal(32, t.getToken.token.Length);
		// The token's lifetime falls within 100000 below 3600000 in the units
		// `getTimeBeforeExpiration` reports.
		Assert.InRange(t.getToken.expires.getTimeBeforeExpiration(), 3500000, 3600000);
		// A second request for the same app returns the same request object while its token is
		// still fresh.
		Assert.Same(t, Tokens.getToken(App, Secret));

		// An unknown app finishes with Error and an empty token instead of throwing.
		Tokens.TokenRequest bad = Tokens.getToken("NO_SUCH_APP", Secret);
		Assert.True(Until(() => bad.isDone));
		Assert.Equal(Tokens.Result.Error, bad.getToken.result);
		Assert.Equal("", bad.getToken.token);
	}

	[Fact]
	public void FinishedTokenNearExpiryGivesANewRequest()
	{
		Tokens.TokenRequest t = Tokens.getToken("SHORT_APP", "SHORT_SECRET");
		Assert.True(Until(() => t.isDone));
		Assert.Equal(Tokens.Result.Ok, t.getToken.result);
		// This app's token finishes with Ok, yet the next request for it is a new object, unlike
		// the token for App above.
		Assert.NotSame(t, Tokens.getToken("SHORT_APP", "SHORT_SECRET"));
	}

	[Fact]
	public void BackendRequestPostsWithTheTokenAndReportsTheStatus()
	{
		var go = new GameObject("Script");
		var ok = new LanriTo.Backend.BackendRequest("service/settings", "nada=n", App, Secret, go);
		var missing = new LanriTo.Backend.BackendRequest("service/nothing", "nada=n", App, Secret, go);
		// Both requests are also waited on until the Executer helper has removed itself from the
		// object.
		Assert.True(Until(() => ok.isDone && missing.isDone && go.GetComponent<LanriTo.Backend.Executer>() == null));
		Assert.True(ok.isSuccess);
		Assert.StartsWith("motd,string,", ok.getResponse);
		Assert.False(missing.isSuccess);
		// A missing service is not a success, and its response text begins with the status code.
		Assert.StartsWith("404", missing.getResponse);
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void RejectedTokenIsRenewedAndTheRequestFailsAfterThreeTries()
	{
		var go = new GameObject("Script");
		// `begin` is called directly and the Executer is attached by hand, so nothing else runs
		// this request. The backend rejects this app's tokens.
		LanriTo.Backend.Request r = new LanriTo.Backend.BackendRequest().begin("service/settings", "nada=n", "SHORT_APP", "SHORT_SECRET");
		go.AddComponent<LanriTo.Backend.Executer>().req = r;
		Assert.True(Until(() => r.isDone && go.GetComponent<LanriTo.Backend.Executer>() == null));
		Assert.False(r.isSuccess);
		Assert.Equal(401, r.code);
		// Ends as a 401 failure with its tries used up, which releases the Executer.
		Assert.Equal(0, r.tries);
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void AppSettingsRefreshAndParse()
	{
		var s = Add<AppSettings>();
		s.setApp(App, Secret);
		Assert.True(Until(() => s.isRefreshed));
		Assert.Equal("Welcome, commander", s.getSetting("motd"));
		Assert.Equal("20", s.getSetting("maxWave"));
		// Each setting is parsed from name, type and value fields, and the type is kept next to
		// the value. An unknown name gives null.
		Assert.Equal("int", s.Values["maxWave"].type);
		Assert.Null(s.getSetting("none"));
		// Rejected tokens: the fetch ends after its third try, so refresh is not blocked for ever.
		var rejected = Add<AppSettings>();
		rejected.setApp("SHORT_APP", "SHORT_SECRET");
		// Tokens that are rejected still end the refresh, so `isRefreshed` becomes true.
		Assert.True(Until(() => rejected.isRefreshed));
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void LeaderboardAnswersOneRequestAtATimeInOrder()
	{
		var lb = Add<Leaderboard>();
		lb.setApp(App, Secret);
		lb.addScore("Anna", 50, "t20");
		lb.addScore("Bob", 80, "t20");
		Leaderboard.Scoring anna = lb.get("Anna", Leaderboard.Type.Alltime, "x", "t20");
		Leaderboard.Range top = lb.range(Leaderboard.Type.Weekly, "x", 0, 10, "t20");
		Leaderboard.NameCheck bob = lb.playerExists("Bob", "t20"), zed = lb.playerExists("Zed", "t20");
		// The frame each result was done in: each starts only after the one before it ended.
		Func<bool>[] done = { () => anna.isDone, () => top.isDone, () => bob.isDone, () => zed.isDone };
		// `at[i]` is the frame in which result i was first seen done. A strictly increasing
		// sequence shows that the requests were answered one after another, in the order they were
		// made.
		var at = new int[done.Length];
		int frame = 0;
		Assert.True(Until(() =>
		{
			frame++;
			for (int i = 0; i < done.Length; i++)
				if (at[i] == 0 && done[i]()) at[i] = frame;
			return at.All(f => f > 0);
		}));
		for (int i = 1; i < at.Length; i++)
			Assert.True(at[i] > at[i - 1], string.Join(",", at));
		// The player with 50 points ranks 2 behind the one with 80.
		Assert.Equal((2, "Anna", 50), (anna.Rank, anna.Name, anna.Score));
		// The weekly range from 0 to 10 lists both scores, highest first.
		Assert.Equal(new[] { "1 Bob 80", "2 Anna 50" }, top.Scores.Select(x => x.Rank + " " + x.Name + " " + x.Score));
		Assert.True(bob.Exists);
		Assert.False(zed.Exists);
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void SurveyIsListedParsedAnsweredOnce()
	{
		var calls = new Calls();
		var ss = Add<SurveyService>();
		ss.setApp(App, Secret);
		ss.myId = "pilot21";
		ss.setSurveyServiceCallback(calls);
		ss.refreshOpenSurveys();
		ss.getCanParticipate(12);
		ss.getSurvey(12);
		Assert.True(Until(() => calls.surveys.Count > 0));
		// Surveys 12 and 40 are open, and the player can take part in 12.
		Assert.Equal(new long[] { 12, 40 }, calls.open);
		Assert.Equal(new[] { (12L, true) }, calls.can);
		Survey s = calls.surveys[0];
		Assert.Equal((SurveyService.Type.Survey, 12L, 5L), (s.type, s.surveyId, s.credits));
		Assert.Equal(new[] { "7 How do you like the battles? Choice 1 Good 2 Bad", "8 What should we add? FreeText" },
			s.questions.Select(q => q.questionId + " " + q.question + " " + q.type + string.Concat(q.choices.Select(c => " " + c.choiceId + " " + c.text))));

		// A choice is answered with its choice object and a free-text question with a string.
		s.answer(s.questions[0], s.questions[0].choices[1]);
		s.answer(s.questions[1], "More ships");
		ss.sendAnswers(s);
		Assert.True(Until(() => calls.sent.Count > 0));
		// The extra 0.2 s lets a second sent callback show up if one were made.
		Until(() => false, 0.2);
		Assert.Equal(new long[] { 12 }, calls.sent);
		// The server keeps one record per answer: app, survey, player, question, then the choice
		// id or the text.
		Assert.Equal(new[] { "YOUR_APP_ID:12:pilot21:7:2", "YOUR_APP_ID:12:pilot21:8:More ships" }, server.answers);

		ss.getCanParticipate(12);
		Assert.True(Until(() => calls.can.Count > 1));
		// After the answers are sent, the same player can no longer take part in survey 12.
		Assert.Equal((12L, false), calls.can[1]);
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void SurveyWithoutIdIsNotReported()
	{
		var calls = new Calls();
		var ss = Add<SurveyService>();
		ss.setApp(App, Secret);
		ss.setSurveyServiceCallback(calls);
		// Survey 99 is requested first but never reaches the callback.
		ss.getSurvey(99);
		ss.getSurvey(40);
		Assert.True(Until(() => calls.surveys.Count > 0));
		// The extra 0.2 s gives a late report for 99 time to arrive.
		Until(() => false, 0.2);
		Assert.Equal(new long[] { 40 }, calls.surveys.Select(s => s.surveyId));
		Assert.Equal(SurveyService.Type.PublicPoll, calls.surveys[0].type);
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void NewsSampleLogsTheLatestNews()
	{
		Add<testAppNews>();
		// The sample logs "news done" first and then one line per news item.
		Assert.True(Until(() => UnityHost.log.Contains("news done")));
		UnityHost.Frame(0.02f);
		// Only these lines are logged: after "news done" come three items, newest first, and the
		// extra frame adds nothing.
		Assert.Equal(new[] { "news done", "2024-06-02 4 Surveys Tell us what you think.",
			"2024-05-20 3 Black holes Watch out for black holes, commander.", "2024-04-15 2 Patch 0.2 Hangars build fighters faster." },
			UnityHost.log);
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void BugSampleReportReachesTheServer()
	{
		testBugmetrics t = Add<testBugmetrics>();
		Assert.True(Until(() => server.bugs.Count > 0 && t.GetComponent<Bugmetrics>() == null));
		// The record starts with the device's unique identifier and a bar. The sample's Bugmetrics
		// component is gone once the report is done.
		Assert.Contains(server.bugs, b => b.StartsWith(SystemInfo.deviceUniqueIdentifier + "|") && b.EndsWith("|unity_0.1|<data/>"));
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void TwoSamplePlayersMeetPlayAndLeave()
	{
		test android = null;
		foreach (string nick in new[] { "desktop", "android" })
		{
			var go = new GameObject(nick);
			// The object is inactive while the component is added, so Unity delays Awake until the
			// nick is set.
			go.SetActive(false);
			android = go.AddComponent<test>();
			android.nick = nick;
			go.SetActive(true);
		}
		Func<string, int> count = s => UnityHost.log.Count(l => l.Contains(s));
		// Each player's join is logged at least twice, and latency is logged at least four times.
		Assert.True(Until(() => count("latency") >= 4 && count("player desktop joined") >= 2 && count("player android joined") >= 2));
		// Exactly one connection per player.
		Assert.Equal(2, count("connection received"));
		// Only the desktop player's app quits: the android one stays open to see it leave.
		android.enabled = false;
		Application.Quit();
		// Exactly one player sees the desktop player leave. The half second after that catches any
		// late errors.
		Assert.True(Until(() => count("player desktop left") == 1, 3));
		Until(() => false, 0.5);
		Assert.Empty(UnityHost.errors);
	}

	// Match connections in one room, through the lobby as a script gets them.
	static MatchConnection[] Room(int size = 2)
	{
		// One recorder per player. Each one asks its own lobby client for a room of `size`.
		Calls[] calls = Enumerable.Range(0, size).Select(i => new Calls()).ToArray();
		foreach (Calls c in calls)
		{
			var lc = Add<LobbyClient>();
			lc.publicKey = App;
			lc.secretKey = Secret;
			lc.requestRoom(size, 50, 5, true, c);
		}
		// Done only when every connection lists all `size` players.
		Assert.True(Until(() => calls.All(c => c.con != null && c.con.getPlayers().Count == size)));
		return calls.Select(c => c.con).ToArray();
	}

	// Frames with both sides updating, collecting what b gets.
	static List<string> Exchange(ReliableCommunication<string> a, ReliableCommunication<string> b, double seconds)
	{
		var got = new List<string>();
		Until(() =>
		{
			// `a` may be null, so only b's side runs. All of b's deliveries are collected for the
			// whole time, because the condition never ends the loop early.
			a?.update();
			b.update();
			for (string s; (s = b.get()) != null;)
				got.Add(s);
			return false;
		}, seconds);
		return got;
	}

	[Fact]
	public void ReliableMessagesArriveInOrderAckedAndResent()
	{
		MatchConnection[] c = Room();
		var a = new ReliableCommunication<string>(c[0]);
		var b = new ReliableCommunication<string>(c[1]);
		a.send("m0");
		a.send("m1");
		a.send("m2");
		Assert.Equal(new[] { "m0", "m1", "m2" }, Exchange(a, b, 0.5));
		// Acked: nothing is sent again.
		Until(() => { a.update(); return false; }, 1.3);
		// After 1.3 s of a updating on its own, the acked messages have not been resent.
		Assert.False(c[1].Available);

		// Lost once: sent again after a second.
		var clock = Stopwatch.StartNew();
		a.send("late");
		Assert.True(Until(() => c[1].Available));
		// The first copy of late is taken off b's connection so b never sees it.
		_ = c[1].Get;
		var got = new List<string>();
		Assert.True(Until(() => { a.update(); b.update(); got.Add(b.get()); return got.Contains("late"); }, 3));
		// The resend arrives between 1 and 2.5 s after the send.
		Assert.InRange(clock.ElapsedMilliseconds, 1000, 2500);
		// A packet holding any other type is refused before that type is built.
		c[0].send((object)new Hashtable());
		// The error comes out of b's update during the frames.
		Assert.Throws<SerializationException>(() => Until(() => { b.update(); return false; }, 2));
		c[0].close();
		c[1].close();
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void OutOfOrderMessagesWaitForTheGapAndDuplicatesAreDropped()
	{
		MatchConnection[] c = Room();
		var a = new ReliableCommunication<string>(c[0]);
		var b = new ReliableCommunication<string>(c[1]);
		a.send("p0");
		Assert.True(Until(() => c[1].Available));
		// p0 is removed from b's connection, so p1 and p2 arrive with a gap in front of them.
		_ = c[1].Get;
		a.send("p1");
		a.send("p2");
		// b holds p1 and p2 back while p0 is missing, so nothing is delivered.
		Assert.Empty(Exchange(null, b, 0.3));
		// b's acks lost too: a sends all three again, so b gets p0 with p1 and p2 a second time.
		while (c[0].Available)
			_ = c[0].Get;
		// With b's acks drained from a's connection, a sees no acks, and after 1.3 s it resends
		// all three.
		Until(() => { a.update(); return false; }, 1.3);
		// The resent p1 and p2 duplicate the copies b already holds, yet each message is delivered
		// only once and in order.
		Assert.Equal(new[] { "p0", "p1", "p2" }, Exchange(a, b, 2));
		c[0].close();
		c[1].close();
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void ThreePlayersEachGetEveryOthersMessagesOnce()
	{
		MatchConnection[] c = Room(3);
		ReliableCommunication<string>[] r = c.Select(x => new ReliableCommunication<string>(x)).ToArray();
		// The third player loses a0; b0 starts from the same number and the second player's ack of a0 must not end its resends.
		r[0].send("a0");
		// a0 is removed only from the third player's connection.
		Assert.True(Until(() => c[2].Available));
		_ = c[2].Get;
		// Sent after a0, from the second player.
		r[1].send("b0");
		List<string>[] got = r.Select(x => new List<string>()).ToArray();
		Until(() =>
		{
			for (int i = 0; i < 3; i++)
				for (r[i].update(); r[i].get() is string m;)
					got[i].Add(m);
			return false;
		}, 2.5);
		// The third player gets b0 before the resent a0. A message missing from one sender does
		// not hold back another sender's messages.
		Assert.Equal(new[] { new[] { "b0" }, new[] { "a0" }, new[] { "b0", "a0" } }, got.Select(g => g.ToArray()));
		foreach (MatchConnection x in c)
			x.close();
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void LobbyRepliesSharingOrSplitOverReadsAreAllQueued()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// A `CommandQueue` over a TCP client connected to the listener on a free local port. The
		// test writes lobby replies from the accepted side.
		var q = new CommandQueue(new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
		NetworkStream lobby = listener.AcceptTcpClient().GetStream();
		// The client's opening command, sent with the app id.
		q.send("client:" + App + ":true", true);
		// Two replies sent in a single write.
		lobby.Write(Command.toBytes("ok").Concat(Command.toBytes("ping")).ToArray());
		byte[] split = Command.toBytes("127.0.0.1:9:ticket");
		// The third reply is split at byte 7, with a pause in between, so it reaches the queue in
		// two reads.
		lobby.Write(split, 0, 7);
		Thread.Sleep(100);
		lobby.Write(split, 7, split.Length - 7);
		var got = new List<string>();
		// Drains every queued command each frame until all three have arrived.
		Assert.True(Until(() => { for (Command m; (m = q.get()) != null;) got.Add(m.getString()); return got.Count == 3; }, 3));
		Assert.Equal(new[] { "ok", "ping", "127.0.0.1:9:ticket" }, got);
		listener.Stop();
	}

	[Fact]
	public void MalformedMatchPacketIsSkippedAndReadingGoesOn()
	{
		using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		// A `MatchConnection` to a UDP socket on a free local port.
		var con = new MatchConnection(new UdpClient("127.0.0.1", ((IPEndPoint)server.Client.LocalEndPoint).Port), "nick", "room");
		var player = new IPEndPoint(IPAddress.Any, 0);
		// The connection's first packet tells the test where the player is.
		server.Receive(ref player);
		// A three-byte packet that is not a valid message.
		server.Send(new byte[] { 1, 2, 3 }, 3, player);
		byte[] join = new MatchConnection.ClientData("server", Encoding.UTF8.GetBytes("join:other,id:7")).toBytes();
		server.Send(join, join.Length, player);
		// The join sent after the bad packet still adds one player, so reading goes on after the
		// bad packet.
		Assert.True(Until(() => con.getPlayers().Count == 1));
		con.close();
	}
}
