// Game-server stand-in: not the real server; the game model behind pkgChallenge, pkgNotation and pkgStatistics
// (pro game records, match schedules, the players' games and their predictions), kept in the seeded tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, string>;

namespace Veltafen.Server
{
	/// <summary>
	/// Tables (see seed.json): notations (pro game records: MOVES "x,y;x,y;..." on the wire's -9..9 board, per-turn
	/// HINTS "x,y x,y;..." and CROWD "x,y,beginner,amateur,pro ...;..." = other players' predictions), nextChallenges,
	/// timeMatches and liveMatches (schedules on a record), challengeGames and studyGames (a player's game; seeded
	/// PREDICTS "turn:x,y;..."), predictions, saved (records a player owns). Seeded DAYS_AGO and START_OFFSET_SEC
	/// count from the server's start, so running matches run and recent rows stay recent.
	/// </summary>
	public partial class GameServer
	{
		readonly DateTime started = DateTime.Now;
		/// <summary>How far the server's clock runs ahead of real time: a test moves timed and live matches on by adding to it.</summary>
		public TimeSpan Ahead;
		/// <summary>The clock that timed and live matches and their corrections run on.</summary>
		DateTime Clock { get { return DateTime.Now + Ahead; } }
		readonly Dictionary<string, List<int[]>> moveCache = new Dictionary<string, List<int[]>>();

		static string S(long v) { return v.ToString(CultureInfo.InvariantCulture); }
		static string F1(double v) { return v.ToString("0.0", CultureInfo.InvariantCulture); }
		static string Date(DateTime d) { return d.ToString(DateFormat, CultureInfo.InvariantCulture); }
		static DateTime ParseDate(string s)
		{
			DateTime d;
			return DateTime.TryParseExact(s ?? "", DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : DateTime.MinValue;
		}
		static double Dbl(string s) { double d; return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0; }
		static int I(string[] a, int i) { return (int)Num(P(a, i)); }
		static int[] Pt(string s) { return s.Split(',').Select(v => (int)Num(v)).ToArray(); }
		static string[] Parts(string s, char c) { return (s ?? "").Split(new[] { c }, StringSplitOptions.RemoveEmptyEntries); }
		static string Colour(string s)
		{
			foreach (string c in new[] { "Black", "White", "Both" }) if (string.Equals(s, c, StringComparison.OrdinalIgnoreCase)) return c;
			return "Both";
		}
		static List<Row> Script(IEnumerable<int> turns, Func<int, int[]> move)
		{
			return turns.Select(t => { int[] m = move(t); return R("SCRIPT_SEQUENCE", S(t), "SCRIPT_X", S(m[0]), "SCRIPT_Y", S(m[1])); }).ToList();
		}
		static IEnumerable<int> Turns(int from, int to) { return Enumerable.Range(from, Math.Max(0, to - from + 1)); }

		/// <summary>Seeded DAYS_AGO becomes DATE; seeded predictions become rows of the predictions table and are judged.</summary>
		void PrepareGames()
		{
			foreach (List<Row> table in Tables.Values)
				foreach (Row r in table)
					if (r.ContainsKey("DAYS_AGO") && !r.ContainsKey("DATE")) r["DATE"] = Date(started.AddDays(-Num(r["DAYS_AGO"])));
			foreach (Row m in T("timeMatches").Concat(T("liveMatches")))
				if (NotationOf(m) != null && NotationOf(m)["MATCH_DATE"] == "") NotationOf(m)["MATCH_DATE"] = Date(StartOf(m));
			foreach (Row g in T("challengeGames").Concat(T("studyGames")))
			{
				bool study = g.ContainsKey("MATCH_NO");
				Row n = study ? Notation(g["MATCH_NO"]) : NotationOf(Source(g));
				if (study && g["CLOSED"] == "1") g["END_DATE"] = g["DATE"];
				if (!study) g["SYNCED_AT"] = S(started.Ticks);
				foreach (string item in Parts(g.GetValueOrDefault("PREDICTS"), ';'))
				{
					string[] tp = item.Split(':'), xy = tp[1].Split(',');
					AddPrediction(g["USER_CODE"], study, g["GAME_NO"], n, (int)Num(tp[0]), xy[0], xy[1], g["DATE"]);
				}
				g.Remove("PREDICTS");
				if (!study) Settle(g, false);
			}
		}

		#region records
		Row Notation(string no) { return T("notations").FirstOrDefault(n => n["MATCH_NO"] == no); }
		Row NotationOf(Row source) { return source == null ? null : Notation(source["NOTATION_NO"]); }

		List<int[]> Moves(Row n)
		{
			List<int[]> m;
			if (!moveCache.TryGetValue(n["MATCH_NO"], out m)) moveCache[n["MATCH_NO"]] = m = Parts(n["MOVES"], ';').Select(Pt).ToList();
			return m;
		}

		int LastTurn(Row n) { return Moves(n).Count; }

		/// <summary>The points a per-turn column (HINTS, CROWD) holds for a turn.</summary>
		static List<int[]> TurnPart(string column, int turn)
		{
			string[] turns = (column ?? "").Split(';');
			return turn >= 1 && turn <= turns.Length ? Parts(turns[turn - 1], ' ').Select(Pt).ToList() : new List<int[]>();
		}

		List<Row> Hints(Row n, int turn)
		{
			return TurnPart(n["HINTS"], turn).Select((h, i) => R("HINT_ORDINAL", S(i + 1), "HINT_X", S(h[0]), "HINT_Y", S(h[1]))).ToList();
		}

		/// <summary>The result in the words of the client's content.xml (word/pebbleblack|pebblewhite, word/gameresult/*),
		/// in MyConvert.ToMatchResult's shape, so that MyConvert.GetWinColor reads the winner back.</summary>
		static string ResultText(Row n)
		{
			string c = n["WIN_COLOR"];
			if (c != "Black" && c != "White") return "Draw";
			return n["WIN_PIECE"] == "10000" ? c + " resignation win" : c + " " + n["WIN_PIECE"] + " point win";
		}

		bool Owns(Row u, Row n) { return T("saved").Any(s => s["USER_CODE"] == u["USER_CODE"] && s["MATCH_NO"] == n["MATCH_NO"]); }
		void Save(Row u, Row n) { T("saved").Add(R("USER_CODE", u["USER_CODE"], "MATCH_NO", n["MATCH_NO"], "DATE", Now())); }
		int Owners(Row n) { return T("saved").Count(s => s["MATCH_NO"] == n["MATCH_NO"]); }

		/// <summary>Deducts the price (CHARGEX when the pebbles are too few), then does the purchase.</summary>
		List<Row> Pay(Row u, long price, Action bought)
		{
			long pebble = Num(u["PEBBLE"]);
			if (pebble < price) return Error(CHARGEX);
			u["PEBBLE"] = S(pebble - Math.Max(0, price));
			bought();
			return One("RESULT", "SUCCESS", "PEBBLE", u["PEBBLE"]);
		}
		#endregion

		#region schedules and challenge games
		/// <summary>The schedule a challenge game is played on: nextChallenges by ordinal, timeMatches or liveMatches by match.</summary>
		Row Source(Row g)
		{
			if (g["KIND"] == "next") return T("nextChallenges").FirstOrDefault(c => c["GAME_ORDINAL"] == g["REF"]);
			return T(g["KIND"] == "time" ? "timeMatches" : "liveMatches").FirstOrDefault(m => m["MATCH_NO"] == g["REF"]);
		}

		DateTime StartOf(Row m) { return started.AddSeconds(Num(m["START_OFFSET_SEC"])); }
		int Interval(Row m) { return Math.Max(1, (int)Num(m["INTERVAL_SEC"])); }
		DateTime EndOf(Row m) { return StartOf(m).AddSeconds(Interval(m) * (double)LastTurn(NotationOf(m))); }

		/// <summary>Moves of a timed or live match known now: move t becomes known at start + t * interval.</summary>
		int Known(Row m)
		{
			double moves = Math.Floor((Clock - StartOf(m)).TotalSeconds / Interval(m));
			return (int)Math.Max(0, Math.Min(LastTurn(NotationOf(m)), moves));
		}

		/// <summary>Moves the player may fetch: all of a next challenge, those known so far of a timed or live match.</summary>
		int KnownOf(Row g) { return g["KIND"] == "next" ? LastTurn(NotationOf(Source(g))) : Known(Source(g)); }

		/// <summary>A move as sent now: a live match's corrected move (FIX_TURN) is sent at its first, wrong point until
		/// FIX_AT moves are known.</summary>
		int[] MoveOf(Row g, int turn)
		{
			Row src = Source(g);
			if (g["KIND"] == "live" && turn == Num(src["FIX_TURN"]) && Known(src) < Num(src["FIX_AT"]))
				return new[] { (int)Num(src["WRONG_X"]), (int)Num(src["WRONG_Y"]) };
			return Moves(NotationOf(src))[turn - 1];
		}

		/// <summary>1 when a live match's move was corrected since the player last loaded its moves (StartChallengeLive,
		/// GetModifiedPebbleList), else 0.</summary>
		int Modified(Row g)
		{
			Row src = Source(g);
			if (g["KIND"] != "live" || Num(src["FIX_TURN"]) <= 0) return 0;
			DateTime fix = StartOf(src).AddSeconds(Interval(src) * (double)Num(src["FIX_AT"]));
			return fix.Ticks > Num(g["SYNCED_AT"]) && fix <= Clock ? 1 : 0;
		}

		/// <summary>Moves ready to fetch from the turn on; 0 = not known yet (wait); -1 = the game is over.</summary>
		int NextCount(Row g, int turn)
		{
			int known = KnownOf(g);
			if (turn <= known) return known - turn + 1;
			return turn > LastTurn(NotationOf(Source(g))) ? -1 : 0;
		}

		Row UserGame(Row u, string kind, string reference)
		{
			return T("challengeGames").FirstOrDefault(g => g["USER_CODE"] == u["USER_CODE"] && g["KIND"] == kind && g["REF"] == reference);
		}

		string NewGameNo()
		{
			return S(T("challengeGames").Concat(T("studyGames")).Select(g => Num(g["GAME_NO"])).DefaultIfEmpty(5000).Max() + 1);
		}

		Row NewGame(Row u, string kind, string reference, string information)
		{
			Row g = R("GAME_NO", NewGameNo(), "USER_CODE", u["USER_CODE"], "KIND", kind, "REF", reference, "PROGRESSED_TURN", "0",
				"PEBBLE_COLOR", "", "GAME_INFORMATION", information, "ENDED", "0", "DATE", Now(), "SYNCED_AT", S(Clock.Ticks));
			T("challengeGames").Add(g);
			return g;
		}

		/// <summary>The player's score columns for a game (zeros when there is none).</summary>
		Row Scored(Row g, params string[] kv)
		{
			Row r = R(kv);
			r["PREDICT_PERCENTAGE"] = g == null ? "0.0" : F1(Rate(Predictions(g["GAME_NO"])));
			r["RANK"] = g == null ? "0" : ChallengeRank(g);
			r["GET_GAME_POINT"] = g == null ? "0" : S(GamePoint(g["GAME_NO"]));
			return r;
		}

		long GamePoint(string gameNo) { return Predictions(gameNo).Sum(p => Num(p["POINT"])); }

		/// <summary>Rank by game points among the players of the same challenge (watchers left out).</summary>
		string ChallengeRank(Row g)
		{
			long mine = GamePoint(g["GAME_NO"]);
			return S(1 + T("challengeGames").Count(o => o != g && o["KIND"] == g["KIND"] && o["REF"] == g["REF"]
				&& o["GAME_INFORMATION"] != "3" && GamePoint(o["GAME_NO"]) > mine));
		}

		int Joined(string kind, string reference) { return T("challengeGames").Count(g => g["KIND"] == kind && g["REF"] == reference); }
		#endregion

		#region predictions
		IEnumerable<Row> Predictions(string gameNo) { return T("predictions").Where(p => p["GAME_NO"] == gameNo); }
		Row Prediction(string gameNo, int turn) { return Predictions(gameNo).FirstOrDefault(p => p["TURN"] == S(turn)); }

		/// <summary>Stores a prediction. A study prediction is judged at once; a challenge one by <see cref="Settle"/>.</summary>
		Row AddPrediction(string user, bool study, string gameNo, Row n, int turn, string x, string y, string date)
		{
			int[] pro = Moves(n)[turn - 1];
			bool hit = pro[0] == Num(x) && pro[1] == Num(y);
			Row p = R("USER_CODE", user, "GAME_NO", gameNo, "KIND", study ? "study" : "challenge", "NOTATION_NO", n["MATCH_NO"],
				"TURN", S(turn), "X", S(Num(x)), "Y", S(Num(y)), "DATE", date, "RESULT", study ? (hit ? "SUCCESS" : "FAILED") : "", "POINT", "0", "COMBO", "0");
			T("predictions").Add(p);
			return p;
		}

		/// <summary>Judges the game's open predictions whose move is known (a live move only once played; the others at
		/// once): a hit earns pointPerHit times its combo (hits in a row, up to maxCombo); the player's points,
		/// experience and level follow when credit is set.</summary>
		void Settle(Row g, bool credit = true)
		{
			int known = g["KIND"] == "live" ? KnownOf(g) : LastTurn(NotationOf(Source(g)));
			long perHit = Num(Setting("pointPerHit", "10")), maxCombo = Num(Setting("maxCombo", "5"));
			Row prev = null, u = UserByCode(g["USER_CODE"]);
			foreach (Row p in Predictions(g["GAME_NO"]).OrderBy(p => Num(p["TURN"])).ToList())
			{
				int turn = (int)Num(p["TURN"]);
				if (p["RESULT"] == "")
				{
					if (turn > known) break;
					int[] m = MoveOf(g, turn);
					bool hit = m[0] == Num(p["X"]) && m[1] == Num(p["Y"]);
					long combo = !hit ? 0 : prev != null && prev["RESULT"] == "SUCCESS" ? Num(prev["COMBO"]) + 1 : 1;
					p["RESULT"] = hit ? "SUCCESS" : "FAILED";
					p["COMBO"] = S(combo);
					p["POINT"] = S(perHit * Math.Min(combo, maxCombo));
					if (credit && u != null) Credit(u, hit, Math.Min(combo, maxCombo));
				}
				prev = p;
			}
		}

		/// <summary>Adds a judged prediction to the player: points, experience (a hit 4 x combo, a miss 1; 100 = next level).</summary>
		void Credit(Row u, bool hit, long combo)
		{
			u["POINT"] = S(Num(u["POINT"]) + (hit ? Num(Setting("pointPerHit", "10")) * combo : 0));
			double exp = Dbl(u["EXPERIENCE"]) + (hit ? 4 * combo : 1);
			string[] levels = Parts(Setting("levels", ""), '|');
			int i = Array.IndexOf(levels, u["USER_LEVEL"]);
			while (exp >= 100 && i >= 0 && i < levels.Length - 1) { exp -= 100; i++; }
			if (i >= 0) u["USER_LEVEL"] = levels[i];
			u["EXPERIENCE"] = F1(Math.Min(exp, 100));
		}

		/// <summary>Hit rate in percent of the judged predictions.</summary>
		static double Rate(IEnumerable<Row> predictions)
		{
			List<Row> judged = predictions.Where(p => p["RESULT"] != "").ToList();
			return judged.Count == 0 ? 0 : 100.0 * judged.Count(p => p["RESULT"] == "SUCCESS") / judged.Count;
		}

		/// <summary>0 beginner, 1 amateur, 2 pro, by the predictor's grade (content.xml class/*).</summary>
		int GradeClass(Row u)
		{
			List<string> levels = Parts(Setting("levels", ""), '|').ToList();
			int i = u == null ? -1 : levels.IndexOf(u["USER_GRADE"]);
			return i >= levels.IndexOf(Setting("proFrom", "1p")) ? 2 : i >= levels.IndexOf(Setting("amateurFrom", "1d")) ? 1 : 0;
		}

		/// <summary>Everyone's predictions for a record's turn (the seeded crowd plus every stored prediction), per point:
		/// x, y, beginners, amateurs, pros; the most predicted first.</summary>
		List<long[]> TurnStats(Row n, int turn)
		{
			List<long[]> stats = TurnPart(n["CROWD"], turn).Select(c => new long[] { c[0], c[1], c[2], c[3], c[4] }).ToList();
			foreach (Row p in T("predictions").Where(p => p["NOTATION_NO"] == n["MATCH_NO"] && p["TURN"] == S(turn)))
			{
				long x = Num(p["X"]), y = Num(p["Y"]);
				long[] s = stats.FirstOrDefault(a => a[0] == x && a[1] == y);
				if (s == null) stats.Add(s = new long[] { x, y, 0, 0, 0 });
				s[2 + GradeClass(UserByCode(p["USER_CODE"]))]++;
			}
			return stats.OrderByDescending(s => s[2] + s[3] + s[4]).ToList();
		}

		static double Pct(long part, long whole) { return whole == 0 ? 0 : 100.0 * part / whole; }

		/// <summary>The statistics rows of a turn, as many as the player's VIEW_STATISTICS_COUNT: PERCENTAGE_TOTAL is the
		/// point's share of all predictions, PERCENTAGE_BEGINNER/AMATEUR/PRO split the point's own predictions.</summary>
		List<Row> StatRows(Row u, Row n, int turn)
		{
			List<long[]> stats = TurnStats(n, turn);
			long total = stats.Sum(s => s[2] + s[3] + s[4]), cap = Num(u["VIEW_STATISTICS_COUNT"]);
			return stats.Take(cap > 0 ? (int)cap : stats.Count).Select((s, i) =>
			{
				long c = s[2] + s[3] + s[4];
				return R("STATISTICS_ORDINAL", S(i + 1), "STATISTICS_X", S(s[0]), "STATISTICS_Y", S(s[1]), "STATISTICS_COUNT", S(c),
					"STATISTICS_BEGINNER", S(s[2]), "STATISTICS_AMATEUR", S(s[3]), "STATISTICS_PRO", S(s[4]), "PERCENTAGE_TOTAL", F1(Pct(c, total)),
					"PERCENTAGE_BEGINNER", F1(Pct(s[2], c)), "PERCENTAGE_AMATEUR", F1(Pct(s[3], c)), "PERCENTAGE_PRO", F1(Pct(s[4], c)));
			}).ToList();
		}

		long WinnerCount(Row n, int turn, int[] move)
		{
			return TurnStats(n, turn).Where(s => s[0] == move[0] && s[1] == move[1]).Sum(s => s[2] + s[3] + s[4]);
		}

		/// <summary>Everyone's hit rate on a record: the crowd's predictions on every turn plus the judged stored ones.</summary>
		string TotalPercent(Row n)
		{
			List<int[]> moves = Moves(n);
			long hits = 0, all = 0;
			for (int t = 1; t <= moves.Count; t++)
				foreach (int[] c in TurnPart(n["CROWD"], t))
				{
					all += c[2] + c[3] + c[4];
					if (c[0] == moves[t - 1][0] && c[1] == moves[t - 1][1]) hits += c[2] + c[3] + c[4];
				}
			List<Row> judged = T("predictions").Where(p => p["NOTATION_NO"] == n["MATCH_NO"] && p["RESULT"] != "").ToList();
			return F1(Pct(hits + judged.Count(p => p["RESULT"] == "SUCCESS"), all + judged.Count));
		}
		#endregion
	}
}
