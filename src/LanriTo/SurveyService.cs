/*
 * Talks to a survey backend one request at a time, driven from Update. The public calls only queue
 * work: survey ids to check or fetch, and answers to send. Update starts the next queued item only
 * when no fetch is in flight, taking can-participate checks first, then survey fetches, then
 * answers. Each reply is parsed into ids, a flag or a Survey tree of questions and choices and
 * handed to the registered SurveyCallback. setApp must run before any request, since every request
 * is begun with the stored keys, and myId travels as the aid parameter.
 */
using UnityEngine;
using System.Collections.Generic;
using static LanriTo.Backend;

namespace LanriTo {
	public class SurveyService : MonoBehaviour {
		private string pkey = null;
		private string secret = null;
		/// <summary>
		/// The single in-flight fetch; while it is non-null the three fetch methods return without
		/// doing anything, and Update polls it for completion.
		/// </summary>
		private BackendRequest req = null;
		private List<long> surveysParticipateReq = null;
		private List<long> getSurveysReq = null;
		private List<SendAnswer> answersToSend = null;
		/// <summary>
		/// Records which fetch req belongs to, so Update can pick the parser for its response.
		/// </summary>
		private RefreshType refreshType;
		private SurveyCallback callback;
		private string myIdStr; 
		public string myId {
			get { return myIdStr; }
			set { 
				myIdStr = value; 
			}
		}
		
		public void setSurveyServiceCallback(SurveyCallback callback) {
			this.callback = callback;
		}
		
		public void setApp(string publicKey, string secretKey) {
			this.pkey = publicKey;
			this.secret = secretKey; 
		}
		
		void Start() {
			
		}
		
		/// <summary>
		/// Dropped, not queued, if another fetch is in flight; the result arrives later through
		/// onOpenListReceived.
		/// </summary>
		public void refreshOpenSurveys() {
			if (req != null) {
				return;
			}
			refreshType = RefreshType.GetOpenList;
			req = new BackendRequest();
			Request httpReq = req.begin("service/getOpenSurveys", "nada=n", pkey, secret);
			gameObject.AddComponent<Executer>().req = httpReq;
		}
		
		private void fetchCanParticipateIn(long surveyId) {
			if (req != null) {
				return;
			}
			refreshType = RefreshType.GetCanParticipate;
			req = new BackendRequest();
			Request httpReq = req.begin("service/canParticipateInSurvey", "sid=" + surveyId + "&aid=" + myId, pkey, secret);
			gameObject.AddComponent<Executer>().req = httpReq;		
		}
		
		private void fetchSurvey(long surveyId) {
			if (req != null) {
				return;
			}
			refreshType = RefreshType.GetSurvey;
			req = new BackendRequest();
			Request httpReq = req.begin("service/getSurvey", "sid=" + surveyId, pkey, secret);
			gameObject.AddComponent<Executer>().req = httpReq;			
		}
		
		void Update() {
			if (req != null) {
				if (req.isDone) {
					string str = req.getResponse;
					// Cleared before parsing, so a callback can start a new request from inside
					// the parser.
					req = null;
					switch (refreshType) {
					case RefreshType.GetOpenList:
						parseOpenList(str);
						break;
					case RefreshType.GetSurvey:
						parseSurvey(str);
						break;
					case RefreshType.GetCanParticipate:
						parseCanParticipate(str);
						break;
					}
				}
			} else if (surveysParticipateReq != null) {
				// Takes the oldest id and sets the list to null once it is empty so later branches
				// can run; since the fetch sets req, at most one id is sent per frame.
				long sId = surveysParticipateReq[0];
				surveysParticipateReq.RemoveAt(0);
				if (surveysParticipateReq.Count == 0) {
					surveysParticipateReq = null;
				}
				fetchCanParticipateIn(sId);
			} else if (getSurveysReq != null) {
				long sId = getSurveysReq[0];
				getSurveysReq.RemoveAt(0);
				if (getSurveysReq.Count == 0) {
					getSurveysReq = null;
				}
				fetchSurvey(sId);
			} else if (answersToSend != null) {
				// Answers go strictly one at a time: the head is started on one frame and removed
				// only once its request reports done, and only the survey-completion entry raises
				// onSurveyAnswersSent. Fetches queued meanwhile take priority over advancing this
				// list.
				SendAnswer sa = answersToSend[0];
				if (!sa.started) {
					Request r = sa.startSend(pkey, secret);
					if (r != null) {
						gameObject.AddComponent<Executer>().req = r;
					}
				} else if (sa.isDone()) {
					answersToSend.Remove(sa);
					if (answersToSend.Count == 0) {
						answersToSend = null;
					}
					if (sa.notify && callback != null) {
						callback.onSurveyAnswersSent(sa.surveyId);
					}
				}
			}
		}
		
		/// <summary>
		/// Expects ok followed by comma-separated ids, e.g. ok,4,9 gives [4, 9]; any other reply
		/// produces no callback.
		/// </summary>
		private void parseOpenList(string str) {
			List<long> openSurveyIds = new List<long>();
			if (!str.StartsWith("ok,")) {
				return;
			}
			string[] entries = str.Split(',');
			for (int i = 1; i < entries.Length; i++) {
				string s = entries[i];
				long surveyId = long.Parse(s);
				openSurveyIds.Add(surveyId);
			}
			if (callback != null) {
				callback.onOpenListReceived(openSurveyIds);
			}
		}
		
		/// <summary>
		/// Only a reply of exactly two comma-separated parts is used: ok,12 reports survey 12 as
		/// open to this id, any other first part as closed, and other shapes are dropped.
		/// </summary>
		private void parseCanParticipate(string str) {
			string[] parts = str.Split(',');
			if (parts.Length == 2) {
				long surveyId = long.Parse(parts[1]);
				if (callback != null) {
					if (parts[0] == "ok") {
						callback.onCanParticipateReceived(surveyId, true);
					} else {
						callback.onCanParticipateReceived(surveyId, false);
					}
				}
			}
		}
		
		/// <summary>
		/// A survey whose id is 0, including one whose reply held no id entry, is not passed on.
		/// </summary>
		private void parseSurvey(string str) {
			Survey survey = new Survey();
			survey.parse(str);
			if (survey.surveyId != 0) {
				if (callback != null) {
					callback.onSurveyReceived(survey);
				}
			}
		}
		
		/// <summary>
		/// An id already waiting is ignored; the check itself runs later from Update.
		/// </summary>
		public void getCanParticipate(long surveyId) {
			if (surveysParticipateReq == null) {
				surveysParticipateReq = new List<long>();
			}
			if (surveysParticipateReq.Contains(surveyId)) {
				return;
			}
			surveysParticipateReq.Add(surveyId);
		}
		
		public void getSurvey(long surveyId) {
			if (getSurveysReq == null) {
				getSurveysReq = new List<long>();
			}
			if (getSurveysReq.Contains(surveyId)) {
				return;
			}
			getSurveysReq.Add(surveyId);
		}

		/// <summary>
		/// Queues one request per stored answer and then a final entry that marks participation, so
		/// the callback fires only after every answer has been sent; an empty answer list still
		/// queues that final entry. Free text goes hex-encoded as data, and a choice answer goes as
		/// cid.
		/// </summary>
		public void sendAnswers(Survey survey) {
			Debug.Log("send anseors:"+survey.surveyId);
			foreach (Answer a in survey.answers) {
				Debug.Log("answer:"+a.questionId+" "+a.choiceId + " freetext:"+a.data);
				if (answersToSend == null) {
					answersToSend = new List<SendAnswer>();
				}
				SendAnswer sa = new SendAnswer();
				if (a.data != null) {
					string hexStr = Utils.strToHex(a.data);
					sa.data = "sid=" + survey.surveyId + "&qid=" + a.questionId + "&aid=" + myId+"&data="+hexStr;
				} else {
					sa.data = "sid=" + survey.surveyId + "&qid=" + a.questionId + "&cid=" + a.choiceId + "&aid=" + myId;
				}
				answersToSend.Add(sa);
			}
			SendAnswer done = new SendAnswer();
			done.notify = true;
			done.surveyId = survey.surveyId;
			done.data = "sid=" + done.surveyId + "&part=1&aid=" + myId;
			if (answersToSend == null) {
				answersToSend = new List<SendAnswer>();
			}
			answersToSend.Add(done);
		}
		
		public class Survey {
			public Type type;
			public List<Question> questions;
			public List<Answer> answers;
			public long credits;
			public long surveyId;
			public int participated;

			public Survey() {
				questions = new List<Question>();
				answers = new List<Answer>();
			}
			
			public void answer(Question q, Choice c) {
				answer(q, c, null);
			}

			public void answer(Question q, string data) {
				answer(q, null, data);
			}
			
			/// <summary>
			/// Removes any earlier answer to the same question first, so each question keeps at
			/// most one answer; looping over a copy allows removal during the loop. A text answer
			/// leaves choiceId at 0.
			/// </summary>
			private void answer(Question q, Choice c, string data) {
				foreach (Answer a in answers.ToArray()) {
					if (a.questionId == q.questionId) {
						answers.Remove(a);
					}
				}
				Answer ans = new Answer();
				ans.questionId = q.questionId;
				if (c != null) {
					ans.choiceId = c.choiceId;
				}
				ans.data = data;
				answers.Add(ans);
			}

			/// <summary>
			/// Splits the reply on [ and drops the last three characters of each non-empty piece
			/// before matching its prefix: t: names a Type value, id: the survey id, c: the
			/// credits, q: a question. A question that parses to id 0 is skipped, and an unknown
			/// type name makes Enum.Parse throw.
			/// </summary>
			internal void parse(string str) {
				string[] parts = str.Split('[');
				foreach (string s in parts) {
					if (s.Length < 1) {
						continue;
					}
					string entry = s.Substring(0, s.Length - 3);
					if (entry.StartsWith("t:")) {
						string typeStr = entry.Substring(2);
						type = (Type)System.Enum.Parse(typeof(Type), typeStr);
					} else if (entry.StartsWith("id:")) {
						surveyId = long.Parse(entry.Substring(3));
					} else if (entry.StartsWith("c:")) {
						credits = long.Parse(entry.Substring(2));
					} else if (entry.StartsWith("q:")) {
						Question q = new Question();
						q.parse(entry);
						if (q.questionId != 0) {
							questions.Add(q);
						}
					}
				}
			}		
		}
		
		public class Question {
			public QuestionType type;
			public string question;
			public int questionId;
			public List<Choice> choices;

			public Question() {
				choices = new List<Choice>();
			}

			/// <summary>
			/// Pieces split on { start with q: for the header or c: for a choice, and a double
			/// semicolon separates fields, e.g. q:7;;Color?;;Choice gives id 7, text Color? and
			/// type Choice.
			/// </summary>
			internal void parse(string str) {
				string[] parts = str.Split('{');
				foreach (string s in parts) {
					if (s.StartsWith("q:")) {
						string[] fields = s.Replace(";;", "§").Split('§');
						questionId = int.Parse(fields[0].Substring(2));
						question = fields[1];
						type = (QuestionType)System.Enum.Parse(typeof(QuestionType), fields[2]);
					} else if (s.StartsWith("c:")) {
						Choice c = new Choice();
						c.parse(s);
						choices.Add(c);
					}
				}
			}
		}
		
		public class Choice {
			public string text;
			public int choiceId;
			public int selected;

			/// <summary>
			/// Uses the same field separator as the question header and drops the last character of
			/// the text field, so c:3;;Red! yields id 3 and text Red.
			/// </summary>
			internal void parse(string str) {
				string[] fields = str.Replace(";;", "§").Split('§');
				choiceId = int.Parse(fields[0].Substring(2));
				text = fields[1].Substring(0, fields[1].Length - 1);
			}
		}
		
		public class Answer {
			public int questionId;
			public int choiceId;
			public string data;
		}
		
		/// <summary>
		/// One queued answerQuestion request; started stops it being sent twice, and isDone stays
		/// false until startSend has run.
		/// </summary>
		internal class SendAnswer {
			private BackendRequest req = null;
			internal string data = null;
			internal bool notify = false;
			public long surveyId;
			public bool started = false;
			
			internal Request startSend(string pkey, string secret) {
				if (started) {
					return null;
				}
				started = true;
				req = new BackendRequest();
				return req.begin("service/answerQuestion", data, pkey, secret);
			}
			
			public bool isDone() {
				if (req != null) {
					return req.isDone;
				}
				return false;
			}
		}
		
		public enum QuestionType {
			Choice, FreeText
		}
		
		
		public enum RefreshType {
			GetOpenList, GetSurvey, GetCanParticipate
		}
		
		public enum Type {
			Survey, PublicPoll, PrivatePoll
		}
		
		public interface SurveyCallback {
			void onOpenListReceived(List<long> openSurveyIds);
			void onCanParticipateReceived(long surveyId, bool canParticipate);
			void onSurveyReceived(Survey survey);
			void onSurveyAnswersSent(long surveyId);
		}
	}
}
