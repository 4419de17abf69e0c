/*
 * Drives the challenge mode end to end with a scripted player against a test server, and checks
 * the rendered screen text, the server's tables, the stored user fields and the live scene
 * objects. Each test enters through Challenge. The helpers read the board through the scene's
 * Mother object, tap a point and confirm it as a prediction, and move game time on with Until or
 * server time with Later. Later assigns Server.Ahead rather than adding to it, so tests that call
 * it twice pass increasing totals such as 30 and then 90. Most tests end by requiring that
 * Engine.Errors stayed empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.Controllers.GameView;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Xunit;
using TimeSpan = System.TimeSpan;

namespace HandTalk.Tests
{
    /// <summary>The challenge mode: the next challenge, timed and live matches, watching and rankings.
    /// Board points are the game's 0..18 (wire x + 9, 9 - wire y).</summary>
    public class ChallengeTests : ServerTest
    {
        /// <summary>The user's challenge scene, with the help slides and notices seen already (unless help is left out).</summary>
        HandTalk.Host.Player Challenge(string user, params int[] helps)
        {
            // The help numbers are passed through to Lobby. The rankings test passes 1 and 3 and
            // then finds a HelpSlide open on arrival, so these are the slides left unseen.
            var player = Lobby(user, helps);
            player.Do("Lobby.ChallengeClicked");
            return player;
        }

        /// <summary>
        /// The board is looked up on every access rather than cached, so it always follows
        /// whichever Mother the current scene holds.
        /// </summary>
        static Mother Board
        {
            get { return Object.FindObjectOfType<Mother>(); }
        }

        static byte Point(int x, int y)
        {
            // Returns the raw byte stored for the point. Tests compare it with a PebbleColor cast
            // to byte, and with 0 where the point must be empty.
            return Board.BrdDisposer.Board[x, y];
        }

        static List<Stick> SticksShown()
        {
            // Only active objects are searched, so a Stick on a hidden object is not counted; the
            // count is the number of prediction markers actually on screen.
            return Engine.AllObjects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Stick>()).ToList();
        }

        /// <summary>Taps the board's point and presses Predict.</summary>
        static void Predict(HandTalk.Host.Player player, int x, int y)
        {
            // Coordinates turns the game point into the tap position on the board's receiver. The
            // tap has to come before the OK press, because the press submits whatever point is
            // selected.
            player.Do(Game.Tap("Mother.BrdReceiver", Board.Coordinates[x, y]));
            player.Do("Shortcut.TBtnOk.OnClicked");
        }

        /// <summary>Runs game time, a second at a time, until the screen gets there (at most a minute).</summary>
        static void Until(HandTalk.Host.Player player, System.Func<bool> done)
        {
            // The loop stops as soon as done() holds, possibly before any wait, or after 60
            // one-second waits. It never fails by itself; the asserts that follow catch a screen
            // that never got there.
            for (int i = 0; i < 60 && !done(); i++)
                player.Wait(1);
        }

        /// <summary>Moves the server's clock on to the given seconds after its start, and lets the screen poll it until it gets there.</summary>
        void Later(HandTalk.Host.Player player, int seconds, System.Func<bool> done)
        {
            Server.Ahead = TimeSpan.FromSeconds(seconds);
            Until(player, done);
        }

        [Fact]
        public void NextChallengeIsSetUpPlayedToItsEndAndItsRecordBoughtForOfflineReplay()
        {
            // The raised experience is the starting value against which the LevelUp popup and the
            // 17k level are later checked after the hit.
            User("100002")["EXPERIENCE"] = "99";
            var player = Challenge("100002");
            var screen = player.Show();
            // Before entry, the next challenge is #2 at a price of 20, the graph already lists #1,
            // and there is no end button, unlike user 100001's challenge, which is already under
            // way.
            Assert.Contains("NextView/LblOrdinal: #2", screen);
            Assert.Contains("NextView/LblPriceEnd: 20", screen);
            Assert.Contains("NextView/Graph/GbjOrdinalBox/0: #1", screen);
            Assert.Contains("NextView/GbjReadySet/LblTurnMessage", screen);
            Assert.DoesNotContain("BtnEnd", screen);

            // Start at move 41 as White: Black's 41 is placed, and White's 42, the last, is the player's.
            player.Do("NextView.SldTurn.SetSelectedValue(40)");
            player.Do("NextView.RdoWhite.Selected = true");
            player.Do("NextView.BtnEnter.OnClicked");
            // A slider value of 40 with White chosen starts the board at move 41, so
            // ProgressedTurn is 42: Black's stone at 5,9 is placed and the player predicts the
            // last move.
            var game = Object.FindObjectOfType<NextGame>();
            Assert.Equal(42, game.Info.ProgressedTurn);
            Assert.Equal(PebbleColor.White, game.Info.PebbleColor);
            Assert.Equal((byte)PebbleColor.Black, Point(5, 9));
            Assert.Equal(PredictStatus.Predict, Board.PredictState);
            Assert.Equal(3, Board.ReadyHints.Count);

            // Predicting 3,7 for move 42 is a hit. It shows the success effect, raises POINT and
            // crosses into 17k, and with statistics on it puts up the crowd's two sticks.
            Predict(player, 3, 7);
            Assert.True(Board.EftMessage.GbjSuccess.activeSelf);
            Assert.Equal(2, SticksShown().Count);   // the two points predicted for move 42
            Assert.Equal("310", User("100002")["POINT"]);
            Assert.NotNull(Object.FindObjectOfType<LevelUp>());
            Assert.Equal("17k", GameMng.Instance.currentUser.LevelStr);

            // No further input is given; the game reaches its own end, and the summary appears
            // within the one-minute limit of Until.
            Until(player, () => Object.FindObjectOfType<GameFinish>() != null);
            screen = player.Show();
            Assert.Contains("GameFinish/LblMatchResult: White resignation win", screen);
            Assert.Contains("GameFinish/LblPredictJoinPeoplePercent: 100%", screen);

            // Saving takes three steps: the save button, the pebble-use OK and the confirmation.
            // Only after all three are pebbles taken and the record stored locally.
            player.Do("GameFinish.BtnSave.OnClicked");
            player.Do("UsePebble.TBtnOk.OnClicked");
            player.Do("Confirm.TBtn1.OnClicked");
            Assert.Equal("40", User("100002")["PEBBLE"]);
            // The local match list for the user holds exactly one entry, and its sequence has 42
            // moves, the turn the game was played to.
            var saved = LocalRepository.Instance.LoadMatchList(1, "100002").Single();
            Assert.Equal("Korean League round 7", saved.MatchTitle);
            Assert.Equal(42, LocalRepository.Instance.LoadSequence(saved.MatchNo).Count);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ForceEndPaysThePriceDownloadsTheRecordAndShowsTheSummary()
        {
            var player = Challenge("100001");
            Assert.Contains("NextView/GbjOnset/LblCurrentTurn: 11 moves", player.Show());

            // Force-ending uses the same three-step purchase as saving. From the 500 pebbles this
            // user holds, 480 remaining means a price of 20.
            player.Do("NextView.BtnEnd.OnClicked");
            player.Do("UsePebble.TBtnOk.OnClicked");
            player.Do("Confirm.TBtn1.OnClicked");
            var screen = player.Show();
            Assert.Contains("GameFinish/LblMatchMember: World Masters round of 16", screen);
            Assert.Contains("GameFinish/LblMatchResult: White resignation win", screen);
            Assert.Equal("480", User("100001")["PEBBLE"]);
            // The client's Fundage must match the server's PEBBLE, so the balance is refreshed on
            // the client and not only charged on the server.
            Assert.Equal(480UL, GameMng.Instance.currentUser.Fundage);
            // Force-ending downloads record 1010 in full, 54 moves, even though the screen showed
            // only 11 moves played.
            Assert.Equal(54, LocalRepository.Instance.LoadSequence(1010).Count);

            // Closing the summary shows the next ordinal, not set up yet.
            player.Do("GameFinish.Close");
            // Force-ending challenge #4, the ordinal the rankings test returns to, moves the next
            // view on to #5.
            Assert.Contains("NextView/LblOrdinal: #5", player.Show());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void PurchasesWithTooFewPebblesAreRefused()
        {
            // The screen knows the pebbles are too few: the lack message, and the server is not asked.
            User("100001")["PEBBLE"] = "15";
            var player = Challenge("100001");
            player.Do("NextView.BtnEnd.OnClicked");
            Assert.Contains(StringGetter.Get("message/lackpebble"), player.Show());
            Assert.Null(Object.FindObjectOfType<UsePebble>());

            // The screen believes in more than the server holds: the server refuses, nothing is paid or saved.
            GameMng.Instance.currentUser.Fundage = 500;
            // This first dismisses the earlier lack message, which would otherwise stay open over
            // the tab change.
            player.Do("Confirm.TBtn1.OnClicked");
            player.Do("Controller.TabLive.TglTab.value = true");
            player.Do("Controller.LiveView.LsvView.GrdBox.0.ChallengeLiveItem.OnClicked");
            player.Do("ChallengeLiveDetail.TBtnChallenge.OnClicked");
            player.Do("UsePebble.TBtnOk.OnClicked");
            // The server refuses with CHARGEX. PEBBLE stays 15, no challengeGames row is made for
            // live game 401 (row 0 of the live list), and the scene stays ChallengeMode.
            Assert.Contains(StringGetter.GetError(ResultCode.CHARGEX), player.Show());
            Assert.Equal("15", User("100001")["PEBBLE"]);
            Assert.DoesNotContain(Server.Tables["challengeGames"], g => g["USER_CODE"] == "100001" && g["REF"] == "401");
            Assert.Equal("ChallengeMode", Application.loadedLevelName);
        }

        [Fact]
        public void TimedChallengeCountsDownEachMoveAndFetchesItWhenItIsOut()
        {
            var player = Challenge("100001");
            player.Do("Controller.TabTime.TglTab.value = true");
            var screen = player.Show();
            // Row 0 of the time list is a finished game that offers a confirm label; row 1 is in
            // play and offers entry.
            Assert.Contains("GrdBox/0/LblIconDesc: " + StringGetter.Get("word/challenges/gamestatus/finish"), screen);
            Assert.Contains("GrdBox/0/LblConfirm", screen);
            Assert.Contains("GrdBox/1/LblIconDesc: " + StringGetter.Get("word/challenges/gamestatus/game"), screen);
            Assert.Contains("GrdBox/1/LblEnterable", screen);

            player.Do("Controller.TimeView.LsvView.GrdBox.1.ChallengeTimeItem.OnClicked");
            Assert.Contains("ChallengeTimeDetail/LblCount: 10", player.Show());
            player.Do("ChallengeTimeDetail.TBtnStart.OnClicked");
            var game = Object.FindObjectOfType<TimeGame>();
            Assert.Equal(11, game.GameInfo.ProgressedTurn);
            // After ten seconds the clock label only has to start with 00:00:1, so any readout
            // from 10 to 19 seconds passes.
            player.Wait(10);
            Assert.Contains("GameInfoControl/LblInfo: 00:00:1", player.Show());

            // Move 11 is out 30 s after the server started: the next poll places it and the clock starts again.
            Predict(player, 13, 3);
            Assert.Equal(PredictStatus.Pause, Board.PredictState);
            player.Wait(3);   // the camera tilts to the push pose while the move is awaited
            Assert.Equal(new Vector3(0, -32, -62), Object.FindObjectOfType<CameraController>().TargetCamera.transform.localPosition);
            // The poll that sees move 11 at 30 s places it at 13,3, the very point predicted, so
            // the total becomes 10 and prediction reopens for turn 12.
            Later(player, 30, () => Board.PredictState == PredictStatus.Predict);
            Assert.Equal((byte)PebbleColor.Black, Point(13, 3));
            Assert.Equal(12, game.GameInfo.ProgressedTurn);
            Assert.Equal(PredictStatus.Predict, Board.PredictState);
            Assert.Contains("GameInfoControl/LblTotalPoint: 10", player.Show());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void LiveChallengeRollsBackACorrectedMoveWithItsCaptureAndReplays()
        {
            var player = Challenge("100001");
            player.Do("Controller.TabLive.TglTab.value = true");
            player.Do("Controller.LiveView.LsvView.GrdBox.0.ChallengeLiveItem.OnClicked");
            Assert.Contains("ChallengeLiveDetail/LblPriceChallenge: 30", player.Show());
            // Joining costs the listed 30 pebbles, 500 down to 470, and the game opens at turn 21.
            player.Do("ChallengeLiveDetail.TBtnChallenge.OnClicked");
            player.Do("UsePebble.TBtnOk.OnClicked");
            player.Do("Confirm.TBtn1.OnClicked");
            Assert.Equal("470", User("100001")["PEBBLE"]);
            var game = Object.FindObjectOfType<LiveGame>();
            Assert.Equal(21, game.Model.ProgressedTurn);

            // Move 21 is first sent at a wrong point, where it takes the white stone at 10,13.
            Predict(player, 12, 16);
            // At 30 s the first, wrong version of move 21 lands on 10,14 and takes the white stone
            // at 10,13: one white stone taken, turn 22.
            Later(player, 30, () => Board.PredictState == PredictStatus.Predict);
            Assert.Equal((byte)PebbleColor.Black, Point(10, 14));
            Assert.NotEqual((byte)PebbleColor.White, Point(10, 13));
            Assert.Equal(1, Board.WCountOfTaken);
            Assert.Equal(22, game.Model.ProgressedTurn);

            // Corrected once move 23 is out: 21 and 22 are taken back, the stone comes back, and 21 to 23 are replayed.
            Later(player, 90, () => game.Model.ProgressedTurn == 24);
            Assert.Equal(0, Point(10, 14));
            Assert.Equal((byte)PebbleColor.White, Point(10, 13));
            Assert.Equal((byte)PebbleColor.Black, Point(12, 16));
            Assert.Equal((byte)PebbleColor.Black, Point(13, 13));
            Assert.Equal(0, Board.WCountOfTaken);
            Assert.Equal(24, game.Model.ProgressedTurn);
            Assert.Null(Object.FindObjectOfType<TextCover>());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void WatchingShowsOtherPlayersPredictionsAndTheMovesButTakesNone()
        {
            var player = Challenge("100001");
            player.Do("Controller.TabLive.TglTab.value = true");
            player.Do("Controller.LiveView.LsvView.GrdBox.0.ChallengeLiveItem.OnClicked");
            player.Do("ChallengeLiveDetail.TBtnWatch.OnClicked");
            // Watching costs 10 pebbles, 500 down to 490. The OK button then reads as watching and
            // is disabled, so no prediction can be sent.
            player.Do("UsePebble.TBtnOk.OnClicked");
            player.Do("Confirm.TBtn1.OnClicked");
            Assert.Equal("490", User("100001")["PEBBLE"]);
            var watch = Object.FindObjectOfType<WatchLiveGame>();
            Assert.Contains("Shortcut/TBtnOk/LblText: " + StringGetter.Get("word/watching"), player.Show());
            Assert.False(Object.FindObjectOfType<Shortcut>().TBtnOk_Enabled);

            // The crowd's predictions for move 21: three points, the most chosen with 16 beginners, 20 amateurs, 5 pros.
            Until(player, () => SticksShown().Count > 0);
            var sticks = SticksShown();
            Assert.Equal(3, sticks.Count);
            Assert.Equal(new[] { "16", "20", "5" }, new[] { sticks[0].TmsBeginner.text, sticks[0].TmsAmateur.text, sticks[0].TmsPro.text });

            // The network drops and comes back: a retry takes up the watching again.
            Server.Down = true;
            // While the server is down, polling fails until a Confirm with the network retry text
            // appears. Bringing the server back before pressing TBtn1 makes the retry succeed.
            Until(player, () => Object.FindObjectOfType<Confirm>() != null);
            Assert.Equal(StringGetter.NetworkXStrRetry(), Object.FindObjectOfType<Confirm>().LblDesc.text);
            Server.Down = false;
            player.Do("Confirm.TBtn1.OnClicked");

            // The watcher sees the same timeline as a player: the wrong move 21 with its capture
            // at 30 s, the restored stone at 90 s. The state is Stop throughout, never Predict.
            Later(player, 30, () => watch.GameInfo.ProgressedTurn == 22);
            Assert.Equal((byte)PebbleColor.Black, Point(10, 14));
            Assert.Equal(1, Board.WCountOfTaken);
            Assert.Equal(PredictStatus.Stop, Board.PredictState);
            Later(player, 90, () => watch.GameInfo.ProgressedTurn == 24);
            Assert.Equal((byte)PebbleColor.White, Point(10, 13));
            Assert.Equal(0, Board.WCountOfTaken);
            // The watcher's own challengeGames row for game 401 exists, but no prediction rows
            // carry its game number.
            string game = Server.Tables["challengeGames"].Single(g => g["USER_CODE"] == "100001" && g["REF"] == "401")["GAME_NO"];
            Assert.DoesNotContain(Server.Tables["predictions"], p => p["GAME_NO"] == game);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void RankingsByDayWeekAndTotalInEachModeMarkThePlayersOwnRow()
        {
            var player = Challenge("100001", 1, 3);
            Assert.NotNull(Object.FindObjectOfType<HelpSlide>());   // the first visit's help
            player.Do("HelpSlide.Close");

            player.Do("Shortcut.TBtnStatistics.OnClicked");
            var screen = player.Show();
            // The day ranking has two players, Lee at 10k first and Kim at 2d second with 10
            // points. Only the row named 2 carries the Mine tag, so the player here is Kim.
            Assert.Contains("RankDayView/LblPopulation: 2", screen);
            Assert.Contains("RankDayView/LsvView/ScvView/GrdBox/1/LblPlayer: 10k Lee", screen);
            Assert.Contains("RankDayView/LsvView/ScvView/GrdBox/2/LblPlayer: 2d Kim", screen);
            Assert.Contains("RankDayView/LsvView/ScvView/GrdBox/2/LblPoint: 10" + StringGetter.Get("word/point"), screen);
            Assert.Equal(new[] { "2" }, Object.FindObjectOfType<Veltafen.Client.HandTalk.Controllers.ChallengeMode.RankDayView>()
                .LsvView.GrdBox.gameObject.GetComponentsInChildren<RankItem>().Where(r => r.gameObject.tag == "Mine").Select(r => r.gameObject.name));

            player.Do("RankDayView.TgbPredict.Selected = true");
            // The prediction toggle switches the shown value to a hit rate, 33.3% for Kim. The
            // list rebuilds in place with the same two rows and no scene loading.
            Assert.Contains("RankDayView/LsvView/ScvView/GrdBox/2/LblPoint: 33.3%", player.Show());
            Assert.False(SceneMng.Instance.IsLoading);
            Assert.Equal(2, Object.FindObjectOfType<Veltafen.Client.HandTalk.Controllers.ChallengeMode.RankDayView>().LsvView.GrdBox.transform.childCount);

            // The week runs from Monday: on a Monday it holds today alone, and Lee leads it as he leads the day.
            player.Do("Controller.TabWeek.TglTab.value = true");
            // Which player leads the week depends on the weekday the test runs on, so the expected
            // name is chosen the same way.
            Assert.Contains("RankWeekView/LsvView/ScvView/GrdBox/1/LblPlayer: " + (System.DateTime.Today.DayOfWeek == System.DayOfWeek.Monday ? "10k Lee" : "2d Kim"), player.Show());
            player.Do("Controller.TabTotal.TglTab.value = true");
            player.Do("RankTotalView.TgbCombo.Selected = true");
            screen = player.Show();
            // The total combo ranking has three players; the third has 4 hits in a row.
            Assert.Contains("RankTotalView/LblPopulation: 3", screen);
            Assert.Contains("RankTotalView/LsvView/ScvView/GrdBox/3/LblPoint: 4" + StringGetter.Get("word/count2"), screen);
            Assert.Equal(3, Object.FindObjectOfType<Veltafen.Client.HandTalk.Controllers.ChallengeMode.RankTotalView>().LsvView.GrdBox.transform.childCount);

            player.Do("Shortcut.TBtnBack.OnClicked");
            // Back returns from the statistics to the next view, here at #4.
            Assert.Contains("NextView/LblOrdinal: #4", player.Show());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void HitsInARowShowTheComboEffectAMissTheFailedOneAndNoSticksUnlessAsked()
        {
            // Kim's next challenge: move 9 was missed, so 11 is a plain hit, 13 a hit in a row and 15 a miss.
            // Kim's setting asks for no statistics.
            User("100001")["VIEW_STATISTICS_COUNT"] = "0";
            var player = Challenge("100001");
            player.Do("NextView.BtnEnter.OnClicked");
            var effect = Board.EftMessage;
            var shown = new List<string>();
            // The player predicts every other move: turns 11, 13 and 15. Each pass waits for the
            // opponent's move to reopen prediction, so three passes leave the game at turn 17.
            foreach (var (x, y) in new[] { (11, 4), (15, 9), (9, 9) })
            {
                Predict(player, x, y);
                // The first active effect object, checked in this order, names the outcome; none
                // being active is recorded as none.
                shown.Add(effect.GbjSuccess.activeSelf ? "success" : effect.GbjDouble.activeSelf ? "double" : effect.GbjFailed.activeSelf ? "failed" : "none");
                Assert.Empty(SticksShown());
                Until(player, () => Board.PredictState == PredictStatus.Predict);
            }
            Assert.Equal(new[] { "success", "double", "failed" }, shown);
            var points = Server.Tables["predictions"].Where(p => p["GAME_NO"] == "5004").ToDictionary(p => p["TURN"], p => p["POINT"]);
            // The server scores a plain hit 10, a second hit in a row 20 and a miss 0, stored per
            // turn for game 5004.
            Assert.Equal(("10", "20", "0"), (points["11"], points["13"], points["15"]));
            Assert.Equal(17, Object.FindObjectOfType<NextGame>().Info.ProgressedTurn);
            Assert.Empty(Engine.Errors);
        }
    }
}
