/*
 * Obtains access tokens per public key and caches them. getTokenMulti posts the key, the current
 * local time, and a hex HMAC-SHA256 of key plus time keyed by the secret to the auth endpoint,
 * then wraps the pending WWW in a TokenRequest. A reply of the form "Ok,token,seconds" is parsed
 * on the first getToken after completion into a Token with an Expiration. Also provides lowercase
 * hex helpers that AppSettings uses.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using System.Security.Cryptography;

namespace LanriTo
{
	public sealed class Tokens
	{
		public Tokens()
		{
		}


		public static TokenRequest getToken(string publicKey, string secretKey)
		{
			// A cached request is returned even while it is still pending, so all callers for a
			// key share one fetch. It is replaced only once it has finished and expires within a
			// minute.
			if (!cache.ContainsKey(publicKey))
				cache[publicKey] = getTokenMulti(publicKey, secretKey);
      
			TokenRequest tok = cache[publicKey];
			if (tok.isDone && tok.getToken.expires.nearExpiration())
			{
				return getNewToken(publicKey, secretKey);
			}
			return tok;
		}

		public static TokenRequest getNewToken(string publicKey, string secretKey)
		{
			cache[publicKey] = getTokenMulti(publicKey, secretKey);
			 
			return cache[publicKey];
		}

		static Token processResponse(string text, string publicKey)
		{
			string[] tokenResponseText = text.Split(new char [] { ',' });


			// An empty first field, or any result other than Ok, gives an empty Error token that
			// expires immediately.
			Result result = Result.Error;
			if (tokenResponseText[0] != null && tokenResponseText[0].Length > 0)
				result = (Result)Enum.Parse(typeof(Result), tokenResponseText[0]);
			if (result == Result.Ok)
			{
				string producedToken = tokenResponseText[1];
				int expirationTime = int.Parse(tokenResponseText[2]);

				// Seconds are converted to milliseconds and counted from the time the reply is
				// parsed. For example, 3600 gives an expiry 3,600,000 ms later.
				Expiration exp = Expiration.byDeltaSeconds(expirationTime);
				return new Token(producedToken, result, publicKey, exp);
			}

			return new Token(String.Empty, Result.Error, publicKey, Expiration.byDeltaSeconds(0));

		}

		public class Token
		{
			public readonly Expiration expires;
			public readonly String token;
			public readonly Result result;
			public readonly String publicKey;

			public Token(string token, Result result, string publicKey, Expiration expires)
			{
				this.token = token;
				this.expires = expires;
				this.publicKey = publicKey;
				this.result = result;
			}
		}
		
		public class TokenRequest
		{
			readonly WWW job;
			Token token;
			readonly String publicKey;

			public TokenRequest(WWW job, string publicKey)
			{
				this.job = job;
				this.publicKey = publicKey;
			}

			public Token getToken
			{
				get
				{
					if (token == null && isDone)
						token = Tokens.processResponse(job.text, publicKey);
					return token;
				}
			}

			public bool isDone
			{
				get
				{
					return job.isDone;
				}
			}
		}

		static TokenRequest getTokenMulti(string publicKey, string secretKey)
		{
			var form = new WWWForm();
			form.AddField("key", publicKey);
			// The same time string is both sent and signed, so the HMAC covers its exact text.
			string time = DateTime.Now.ToString();
			form.AddField("data", time);
			form.AddField("hmac", encode(secretKey,publicKey + time));
      
			string url;
			if(Backend.debug) url = "http://localhost:8888/rest/auth/newToken";
				else				    url = "https://backend.example/rest/auth/newToken";
			
			var job = new WWW(url, form);
			return new TokenRequest(job, publicKey);
		}

		static String encode(String key, String data)
		{
			var hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(key));
			var hash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
			return ToHex(hash);
		}

		public static string ToHex(byte[] bytes)
		{
			char[] c = new char[bytes.Length * 2];

			byte b;

			// Each byte becomes two characters, high nibble first. Values 10–15 add 0x57, so 10
			// becomes 'a'; for example, 0x3C becomes "3c".
			for(int bx = 0, cx = 0; bx < bytes.Length; ++bx, ++cx)
			{
				b = ((byte)(bytes[bx] >> 4));
				c[cx] = (char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30);

				b = ((byte)(bytes[bx] & 0x0F));
				c[++cx] = (char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30);
			}

			return new string(c);
		}

		public static byte[] hexToBytes(string hex)
		{
			// An odd-length string loses its final character.
			byte[] raw = new byte[hex.Length >> 1];
			for (int i = 0; i < hex.Length >> 1; ++i)
			{
				raw[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
			}

			return raw;
		}

		static int GetHexVal(char hex)
		{
			int val = hex;
			// Characters below ':' have 48 subtracted ('0' gives 0), and all others have 87
			// subtracted ('a' gives 10), so only lowercase letters map to 10–15.
			return val - (val < 58 ? 48 : 87);
		}

		static Dictionary<String, TokenRequest> cache = new Dictionary<string, TokenRequest>();

		public enum Result
		{
			Error,
			Ok
		}

		public class Expiration
		{
			readonly long millis;

			public Expiration(long expires)
			{
				millis = Utils.CurrentTimeMillis() + expires;
			}

			public long getTimeBeforeExpiration()
			{
				return millis - Utils.CurrentTimeMillis();
			}

			public bool isExpired()
			{
				return getTimeBeforeExpiration() < 0;
			}

			public bool nearExpiration()
			{
				// True within 60,000 ms of expiry, and also after expiry.
				return getTimeBeforeExpiration() < 60000;

			}

			public static Expiration byDeltaSeconds(int seconds)
			{
				return new Expiration(1000 * seconds);
			}


		}
	}
}
