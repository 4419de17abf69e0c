// Game-server stand-in: not the real server; the pkgChallenge procedures (ChallengeAccess): the next challenge on a
// pro game, timed and live matches, predictions, points and purchases.
using System;
using System.Collections.Generic;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, string>;

namespace Veltafen.Server
{
	public partial class GameServer
	{
		/// <summary>A procedure on one of the caller's challenge games (parameter 1 = game number); another game gives DISABLE.</summary>
		Func<string[], List<Row>> WithGame(Func<Row, Row, string[], List<Row>> f)
		{
			return WithUser((u, a) =>
			{
				Row g = T("challengeGames").FirstOrDefault(x => x["GAME_NO"] == P(a, 1) && x["USER_CODE"] == u["USER_CODE"]);
				return g == null ? Error(DISABLE) : f(u, g, a);
			});
		}

		Row TimeMatch(string no) { return T("timeMatches").FirstOrDefault(m => m["MATCH_NO"] == no); }
		Row LiveMatch(string no) { return T("liveMatches").FirstOrDefault(m => m["MATCH_NO"] == no); }

		/// <summary>The player's next challenge: the first released ordinal not ended (its game made on first sight, not
		/// set up: PROGRESSED_TURN 0); when every released one is ended, the last.</summary>
		Row CurrentNext(Row u)
		{
			Row last = null;
			foreach (Row c in T("nextChallenges").Where(c => ParseDate(c["DATE"]) <= Clock).OrderBy(c => Num(c["GAME_ORDINAL"])))
			{
				Row g = UserGame(u, "next", c["GAME_ORDINAL"]);
				if (g == null) return NewGame(u, "next", c["GAME_ORDINAL"], "1");
				if (g["ENDED"] != "1") return g;
				last = g;
			}
			return last;
		}

		/// <summary>The known moves of a timed/live match, GAME_NO on every row; one row with empty script columns if none.</summary>
		List<Row> MatchStart(Row g)
		{
			int known = KnownOf(g);
			List<Row> rows = Script(Turns(1, known), t => MoveOf(g, t));
			if (rows.Count == 0) rows.Add(R("SCRIPT_SEQUENCE", "", "SCRIPT_X", "", "SCRIPT_Y", ""));
			foreach (Row r in rows) r["GAME_NO"] = g["GAME_NO"];
			g["PROGRESSED_TURN"] = S(known + 1);
			return rows;
		}

		Dictionary<string, Func<string[], List<Row>>> ChallengeProcedures()
		{
			var p = new Dictionary<string, Func<string[], List<Row>>>();
			p["pkgChallenge.GetChallengeNext"] = WithUser((u, a) =>
			{
				Row g = CurrentNext(u);
				if (g == null) return Error(DISABLE);
				Row c = Source(g);
				return One(Scored(g, "GAME_NO", g["GAME_NO"], "GAME_ORDINAL", c["GAME_ORDINAL"], "GAME_START_DATE_TIME", c["DATE"],
					"PROGRESSED_TURN", g["PROGRESSED_TURN"], "PEBBLE_COLOR", g["PEBBLE_COLOR"],
					"PURCHASE_PEBBLE", Owns(u, NotationOf(c)) ? "0" : c["PURCHASE_PEBBLE"]));
			});
			p["pkgChallenge.GetPredictStatistics"] = WithUser((u, a) => T("challengeGames")
				.Where(g => g["USER_CODE"] == u["USER_CODE"] && g["KIND"] == "next" && g["ENDED"] == "1").OrderBy(g => Num(g["REF"]))
				.Select(g => R("GAME_ORDINAL", g["REF"], "MY_PREDICT_PERCENTAGE", F1(Rate(Predictions(g["GAME_NO"]))),
					"TOTAL_PREDICT_PERCENTAGE", TotalPercent(NotationOf(Source(g))))).ToList());
			p["pkgChallenge.GetChallengeTimeList"] = WithUser((u, a) => T("timeMatches").Select(m =>
			{
				Row g = UserGame(u, "time", m["MATCH_NO"]);
				int known = Known(m);
				return R("MATCH_NO", m["MATCH_NO"], "GAME_START_DATE_TIME", Date(StartOf(m)), "GAME_END_DATE_TIME", Date(EndOf(m)),
					"GAME_INFORMATION", g == null ? "0" : g["GAME_INFORMATION"], "JOIN_USER_COUNT", S(Joined("time", m["MATCH_NO"])),
					"PROGRESSED_TURN", S(known), "PROGRESSED_PERCENTAGE", F1(Pct(known, LastTurn(NotationOf(m)))), "INTERVAL_SEC", m["INTERVAL_SEC"]);
			}).ToList());
			p["pkgChallenge.GetChallengeLiveList"] = WithUser((u, a) => T("liveMatches").Select(m =>
			{
				Row g = UserGame(u, "live", m["MATCH_NO"]), n = NotationOf(m);
				return R("MATCH_NO", m["MATCH_NO"], "GAME_START_DATE_TIME", Date(StartOf(m)), "GAME_END_DATE_TIME", Date(EndOf(m)),
					"GAME_INFORMATION", g == null ? "0" : g["GAME_INFORMATION"], "JOIN_USER_COUNT", S(Joined("live", m["MATCH_NO"])),
					"PROGRESSED_TURN", S(Known(m)), "MATCH_TITLE", n["MATCH_TITLE"], "BLACK_PLAYER", n["BLACK_PLAYER"], "WHITE_PLAYER", n["WHITE_PLAYER"]);
			}).ToList());
			p["pkgChallenge.GetChallengeTime"] = WithUser((u, a) =>
			{
				if (TimeMatch(P(a, 1)) == null) return Error(DISABLE);
				Row g = UserGame(u, "time", P(a, 1));
				if (g != null) Settle(g);
				return One(Scored(g));
			});
			p["pkgChallenge.GetChallengeLive"] = WithUser((u, a) =>
			{
				Row m = LiveMatch(P(a, 1));
				if (m == null) return Error(DISABLE);
				Row g = UserGame(u, "live", P(a, 1));
				string gi = g == null ? "0" : g["GAME_INFORMATION"];
				if (g != null) Settle(g);
				// What the player owns already costs nothing: 1 = challenge bought, 3 = watching bought.
				return One(Scored(g, "PURCHASE_PEBBLE", gi == "1" ? "0" : m["PURCHASE_PEBBLE"],
					"VIEW_PEBBLE", gi == "0" ? m["VIEW_PEBBLE"] : "0", "MATCH_PLACE", NotationOf(m)["MATCH_PLACE"]));
			});
			p["pkgChallenge.StartChallengeNext"] = WithGame((u, g, a) =>
			{
				// gameNo, start turn, colour: sets the game up once (PROGRESSED_TURN 0), then returns the moves before its turn.
				if (g["KIND"] != "next") return Error(DISABLE);
				Row n = NotationOf(Source(g));
				if (Num(g["PROGRESSED_TURN"]) == 0)
				{
					g["PROGRESSED_TURN"] = S(Math.Max(1, Math.Min(I(a, 2), LastTurn(n) + 1)));
					g["PEBBLE_COLOR"] = Colour(P(a, 3));
				}
				return Script(Turns(1, (int)Num(g["PROGRESSED_TURN"]) - 1), t => Moves(n)[t - 1]);
			});
			p["pkgChallenge.StartChallengeTime"] = WithUser((u, a) =>
			{
				if (TimeMatch(P(a, 1)) == null) return Error(DISABLE);
				return MatchStart(UserGame(u, "time", P(a, 1)) ?? NewGame(u, "time", P(a, 1), "1"));
			});
			p["pkgChallenge.StartChallengeLive"] = WithUser((u, a) =>
			{
				// matchNo, 1 play / 2 watch: needs the purchase unless that way is free.
				Row m = LiveMatch(P(a, 1));
				if (m == null) return Error(DISABLE);
				bool watch = P(a, 2) == "2";
				Row g = UserGame(u, "live", P(a, 1));
				string gi = g == null ? "0" : g["GAME_INFORMATION"];
				bool paid = gi == "1" || (watch ? gi == "3" || Num(m["VIEW_PEBBLE"]) <= 0 : Num(m["PURCHASE_PEBBLE"]) <= 0);
				if (!paid) return Error(CHARGEX);
				if (g == null) g = NewGame(u, "live", P(a, 1), watch ? "3" : "1");
				else if (!watch) g["GAME_INFORMATION"] = "1";
				g["SYNCED_AT"] = S(Clock.Ticks);
				return MatchStart(g);
			});
			p["pkgChallenge.GetHint"] = WithGame((u, g, a) => Hints(NotationOf(Source(g)), I(a, 2)));
			p["pkgChallenge.PredictPebble"] = WithGame(PredictChallenge);
			p["pkgChallenge.GetNextCount"] = WithGame((u, g, a) => One("NEXT_COUNT", S(NextCount(g, I(a, 2))),
				"PREDICT_COUNT", S(TurnStats(NotationOf(Source(g)), I(a, 2)).Sum(s => s[2] + s[3] + s[4])), "MODIFIED_COUNT", S(Modified(g))));
			p["pkgChallenge.GetPredictList"] = WithGame((u, g, a) =>
			{
				List<Row> rows = StatRows(u, NotationOf(Source(g)), I(a, 2));
				if (rows.Count == 0)
					rows.Add(R("STATISTICS_ORDINAL", "0", "STATISTICS_X", "0", "STATISTICS_Y", "0", "STATISTICS_COUNT", "0", "STATISTICS_BEGINNER", "0",
						"STATISTICS_AMATEUR", "0", "STATISTICS_PRO", "0", "PERCENTAGE_TOTAL", "0.0", "PERCENTAGE_BEGINNER", "0.0",
						"PERCENTAGE_AMATEUR", "0.0", "PERCENTAGE_PRO", "0.0"));
				// The next challenge asks after fetching the turn's move (GetPebble moved its progress on): the moves left after it.
				rows[0]["NEXT_COUNT"] = S(NextCount(g, g["KIND"] == "next" ? (int)Num(g["PROGRESSED_TURN"]) : I(a, 2)));
				rows[0]["MODIFIED_COUNT"] = S(Modified(g));
				return rows;
			});
			p["pkgChallenge.GetPebble"] = WithGame(GetChallengePebble);
			p["pkgChallenge.EndGame"] = WithGame((u, g, a) =>
			{
				Row n = NotationOf(Source(g));
				bool over = g["KIND"] == "next" || KnownOf(g) >= LastTurn(n);
				Settle(g);
				if (over) g["ENDED"] = "1";
				return One(Scored(g, "MATCH_DATE", n["MATCH_DATE"], "MATCH_TITLE", n["MATCH_TITLE"], "BLACK_PLAYER", n["BLACK_PLAYER"],
					"WHITE_PLAYER", n["WHITE_PLAYER"], "RESULT", over ? ResultText(n) : "", "PURCHASE_PEBBLE", Owns(u, n) ? "0" : n["PURCHASE_PEBBLE"],
					"MATCH_PLACE", n["MATCH_PLACE"]));
			});
			p["pkgChallenge.PurchaseGame"] = WithGame((u, g, a) =>
			{
				// gameNo, price (the server's price counts): a running next challenge's forced end costs the challenge's
				// price, a finished game's record its record price; either way the record becomes the player's.
				Row n = NotationOf(Source(g));
				if (Owns(u, n)) return Error(ALREADYMATCH);
				if (g["KIND"] != "next" && KnownOf(g) < LastTurn(n)) return Error(DISABLE);
				long price = g["KIND"] == "next" && g["ENDED"] != "1" ? Num(Source(g)["PURCHASE_PEBBLE"]) : Num(n["PURCHASE_PEBBLE"]);
				return Pay(u, price, () => Save(u, n));
			});
			p["pkgChallenge.PurchaseLiveMatch"] = WithUser((u, a) =>
			{
				// matchNo, price: the watching price buys watching, any other the challenge.
				Row m = LiveMatch(P(a, 1));
				if (m == null) return Error(DISABLE);
				long view = Num(m["VIEW_PEBBLE"]), full = Num(m["PURCHASE_PEBBLE"]);
				bool watch = Num(P(a, 2)) == view && view != full;
				Row g = UserGame(u, "live", P(a, 1));
				string gi = g == null ? "0" : g["GAME_INFORMATION"];
				if (gi == "1" || (watch && gi == "3")) return Error(ALREADYMATCH);
				return Pay(u, watch ? view : full, () =>
				{
					if (g == null) NewGame(u, "live", P(a, 1), watch ? "3" : "1");
					else g["GAME_INFORMATION"] = watch ? "3" : "1";
				});
			});
			p["pkgChallenge.DownloadGame"] = WithGame((u, g, a) =>
			{
				Row n = NotationOf(Source(g));
				if (!Owns(u, n)) return Error(CHARGEX);
				return One("MATCH_NO", n["MATCH_NO"], "MATCH_DATE", n["MATCH_DATE"], "MATCH_TITLE", n["MATCH_TITLE"], "MATCH_PLACE", n["MATCH_PLACE"],
					"BLACK_PLAYER", n["BLACK_PLAYER"], "WHITE_PLAYER", n["WHITE_PLAYER"], "LAST_TURN", S(LastTurn(n)), "RESULT", ResultText(n));
			});
			p["pkgChallenge.DownloadScript"] = WithGame((u, g, a) =>
			{
				Row n = NotationOf(Source(g));
				return Owns(u, n) ? Script(Turns(1, LastTurn(n)), t => Moves(n)[t - 1]) : Error(CHARGEX);
			});
			p["pkgChallenge.GetModifiedPebbleList"] = WithGame((u, g, a) =>
			{
				// The corrected move and every move known after it, once the correction is out.
				Row src = Source(g);
				var rows = new List<Row>();
				if (g["KIND"] == "live" && Num(src["FIX_TURN"]) > 0 && Known(src) >= Num(src["FIX_AT"]))
					rows = Script(Turns((int)Num(src["FIX_TURN"]), Known(src)), t => MoveOf(g, t));
				g["SYNCED_AT"] = S(Clock.Ticks);
				return rows;
			});
			return p;
		}

		/// <summary>gameNo, turn, x, y. DOUBLE: this turn is predicted already (the stored point comes back); TIMEOUT: the
		/// move is out already (next: fetched; timed and live: known); WAIT: a live move not played yet, judged later;
		/// else SUCCESS or FAILED against the pro's move.</summary>
		List<Row> PredictChallenge(Row u, Row g, string[] a)
		{
			int turn = I(a, 2);
			Row src = Source(g), n = NotationOf(src), old = Prediction(g["GAME_NO"], turn);
			Func<string, string, string, List<Row>> reply = (result, x, y) =>
				One("RESULT", result, "PREDICT_SEQUENCE", S(turn), "PREDICT_X", x, "PREDICT_Y", y);
			if (old != null) return reply("DOUBLE", old["X"], old["Y"]);
			bool late = turn < 1 || turn > LastTurn(n) || (g["KIND"] == "next" ? turn < Num(g["PROGRESSED_TURN"]) : turn <= Known(src));
			if (late) return reply("TIMEOUT", P(a, 3), P(a, 4));
			Row p = AddPrediction(u["USER_CODE"], false, g["GAME_NO"], n, turn, P(a, 3), P(a, 4), Now());
			if (g["KIND"] == "live") return reply("WAIT", p["X"], p["Y"]);
			Settle(g);
			return reply(p["RESULT"], p["X"], p["Y"]);
		}

		/// <summary>gameNo, turn: the move (known moves only; a next challenge's in order), the player's outcome for it as the screens read it
		/// (RESULT 0 hit, 1 hit in a combo, 2 miss, -1 not predicted; EXPERIENCE the hit's combo multiplier; SUCCESS_RATE
		/// the player's experience percent, shown as the experience bar), NEXT_COUNT after it and the scores.
		/// While a correction is pending (MODIFIED_COUNT 1) the screens drop the move, so the turn is not counted as fetched.</summary>
		List<Row> GetChallengePebble(Row u, Row g, string[] a)
		{
			int turn = I(a, 2);
			if (turn < 1 || turn > KnownOf(g) || (g["KIND"] == "next" && turn > Num(g["PROGRESSED_TURN"]))) return Error(DISABLE);
			int modified = Modified(g);
			Settle(g);
			Row n = NotationOf(Source(g)), p = Prediction(g["GAME_NO"], turn);
			int[] move = MoveOf(g, turn);
			if (modified == 0 && Num(g["PROGRESSED_TURN"]) <= turn) g["PROGRESSED_TURN"] = S(turn + 1);
			bool judged = p != null && p["RESULT"] != "", hit = judged && p["RESULT"] == "SUCCESS";
			long combo = hit ? Num(p["COMBO"]) : 0;
			return One(Scored(g, "RESULT", !judged ? "-1" : !hit ? "2" : combo >= 2 ? "1" : "0",
				"NEXT_COUNT", S(NextCount(g, turn + 1)), "USER_LEVEL", u["USER_LEVEL"],
				"NEWS", combo >= 3 ? u["USER_NAME"] + " predicted " + combo + " moves in a row!" : "",
				"SCRIPT_X", S(move[0]), "SCRIPT_Y", S(move[1]), "TOTAL_POINT", u["POINT"],
				"EXPERIENCE", S(hit ? Math.Min(combo, Num(Setting("maxCombo", "5"))) : 1), "GET_POINT", p == null ? "0" : p["POINT"],
				"SUCCESS_RATE", u["EXPERIENCE"], "WINNER_COUNT", S(WinnerCount(n, turn, move)), "MODIFIED_COUNT", S(modified)));
		}
	}
}
