// Game-server stand-in: not the real server; the pkgNotation procedures (NotationAccess: categories, paged record
// lists, saving and downloading records, studying a saved record) and pkgStatistics (StatisticsAccess: rankings).
using System;
using System.Collections.Generic;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, string>;

namespace Veltafen.Server
{
	public partial class GameServer
	{
		/// <summary>One page (1-based) of a list; pageSize rows per page.</summary>
		List<T> Page<T>(IEnumerable<T> items, string page)
		{
			int size = (int)Math.Max(1, Num(Setting("pageSize", "10")));
			return items.Skip((int)(Math.Max(1, Num(page)) - 1) * size).Take(size).ToList();
		}

		/// <summary>Records in the study lists (those with a category), newest first.</summary>
		IEnumerable<Row> Listed() { return T("notations").Where(n => n["CATEGORY_NO"] != "").OrderByDescending(n => n["MATCH_DATE"]); }

		Row RecordRow(Row u, Row n)
		{
			return R("MATCH_NO", n["MATCH_NO"], "MATCH_DATE", n["MATCH_DATE"], "MATCH_TITLE", n["MATCH_TITLE"], "MATCH_PLACE", n["MATCH_PLACE"],
				"BLACK_PLAYER", n["BLACK_PLAYER"], "WHITE_PLAYER", n["WHITE_PLAYER"], "WIN_COLOR", n["WIN_COLOR"], "LAST_TURN", S(LastTurn(n)),
				"WIN_PIECE", n["WIN_PIECE"], "JOIN_USER_COUNT", S(Owners(n)), "SAVED_MATCH", Owns(u, n) ? "1" : "0", "PURCHASE_PEBBLE", n["PURCHASE_PEBBLE"]);
		}

		Func<string[], List<Row>> RecordList(Func<string, Row, bool> match)
		{
			return WithUser((u, a) => Page(Listed().Where(n => match(P(a, 1), n)), P(a, 2)).Select(n => RecordRow(u, n)).ToList());
		}

		/// <summary>A procedure on a saved record the caller owns (parameter 1 = match number); else CHARGEX.</summary>
		Func<string[], List<Row>> WithOwned(Func<Row, Row, string[], List<Row>> f)
		{
			return WithUser((u, a) => { Row n = Notation(P(a, 1)); return n == null ? Error(DISABLE) : !Owns(u, n) ? Error(CHARGEX) : f(u, n, a); });
		}

		/// <summary>A procedure on one of the caller's study rounds (parameter 1 = game number).</summary>
		Func<string[], List<Row>> WithRound(Func<Row, Row, Row, string[], List<Row>> f)
		{
			return WithUser((u, a) =>
			{
				Row r = T("studyGames").FirstOrDefault(x => x["GAME_NO"] == P(a, 1) && x["USER_CODE"] == u["USER_CODE"]);
				return r == null ? Error(DISABLE) : f(u, r, Notation(r["MATCH_NO"]), a);
			});
		}

		/// <summary>The open study round of a saved record (one round = one study from move 1; EndGame closes it).</summary>
		Row OpenRound(Row u, Row n)
		{
			Row r = T("studyGames").FirstOrDefault(x => x["USER_CODE"] == u["USER_CODE"] && x["MATCH_NO"] == n["MATCH_NO"] && x["CLOSED"] != "1");
			if (r == null)
				T("studyGames").Add(r = R("GAME_NO", NewGameNo(), "USER_CODE", u["USER_CODE"], "MATCH_NO", n["MATCH_NO"], "PEBBLE_COLOR", "",
					"PROGRESSED_TURN", "0", "CLOSED", "0", "DATE", Now()));
			return r;
		}

		double RoundRate(Row r) { return Rate(Predictions(r["GAME_NO"])); }

		/// <summary>Rank by hit rate among every player's studied rounds of the record.</summary>
		string RoundRank(Row r)
		{
			double mine = RoundRate(r);
			return S(1 + T("studyGames").Count(o => o != r && o["MATCH_NO"] == r["MATCH_NO"] && Predictions(o["GAME_NO"]).Any() && RoundRate(o) > mine));
		}

		Dictionary<string, Func<string[], List<Row>>> NotationProcedures()
		{
			var p = new Dictionary<string, Func<string[], List<Row>>>();
			p["pkgNotation.GetCategoryList"] = WithUser((u, a) => T("categories").Select(c =>
				R("CATEGORY_KIND", c["CATEGORY_KIND"], "CATEGORY_NO", c["CATEGORY_NO"], "CATEGORY_LIST", c["CATEGORY_LIST"])).ToList());
			p["pkgNotation.GetPlayerList"] = WithUser((u, a) =>
				Page(T("players").Where(x => x.GetValueOrDefault("CATEGORY_NO") == P(a, 1)), P(a, 2)).Select(x => R("PL_NAME", x["NAME"])).ToList());
			p["pkgNotation.GetChampionshipList"] = WithUser((u, a) =>
				T("championships").Where(c => c["CATEGORY_NO"] == P(a, 1)).Select(c => R("CHAMPIONSHIP_LIST", c["NAME"])).ToList());
			p["pkgNotation.GetScriptList"] = RecordList((no, n) => n["CATEGORY_NO"] == no);
			p["pkgNotation.GetPlayerScriptList"] = RecordList((name, n) => n["BLACK_PLAYER"] == name || n["WHITE_PLAYER"] == name);
			p["pkgNotation.GetChampionshipScriptList"] = RecordList((name, n) => n["CHAMPIONSHIP"] == name);
			p["pkgNotation.SearchNotationList"] = RecordList((word, n) => word.Trim().Length > 0
				&& new[] { "MATCH_TITLE", "MATCH_PLACE", "BLACK_PLAYER", "WHITE_PLAYER", "CHAMPIONSHIP" }
					.Any(c => n[c].IndexOf(word.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
			p["pkgNotation.SaveScript"] = WithUser((u, a) =>
			{
				Row n = Notation(P(a, 1));
				if (n == null) return Error(DISABLE);
				return Owns(u, n) ? Error(ALREADYMATCH) : Pay(u, Num(n["PURCHASE_PEBBLE"]), () => Save(u, n));
			});
			p["pkgNotation.GetSavedMatchNoList"] = WithUser((u, a) =>
				T("saved").Where(s => s["USER_CODE"] == u["USER_CODE"]).Select(s => R("MATCH_NO", s["MATCH_NO"])).ToList());
			p["pkgNotation.GetSavedList"] = WithUser((u, a) => Page(T("saved").Where(s => s["USER_CODE"] == u["USER_CODE"])
				.OrderByDescending(s => s["DATE"]).Select(s => Notation(s["MATCH_NO"])).Where(n => n != null), P(a, 1)).Select(n =>
			{
				Row r = RecordRow(u, n);
				r.Remove("SAVED_MATCH");
				r.Remove("PURCHASE_PEBBLE");
				List<Row> rounds = T("studyGames").Where(x => x["USER_CODE"] == u["USER_CODE"] && x["MATCH_NO"] == n["MATCH_NO"]).ToList();
				r["PROGRESSED_TURN"] = rounds.Where(x => x["CLOSED"] != "1").Select(x => x["PROGRESSED_TURN"]).FirstOrDefault() ?? "0";
				r["COMPLETION_COUNT"] = S(rounds.Count(x => x["CLOSED"] == "1"));
				return r;
			}).ToList());
			p["pkgNotation.DownloadMatch"] = WithOwned((u, n, a) => One("MATCH_DATE", n["MATCH_DATE"], "MATCH_TITLE", n["MATCH_TITLE"],
				"MATCH_PLACE", n["MATCH_PLACE"], "BLACK_PLAYER", n["BLACK_PLAYER"], "WHITE_PLAYER", n["WHITE_PLAYER"], "LAST_TURN", S(LastTurn(n)),
				"RESULT", ResultText(n)));
			p["pkgNotation.DownloadScript"] = WithOwned((u, n, a) => Script(Turns(1, LastTurn(n)), t => Moves(n)[t - 1]));
			p["pkgNotation.GetSavedGame"] = WithOwned((u, n, a) =>
			{
				Row r = OpenRound(u, n);
				return One("GAME_NO", r["GAME_NO"], "GAME_DATE", r["DATE"], "MATCH_TITLE", n["MATCH_TITLE"], "MATCH_DATE", n["MATCH_DATE"],
					"BLACK_PLAYER", n["BLACK_PLAYER"], "WHITE_PLAYER", n["WHITE_PLAYER"], "JOIN_USER_COUNT", S(Owners(n)),
					"PEBBLE_COLOR", r["PEBBLE_COLOR"], "PROGRESSED_TURN", r["PROGRESSED_TURN"], "PREDICT_PERCENTAGE", F1(RoundRate(r)),
					"RANK", RoundRank(r), "WHOLE_TURN", S(LastTurn(n)));
			});
			p["pkgNotation.GetProgressedScript"] = WithRound((u, r, n, a) =>
			{
				// gameNo, colour: the colour is taken while the round has not started; then the moves fetched so far.
				if (Num(r["PROGRESSED_TURN"]) == 0) r["PEBBLE_COLOR"] = Colour(P(a, 2));
				return Script(Turns(1, (int)Num(r["PROGRESSED_TURN"])), t => Moves(n)[t - 1]);
			});
			p["pkgNotation.GetHint"] = WithRound((u, r, n, a) => Hints(n, I(a, 2)));
			p["pkgNotation.PredictPebble"] = WithRound((u, r, n, a) =>
			{
				// gameNo, turn, x, y: a turn not fetched yet is predicted once; the reply is the turn's statistics.
				int turn = I(a, 2);
				if (turn < 1 || turn > LastTurn(n)) return Error(DISABLE);
				if (turn > Num(r["PROGRESSED_TURN"]) && Prediction(r["GAME_NO"], turn) == null)
					AddPrediction(u["USER_CODE"], true, r["GAME_NO"], n, turn, P(a, 3), P(a, 4), Now());
				return StatRows(u, n, turn);
			});
			p["pkgNotation.GetPebble"] = WithRound((u, r, n, a) =>
			{
				int turn = I(a, 2);
				if (turn < 1 || turn > LastTurn(n)) return Error(DISABLE);
				if (Num(r["PROGRESSED_TURN"]) < turn) r["PROGRESSED_TURN"] = S(turn);
				int[] move = Moves(n)[turn - 1];
				Row pr = Prediction(r["GAME_NO"], turn);
				return One("RESULT", pr != null && pr["RESULT"] == "SUCCESS" ? "SUCCESS" : "FAILED", "SCRIPT_X", S(move[0]), "SCRIPT_Y", S(move[1]),
					"PREDICT_PERCENTAGE", F1(RoundRate(r)), "RANK", RoundRank(r), "WINNER_COUNT", S(WinnerCount(n, turn, move)));
			});
			p["pkgNotation.EndGame"] = WithRound((u, r, n, a) =>
			{
				if (r["CLOSED"] != "1") { r["CLOSED"] = "1"; r["END_DATE"] = Now(); }
				return One("MATCH_TITLE", n["MATCH_TITLE"], "BLACK_PLAYER", n["BLACK_PLAYER"], "WHITE_PLAYER", n["WHITE_PLAYER"],
					"RESULT", ResultText(n), "PREDICT_PERCENTAGE", F1(RoundRate(r)), "RANK", RoundRank(r));
			});
			p["pkgNotation.GetPredictStatistics"] = WithUser((u, a) =>
			{
				// matchNo: one row per finished study round of the record, oldest first.
				Row n = Notation(P(a, 1));
				if (n == null) return Error(DISABLE);
				return T("studyGames").Where(x => x["USER_CODE"] == u["USER_CODE"] && x["MATCH_NO"] == n["MATCH_NO"] && x["CLOSED"] == "1")
					.OrderBy(x => x["END_DATE"]).Select(x => R("GAME_DATE", x["END_DATE"], "MY_PREDICT_PERCENTAGE", F1(RoundRate(x)),
						"TOTAL_PREDICT_PERCENTAGE", TotalPercent(n))).ToList();
			});
			return p;
		}

		#region pkgStatistics
		/// <summary>Judged challenge predictions made in [from, to).</summary>
		IEnumerable<Row> Judged(DateTime from, DateTime to)
		{
			return T("predictions").Where(p => p["KIND"] == "challenge" && p["RESULT"] != "")
				.Where(p => { DateTime d = ParseDate(p["DATE"]); return d >= from && d < to; });
		}

		/// <summary>Players with judged predictions in the period and their score: 1 hit rate, 2 points, 3 best combo.</summary>
		List<KeyValuePair<Row, double>> Ranking(int mode, DateTime from, DateTime to)
		{
			return Judged(from, to).GroupBy(p => p["USER_CODE"]).Select(g => new KeyValuePair<Row, double>(UserByCode(g.Key),
					mode == 2 ? g.Sum(p => Num(p["POINT"])) : mode == 3 ? g.Max(p => Num(p["COMBO"])) : Rate(g)))
				.Where(kv => kv.Key != null).OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key["USER_NAME"]).ToList();
		}

		static int RankIn(List<KeyValuePair<Row, double>> list, Row u)
		{
			int i = list.FindIndex(kv => kv.Key == u);
			return i < 0 ? 0 : 1 + list.Count(kv => kv.Value > list[i].Value);
		}

		void SettleAll()
		{
			foreach (Row g in T("challengeGames").Where(g => Predictions(g["GAME_NO"]).Any(p => p["RESULT"] == "")).ToList()) Settle(g);
		}

		/// <summary>S, mode (1 predict %, 2 points, 3 combo). Row 0 carries the number of ranked players in
		/// PREDICT_PERCENTAGE (the screens show it as the population and drop the row); then RANK, USER_NAME
		/// "grade nickname", the score, FLUCTUATION = places gained since the previous period ("" = newly ranked).</summary>
		Func<string[], List<Row>> Ranks(Func<DateTime, DateTime> periodStart, Func<DateTime, DateTime> previousStart, Func<DateTime, DateTime> previousEnd)
		{
			return WithUser((u, a) =>
			{
				SettleAll();
				int mode = I(a, 1) == 2 || I(a, 1) == 3 ? I(a, 1) : 1;
				DateTime today = DateTime.Today;
				List<KeyValuePair<Row, double>> now = Ranking(mode, periodStart(today), DateTime.MaxValue),
					before = Ranking(mode, previousStart(today), previousEnd(today));
				var rows = new List<Row> { R("RANK", "0", "USER_NAME", "", "PREDICT_PERCENTAGE", S(now.Count), "FLUCTUATION", "") };
				foreach (KeyValuePair<Row, double> kv in now.Take(100))
				{
					int rank = RankIn(now, kv.Key), old = RankIn(before, kv.Key);
					rows.Add(R("RANK", S(rank), "USER_NAME", kv.Key["USER_GRADE"] + " " + kv.Key["USER_NAME"],
						"PREDICT_PERCENTAGE", mode == 1 ? F1(kv.Value) : S((long)kv.Value), "FLUCTUATION", old == 0 ? "" : S(old - rank)));
				}
				return rows;
			});
		}

		static DateTime Monday(DateTime day) { return day.AddDays(-(((int)day.DayOfWeek + 6) % 7)); }

		Dictionary<string, Func<string[], List<Row>>> StatisticsProcedures()
		{
			var p = new Dictionary<string, Func<string[], List<Row>>>();
			// Daily: today against yesterday; weekly (from Monday): this week against last; totally: all against all before today.
			p["pkgStatistics.GetDaily"] = Ranks(d => d, d => d.AddDays(-1), d => d);
			p["pkgStatistics.GetWeekly"] = Ranks(Monday, d => Monday(d).AddDays(-7), Monday);
			p["pkgStatistics.GetTotally"] = Ranks(d => DateTime.MinValue, d => DateTime.MinValue, d => d);
			p["pkgStatistics.GetMyChallenge"] = WithUser((u, a) =>
			{
				// Row 0: level, total points, saved records, challenges played. Rows 1-4: the weeks 4, 3, 2 and 1 before this
				// one (page 2: 8 to 5, ...): my hit rate, everyone's, my cumulative rate up to the week's end, the week's Monday.
				SettleAll();
				var rows = new List<Row> { R("VALUE1", u["USER_LEVEL"], "VALUE2", u["POINT"],
					"VALUE3", S(T("saved").Count(s => s["USER_CODE"] == u["USER_CODE"])),
					"VALUE4", S(T("challengeGames").Count(g => g["USER_CODE"] == u["USER_CODE"] && g["GAME_INFORMATION"] != "3" && Num(g["PROGRESSED_TURN"]) > 0))) };
				long page = Math.Max(1, Num(P(a, 1)));
				for (long k = 4; k >= 1; k--)
				{
					DateTime from = Monday(DateTime.Today).AddDays(-7 * ((page - 1) * 4 + k)), to = from.AddDays(7);
					rows.Add(R("VALUE1", F1(Rate(Judged(from, to).Where(x => x["USER_CODE"] == u["USER_CODE"]))), "VALUE2", F1(Rate(Judged(from, to))),
						"VALUE3", F1(Rate(Judged(DateTime.MinValue, to).Where(x => x["USER_CODE"] == u["USER_CODE"]))),
						"VALUE4", from.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)));
				}
				return rows;
			});
			return p;
		}
		#endregion
	}
}
