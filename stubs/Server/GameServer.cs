// Game-server stand-in: not the real server; a small HTTP server answering the client's procedures from in-memory tables seeded from seed.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using Row = System.Collections.Generic.Dictionary<string, string>;

namespace Veltafen.Server
{
	/// <summary>
	/// Listens on http://127.0.0.1:PORT/. POST /service and /secure take {"id","proc","params"} and answer
	/// a JSON array of rows (string columns); an error is one row {"ERROR_CODE":"n"}. All data lives in
	/// <see cref="Tables"/> (users, posts, characters, notices, players, orders, ...), guarded by <see cref="Sync"/>.
	/// pkgUser is here; pkgChallenge, pkgNotation and pkgStatistics are in the other GameServer.*.cs files.
	/// </summary>
	public partial class GameServer
	{
		public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
		const int VERSIONX = 1, USERCODEX = 2, SESSIONX = 3, NICKOVERLAP = 4, ALREADYMATCH = 5, EMAILOVERLAP = 6,
			PWDX = 7, CHARGEX = 8, DISABLE = 9, EMAILX = 10;
		static readonly string[] UserColumns = { "USER_CODE", "USER_NAME", "PEBBLE", "POINT", "USER_LEVEL", "EXPERIENCE",
			"USER_GRADE", "UC_CHNO", "VIEW_STATISTICS_COUNT", "GCM_FLAG", "QUERY_INTERVAL" };
		static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public readonly object Sync = new object();
		public readonly Dictionary<string, List<Row>> Tables = new Dictionary<string, List<Row>>();
		public readonly Row Settings = new Row();
		public readonly Row Texts = new Row();
		readonly Dictionary<int, string> sessions = new Dictionary<int, string>();   // session -> user code
		long nextUserCode;   // the next new user's code: above every code handed out so far, dropped users' too
		readonly Dictionary<string, int> emailRequests = new Dictionary<string, int>(); // "code|date" -> count
		readonly Dictionary<string, Func<string[], List<Row>>> procs;
		readonly Random random = new Random();
		readonly HttpListener listener = new HttpListener();
		Thread loop;

		/// <summary>While set, every request is answered 503, as by a server that is out of reach: a test takes the network away and back.</summary>
		public volatile bool Down;

		public int Port { get; private set; }
		public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

		public GameServer(int port)
		{
			Port = port;
			string seedPath = Path.Combine(Path.GetDirectoryName(typeof(GameServer).Assembly.Location) ?? AppContext.BaseDirectory, "seed.json");
			LoadSeed(File.ReadAllText(seedPath));
			procs = UserProcedures();
			foreach (var kv in ChallengeProcedures().Concat(NotationProcedures()).Concat(StatisticsProcedures())) procs[kv.Key] = kv.Value;
			listener.Prefixes.Add(BaseUrl);
		}

		public void Start()
		{
			listener.Start();
			loop = new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					try { ctx = listener.GetContext(); } catch (Exception) { break; }
					ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
				}
			}) { IsBackground = true, Name = "GameServer" };
			loop.Start();
		}

		public void Stop()
		{
			try { listener.Stop(); listener.Close(); } catch (Exception) { }
			if (loop != null) loop.Join(2000);
		}

		#region seed and tables
		void LoadSeed(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				JsonElement root = doc.RootElement, e;
				if (root.TryGetProperty("settings", out e)) foreach (JsonProperty p in e.EnumerateObject()) Settings[p.Name] = Str(p.Value);
				if (root.TryGetProperty("texts", out e)) foreach (JsonProperty p in e.EnumerateObject()) Texts[p.Name] = Str(p.Value);
				if (root.TryGetProperty("tables", out e))
					foreach (JsonProperty t in e.EnumerateObject())
						Tables[t.Name] = t.Value.EnumerateArray().Select(r => r.EnumerateObject().ToDictionary(c => c.Name, c => Str(c.Value))).ToList();
			}
			foreach (string name in new[] { "users", "posts", "characters", "notices", "players", "orders", "categories", "championships",
				"saved", "nextChallenges", "timeMatches", "liveMatches", "challengeGames", "studyGames", "notations", "predictions" })
				if (!Tables.ContainsKey(name)) Tables[name] = new List<Row>();
			nextUserCode = T("users").Select(u => Num(u["USER_CODE"])).DefaultIfEmpty(100000).Max() + 1;
			PrepareGames();
		}

		static string Str(JsonElement v)
		{
			return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? "" : v.GetRawText();
		}

		List<Row> T(string name) { return Tables[name]; }
		string Setting(string key, string fallback) { string v; return Settings.TryGetValue(key, out v) ? v : fallback; }
		static long Num(string s) { long n; return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : 0; }
		static string Now() { return DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture); }
		static List<string> SplitList(string s) { return (s ?? "").Split(';').Select(x => x.Trim()).Where(x => x.Length > 0).ToList(); }

		Row UserByCode(string code) { return T("users").FirstOrDefault(u => u["USER_CODE"] == code); }
		Row UserByEmail(string email)
		{
			return string.IsNullOrEmpty(email) ? null
				: T("users").FirstOrDefault(u => string.Equals(u.GetValueOrDefault("EMAIL"), email.Trim(), StringComparison.OrdinalIgnoreCase));
		}
		Row UserBySession(string s)
		{
			int n; string code;
			return int.TryParse(s, out n) && sessions.TryGetValue(n, out code) ? UserByCode(code) : null;
		}

		/// <summary>Hands out a new session for the user; the user's older session ends (logged in elsewhere).</summary>
		int NewSession(Row user)
		{
			foreach (int old in sessions.Where(kv => kv.Value == user["USER_CODE"]).Select(kv => kv.Key).ToList()) sessions.Remove(old);
			int s;
			do s = random.Next(100000, int.MaxValue); while (sessions.ContainsKey(s));
			sessions[s] = user["USER_CODE"];
			return s;
		}

		List<Row> UserReply(Row user)
		{
			Row r = UserColumns.ToDictionary(c => c, c => user.GetValueOrDefault(c) ?? "");
			r["SESSION_NO"] = NewSession(user).ToString(CultureInfo.InvariantCulture);
			return One(r);
		}

		static Row R(params string[] kv)
		{
			var r = new Row();
			for (int i = 0; i + 1 < kv.Length; i += 2) r[kv[i]] = kv[i + 1];
			return r;
		}
		static List<Row> One(Row r) { return new List<Row> { r }; }
		static List<Row> One(params string[] kv) { return One(R(kv)); }
		static List<Row> Error(int code) { return One("ERROR_CODE", code.ToString(CultureInfo.InvariantCulture)); }
		static List<Row> Result(bool ok) { return One("RESULT", ok ? "SUCCESS" : "FAILED"); }
		static string P(string[] a, int i) { return a != null && i < a.Length ? a[i] ?? "" : ""; }
		#endregion

		#region procedures
		/// <summary>A procedure whose first parameter is the session; unknown session gives SESSIONX.</summary>
		Func<string[], List<Row>> WithUser(Func<Row, string[], List<Row>> f)
		{
			return a => { Row u = UserBySession(P(a, 0)); return u == null ? Error(SESSIONX) : f(u, a); };
		}

		Dictionary<string, Func<string[], List<Row>>> UserProcedures()
		{
			var p = new Dictionary<string, Func<string[], List<Row>>>();
			p["pkgUser.GetPlayerList"] = a => T("players").Select(x => R("PLAYER_LIST", x["NAME"])).ToList();
			p["pkgUser.ConfirmEMail"] = a => Result(P(a, 0).Trim().Length > 0 && UserByEmail(P(a, 0)) == null);
			p["pkgUser.ConfirmName"] = a => Result(P(a, 0).Trim().Length > 0 && !T("users").Any(u => u["USER_NAME"] == P(a, 0).Trim()));
			p["pkgUser.CreateUser"] = CreateUser;
			p["pkgUser.LogIn"] = a =>
			{
				// userCode, ip, serverVersion, clientVersion, gcmId
				Row u = UserByCode(P(a, 0));
				if (u == null) return Error(USERCODEX);
				u["GCM_ID"] = P(a, 4);
				return UserReply(u);
			};
			p["pkgUser.LogOut"] = WithUser((u, a) => { sessions.Remove(int.Parse(P(a, 0))); return Result(true); });
			p["pkgUser.DropOut"] = WithUser((u, a) =>
			{
				string code = u["USER_CODE"];
				T("users").Remove(u);
				T("posts").RemoveAll(x => x.GetValueOrDefault("USER_CODE") == code);
				foreach (int s in sessions.Where(kv => kv.Value == code).Select(kv => kv.Key).ToList()) sessions.Remove(s);
				return Result(true);
			});
			p["pkgUser.MoveUserAccount"] = a =>
			{
				// email, password, ip, serverVersion, appVersion, gcmId
				Row u = UserByEmail(P(a, 0));
				if (u == null) return Error(EMAILX);
				if (string.IsNullOrEmpty(u.GetValueOrDefault("PASSWORD")) || u["PASSWORD"] != P(a, 1)) return Error(PWDX);
				u["GCM_ID"] = P(a, 5);
				return UserReply(u);
			};
			p["pkgUser.GetEMail"] = WithUser((u, a) => One("USER_EMAIL", u.GetValueOrDefault("EMAIL") ?? "",
				"US_EMAILCONFIRM", string.IsNullOrEmpty(u.GetValueOrDefault("EMAIL")) ? "0" : u.GetValueOrDefault("EMAIL_CONFIRM") ?? "1"));
			p["pkgUser.RegisterEMail"] = WithUser((u, a) =>
			{
				string email = P(a, 1).Trim(), pwd = P(a, 2);
				if (email.Length == 0 || pwd.Length == 0) return Result(false);
				Row other = UserByEmail(email);
				if (other != null && other != u) return Error(EMAILOVERLAP);
				if (!string.Equals(u.GetValueOrDefault("EMAIL"), email, StringComparison.OrdinalIgnoreCase)) { u["EMAIL"] = email; u["EMAIL_CONFIRM"] = "1"; }
				u["PASSWORD"] = pwd;
				return Result(true);
			});
			p["pkgUser.GetFavoritePlayerList"] = WithUser((u, a) => SplitList(u.GetValueOrDefault("FAVORITES")).Select(x => R("PLAYER_LIST", x)).ToList());
			p["pkgUser.ChangeGrade"] = WithUser((u, a) => { u["USER_GRADE"] = P(a, 1); return One("USER_GRADE", u["USER_GRADE"]); });
			p["pkgUser.ChangeFavoritePlayerList"] = WithUser((u, a) =>
			{
				List<string> names = SplitList(P(a, 1));
				u["FAVORITES"] = string.Join(";", names);
				return names.Select(x => R("PLAYER_LIST", x)).ToList();
			});
			p["pkgUser.ChangeViewStatisticsCount"] = WithUser((u, a) =>
			{
				long n = Num(P(a, 1));
				if (n >= 0) u["VIEW_STATISTICS_COUNT"] = n.ToString(CultureInfo.InvariantCulture);
				return One("VIEW_STATISTICS_COUNT", u["VIEW_STATISTICS_COUNT"]);
			});
			p["pkgUser.ChangeGCMFlag"] = WithUser((u, a) =>
			{
				bool on = P(a, 1) == "1";
				u["GCM_FLAG"] = on ? "1" : "0";
				return Result(true);
			});
			p["pkgUser.GetUserInformation"] = WithUser((u, a) => One("PEBBLE", u["PEBBLE"], "POINT", u["POINT"], "USER_LEVEL", u["USER_LEVEL"], "EXPERIENCE", u["EXPERIENCE"]));
			p["pkgUser.GetPostCount"] = WithUser((u, a) => One("POST_COUNT", Posts(u).Count().ToString(CultureInfo.InvariantCulture)));
			p["pkgUser.GetPostList"] = WithUser((u, a) => Posts(u).Select(x => R("POST_NO", x["POST_NO"],
				"POST_START_DATE_TIME", x["POST_START_DATE_TIME"], "POST_END_DATE_TIME", x["POST_END_DATE_TIME"],
				"POST_TITLE", x["POST_TITLE"], "POST_CONTENTS", x["POST_CONTENTS"], "POST_PEBBLE_COUNT", x["POST_PEBBLE_COUNT"])).ToList());
			p["pkgUser.ConfirmPost"] = WithUser((u, a) =>
			{
				Row post = Posts(u).FirstOrDefault(x => x["POST_NO"] == P(a, 1));
				if (post == null) return Result(false);
				u["PEBBLE"] = (Num(u["PEBBLE"]) + Num(post["POST_PEBBLE_COUNT"])).ToString(CultureInfo.InvariantCulture);
				T("posts").Remove(post);
				return Result(true);
			});
			// Licence check: the stand-in always refuses.
			p["pkgUser.CheckAppInfo"] = a => Result(false);
			p["pkgUser.PurchaseUserOrder"] = WithUser((u, a) =>
			{
				// Records the order; the purchase itself is then refused by /purchase.
				string order = P(a, 1).Trim();
				if (order.Length == 0 || T("orders").Any(o => o["ORDER_ID"] == order)) return Result(false);
				T("orders").Add(R("ORDER_ID", order, "USER_CODE", u["USER_CODE"]));
				return Result(true);
			});
			p["pkgUser.GetCharacterList"] = WithUser((u, a) => T("characters").Select(c => R("CHARACTER_NO", c["CHARACTER_NO"],
				"PEBBLE_COUNT", Owns(u, c["CHARACTER_NO"]) ? "0" : c["PRICE"])).ToList());
			p["pkgUser.SelectCharacter"] = WithUser(SelectCharacter);
			p["pkgUser.GetNoticeList"] = WithUser((u, a) => T("notices").Select(n => R("NOTICE_NO", n["NOTICE_NO"], "FILE_NAME", n["FILE_NAME"], "LINK", n["LINK"])).ToList());
			return p;
		}

		IEnumerable<Row> Posts(Row u) { return T("posts").Where(x => x.GetValueOrDefault("USER_CODE") == u["USER_CODE"]); }

		bool Owns(Row u, string characterNo)
		{
			Row c = T("characters").FirstOrDefault(x => x["CHARACTER_NO"] == characterNo);
			return (c != null && Num(c["PRICE"]) <= 0) || SplitList(u.GetValueOrDefault("OWNED_CHARACTERS")).Contains(characterNo);
		}

		List<Row> CreateUser(string[] a)
		{
			// 9 values (Join): email, password, name, grade, favourites, inviter, ip, serverVersion, gcmId.
			// 5 values (Join2): name, ip, serverVersion, clientVersion, gcmId.
			bool full = a != null && a.Length >= 9;
			string email = full ? P(a, 0).Trim() : "", name = (full ? P(a, 2) : P(a, 0)).Trim();
			if (name.Length == 0 || T("users").Any(u => u["USER_NAME"] == name)) return Error(NICKOVERLAP);
			if (email.Length > 0 && UserByEmail(email) != null) return Error(EMAILOVERLAP);
			long code = nextUserCode++;
			Row user = R("USER_CODE", code.ToString(CultureInfo.InvariantCulture), "USER_NAME", name,
				"PEBBLE", Setting("newUserPebble", "100"), "POINT", "0",
				"USER_LEVEL", Setting("defaultLevel", ""), "EXPERIENCE", "0",
				"USER_GRADE", full && P(a, 3).Length > 0 ? P(a, 3) : Setting("defaultGrade", ""),
				"UC_CHNO", Setting("defaultCharacter", "1"), "VIEW_STATISTICS_COUNT", Setting("viewStatisticsCount", "10"),
				"GCM_FLAG", "1", "QUERY_INTERVAL", Setting("queryInterval", "5"),
				"EMAIL", email, "EMAIL_CONFIRM", email.Length > 0 ? "1" : "0", "PASSWORD", full ? P(a, 1) : "",
				"FAVORITES", full ? string.Join(";", SplitList(P(a, 4))) : "",
				"OWNED_CHARACTERS", Setting("defaultCharacter", "1"), "GCM_ID", full ? P(a, 8) : P(a, 4));
			T("users").Add(user);
			return UserReply(user);
		}

		List<Row> SelectCharacter(Row u, string[] a)
		{
			string no = P(a, 1);
			Row c = T("characters").FirstOrDefault(x => x["CHARACTER_NO"] == no);
			if (c == null) return One("RESULT", "FAILED", "PEBBLE", u["PEBBLE"]);
			if (!Owns(u, no))
			{
				long pebble = Num(u["PEBBLE"]), price = Num(c["PRICE"]);
				if (pebble < price) return Error(CHARGEX);
				u["PEBBLE"] = (pebble - price).ToString(CultureInfo.InvariantCulture);
				u["OWNED_CHARACTERS"] = string.Join(";", SplitList(u.GetValueOrDefault("OWNED_CHARACTERS")).Concat(new[] { no }));
			}
			u["UC_CHNO"] = no;
			return One("RESULT", "SUCCESS", "PEBBLE", u["PEBBLE"]);
		}
		#endregion

		#region HTTP
		void Handle(HttpListenerContext ctx)
		{
			try
			{
				if (Down) { Reply(ctx, 503, "text/plain", "down"); return; }
				HttpListenerRequest req = ctx.Request;
				string path = req.Url.AbsolutePath, method = req.HttpMethod;
				string text;
				if (method == "POST" && (path == "/service" || path == "/secure"))
					Procedure(ctx, ReadBody(req));
				else if (method == "GET" && path.Length > 1 && Texts.TryGetValue(path.Substring(1), out text))
					Reply(ctx, 200, "text/plain; charset=utf-8", text);
				else if (method == "GET" && path.StartsWith("/notice/") && path.Length > "/notice/".Length)
					Reply(ctx, 200, "image/png", new byte[0]);
				else if (method == "POST" && path == "/emailconfirm")
					Reply(ctx, 200, "text/plain", EmailConfirm(ReadBody(req)));
				else if (method == "GET" && path == "/getip")
					Reply(ctx, 200, "text/plain", req.RemoteEndPoint.Address.ToString());
				else if (method == "POST" && (path == "/purchase" || path == "/purchaseios"))
				{
					ReadBody(req);
					Reply(ctx, 200, "text/plain", "FAILED"); // billing verification always refuses (unpaid)
				}
				else
					Reply(ctx, 404, "text/plain", "not found");
			}
			catch (Exception e)
			{
				try { Reply(ctx, 500, "text/plain", e.Message); } catch (Exception) { }
			}
		}

		void Procedure(HttpListenerContext ctx, string body)
		{
			string id, proc;
			string[] args;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(body))
				{
					JsonElement root = doc.RootElement, ps;
					id = root.GetProperty("id").GetString();
					proc = root.GetProperty("proc").GetString();
					args = root.TryGetProperty("params", out ps) && ps.ValueKind == JsonValueKind.Array
						? ps.EnumerateArray().Select(Str).ToArray() : new string[0];
				}
			}
			catch (Exception) { Reply(ctx, 400, "text/plain", "bad request"); return; }

			Func<string[], List<Row>> f;
			if (!procs.TryGetValue(id + "." + proc, out f)) { Reply(ctx, 404, "text/plain", "unknown procedure " + id + "." + proc); return; }
			List<Row> rows;
			lock (Sync) rows = f(args);
			Reply(ctx, 200, "application/json; charset=utf-8", JsonSerializer.Serialize(rows, JsonOut));
		}

		/// <summary>Body a JSON object {"email":..,"username":..,"usercode":..} or form fields; a body that is neither names no user.
		/// Marks the address as waiting for confirmation; SUCCESS|requests-made-today, or FULL when today's requests are used up.</summary>
		string EmailConfirm(string body)
		{
			var f = new Row();
			if (body.TrimStart().StartsWith("{"))
				try { foreach (JsonProperty p in JsonDocument.Parse(body).RootElement.EnumerateObject()) f[p.Name.ToLowerInvariant()] = Str(p.Value); }
				catch (JsonException) { }
			else
				foreach (string kv in body.Split('&'))
				{
					int i = kv.IndexOf('=');
					if (i > 0) f[WebUtility.UrlDecode(kv.Substring(0, i)).ToLowerInvariant()] = WebUtility.UrlDecode(kv.Substring(i + 1));
				}
			string email = f.GetValueOrDefault("email", "").Trim(), code = f.GetValueOrDefault("usercode", "");
			lock (Sync)
			{
				Row u = UserByCode(code);
				if (u == null || email.Length == 0) return "FAILED";
				Row other = UserByEmail(email);
				if (other != null && other != u) return "OVERLAP";
				int limit = (int)Num(Setting("emailRequestsPerDay", "3")), used;
				string key = code + "|" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				emailRequests.TryGetValue(key, out used);
				if (used >= limit) return "FULL";
				emailRequests[key] = ++used;
				if (!string.Equals(u.GetValueOrDefault("EMAIL"), email, StringComparison.OrdinalIgnoreCase) || u.GetValueOrDefault("EMAIL_CONFIRM") != "2")
				{
					u["EMAIL"] = email;
					u["EMAIL_CONFIRM"] = "1";
				}
				return "SUCCESS|" + used.ToString(CultureInfo.InvariantCulture);
			}
		}

		static string ReadBody(HttpListenerRequest req)
		{
			using (var reader = new StreamReader(req.InputStream, req.ContentEncoding ?? Encoding.UTF8)) return reader.ReadToEnd();
		}

		static void Reply(HttpListenerContext ctx, int status, string type, string text)
		{
			Reply(ctx, status, type, Encoding.UTF8.GetBytes(text));
		}

		static void Reply(HttpListenerContext ctx, int status, string type, byte[] data)
		{
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = type;
			ctx.Response.ContentLength64 = data.Length;
			ctx.Response.OutputStream.Write(data, 0, data.Length);
			ctx.Response.Close();
		}
		#endregion
	}
}
