/*
 * Saves games built from the Moves table into the local repository, starts with no server, opens a
 * game in GameView and steps it with buttons. The checks then read the board: the
 * BrdDisposer.Board grid, the pebbles keyed by move order with their DeadOrder, and WCountOfTaken.
 * In the grid 0 is an empty point, 1 and 2 are stones and 3 a refused point.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.Controllers.GameView;
using Veltafen.Client.HandTalk.Controllers.Misc;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Utils;
using Xunit;

namespace HandTalk.Tests
{
    /// <summary>Offline replay of downloaded games, the Go rules on the board, and the reference board.</summary>
    public class BoardTests
    {
        // 1-9 make a ko (9 takes the white stone at 1,1); 10-13 take a white group of two in the corner.
        static readonly int[,] Moves = { { 1, 0 }, { 2, 0 }, { 0, 1 }, { 3, 1 }, { 1, 2 }, { 2, 2 }, { 16, 18 }, { 1, 1 }, { 2, 1 },
            { 18, 18 }, { 17, 17 }, { 17, 18 }, { 18, 17 } };

        /// <summary>
        /// Stores orders 1 to 13 from Moves, black on odd orders, with LastTurn 13; the checks
        /// index PebbleObjects by these same orders.
        /// </summary>
        static MatchInfo Save(int no, string title, int day)
        {
            var match = new MatchInfo { MatchNo = no, MatchTitle = title, MatchDate = new System.DateTime(2024, 3, day), BlackPlayer = "Han", WhitePlayer = "Li",
                MatchResult = "Black resignation win", LastTurn = Moves.GetLength(0) };
            var moves = Enumerable.Range(0, Moves.GetLength(0)).Select(i => new Sequence { Order = i + 1, CoorX = Moves[i, 0], CoorY = Moves[i, 1],
                Color = i % 2 == 0 ? PebbleColor.Black : PebbleColor.White }).ToList();
            LocalRepository.Instance.SaveMatch(match, moves, "100001");
            return match;
        }

        /// <summary>A stored user with saved games and no server: the offline mode opens the first game.</summary>
        static HandTalk.Host.Player OpenOffline(int games)
        {
            // The repository files are removed before saving, so the list holds only these games;
            // the Confirm popup's second button then leads to LocalMode.
            Game.Install();
            UserConfig.SaveUserCode("100001");
            LocalRepository.Instance.RemoveFiles();
            for (int i = 1; i <= games; i++)
                Save(1000 + i, "Game " + i, i);
            var player = Game.Start();
            player.Do("Confirm.TBtn2.OnClicked");
            return player;
        }

        static Mother Board
        {
            get { return Object.FindObjectOfType<LocalGame>().Board; }
        }

        static byte Point(Mother board, int x, int y)
        {
            return board.BrdDisposer.Board[x, y];
        }

        [Fact]
        public void OfflineModeListsSavedGamesAndReplaysOneWithItsCaptures()
        {
            var player = OpenOffline(12);
            Assert.Equal("LocalMode", Application.loadedLevelName);
            var screen = player.Show();
            // The latest game comes first and ten rows are shown, Game 12 down to Game 3, so Game
            // 2 is absent; the appended newline lets the last line match too.
            Assert.Contains("GrdBox/0/LblTitle: Game 12", screen);
            Assert.DoesNotContain("Game 2\n", screen + "\n");
            Assert.Equal(10, Object.FindObjectOfType<Veltafen.Client.HandTalk.Controllers.LocalMode.SaveView>().LsvView.GrdBox.transform.childCount);

            player.Do("Controller.SaveView.LsvView.GrdBox.0.LocalItem.OnClicked");
            player.Do("StudyScriptDetail.BtnLocalView.OnClicked");
            Assert.Equal("GameView", Application.loadedLevelName);

            // The first NNext jump stops before move 9 and the second passes it, so one white
            // stone is taken.
            player.Do("LocalGame.TBtnNNext.OnClicked");
            Assert.Equal(0, Board.WCountOfTaken);
            player.Do("LocalGame.TBtnNNext.OnClicked");
            Assert.Equal(1, Board.WCountOfTaken);
            player.Do("Shortcut.TBtnPlay.OnClicked");
            // The wait covers three moves at PlaySec each plus half a second; all 13 are then
            // placed, and move 13 has taken the white pair of orders 10 and 12.
            player.Wait(GameMng().currentSetting.PlaySec * 3 + 0.5f);
            player.Do("Shortcut.TBtnPause.OnClicked");
            Assert.Equal(13, Board.PebbleObjects.Count(p => p.Value.IsPlaced));
            Assert.Equal(3, Board.WCountOfTaken);
            Assert.Equal(9, Board.PebbleObjects[8].DeadOrder);
            Assert.All(new[] { 10, 12 }, o => Assert.Equal(13, Board.PebbleObjects[o].DeadOrder));

            // One step back undoes move 13, so only the ko capture remains and the corner pair
            // lives again; PPPrev then goes back to an empty board.
            player.Do("LocalGame.TBtnPrev.OnClicked");
            Assert.Equal(1, Board.WCountOfTaken);
            Assert.All(new[] { 10, 12 }, o => Assert.Equal(0, Board.PebbleObjects[o].DeadOrder));
            player.Do("LocalGame.TBtnPPPrev.OnClicked");
            Assert.Equal(0, Board.PebbleObjects.Count(p => p.Value.IsPlaced));
            Assert.Equal(0, Board.WCountOfTaken);

            player.Do("Shortcut.TBtnResult.OnClicked");
            Assert.Contains("Black resignation win", player.Show());
        }

        static Veltafen.Client.HandTalk.Managers.GameMng GameMng()
        {
            return Veltafen.Client.HandTalk.Managers.GameMng.Instance;
        }

        [Fact]
        public void SuicideAndKoAreRefusedAndKoOnlyForTheNextMove()
        {
            var player = OpenOffline(1);
            player.Do("Controller.SaveView.LsvView.GrdBox.0.LocalItem.OnClicked");
            player.Do("StudyScriptDetail.BtnLocalView.OnClicked");
            // Nine steps stop just after black's ko capture at move 9, with white to play move 10.
            for (int i = 0; i < 9; i++)
                player.Do("LocalGame.TBtnNext.OnClicked");

            // For white's move 10, the point 0,0 touches only black stones, and the black stone at
            // 1,0 still has the empty 1,1 as a liberty.
            Board.BrdDisposer.BlockCursor(9);
            Assert.Equal(3, Point(Board, 1, 1));   // ko recapture
            Assert.Equal(3, Point(Board, 0, 0));   // no liberty, captures nothing
            Assert.Equal(0, Point(Board, 5, 5));

            player.Do("LocalGame.TBtnNext.OnClicked");
            player.Do("LocalGame.TBtnNext.OnClicked");
            // By move 12 the ko has lapsed: white at 1,1 would take the black stone at 2,1, whose
            // other neighbours 2,0, 3,1 and 2,2 are white, so the point reads 0.
            Board.BrdDisposer.BlockCursor(11);
            Assert.Equal(0, Point(Board, 1, 1));
        }

        [Fact]
        public void MoveNumbersCycleAllNoneLastFiveAndTheChoiceIsKept()
        {
            var player = OpenOffline(1);
            player.Do("Controller.SaveView.LsvView.GrdBox.0.LocalItem.OnClicked");
            player.Do("StudyScriptDetail.BtnLocalView.OnClicked");
            player.Do("LocalGame.TBtnNNNext.OnClicked");

            Assert.Null(UserConfig.LoadVisiblePebbleNum());
            // Each press saves the next setting: from nothing stored it runs 0, 5, nothing, then 0
            // again, a cycle of three.
            foreach (var expected in new int?[] { 0, 5, null, 0 })
            {
                player.Do("Shortcut.TBtnNum.OnClicked");
                Assert.Equal(expected, UserConfig.LoadVisiblePebbleNum());
            }
        }

        [Fact]
        public void ReferenceBoardCopiesStepsTriesAStoneAndResets()
        {
            var player = OpenOffline(1);
            player.Do("Controller.SaveView.LsvView.GrdBox.0.LocalItem.OnClicked");
            player.Do("StudyScriptDetail.BtnLocalView.OnClicked");
            for (int i = 0; i < 8; i++)
                player.Do("LocalGame.TBtnNext.OnClicked");

            player.Do("Shortcut.TBtnRef.OnClicked");
            var reference = Object.FindObjectOfType<RefGame>().Board;
            System.Func<int> placed = () => reference.BrdDisposer.Board.Cast<byte>().Count(b => b == 1 || b == 2);
            // The copied stones are Pebble_2D objects; placed counts grid cells holding 1 or 2, so
            // a taken stone drops out.
            Assert.All(reference.PebbleObjects.Values.Where(p => p.IsPlaced), p => Assert.IsType<Pebble_2D>(p));
            Assert.Equal(8, placed());

            player.Do("RefGame.TBtnPrev.OnClicked");
            Assert.Equal(7, placed());
            player.Do("RefGame.TBtnNext.OnClicked");
            Assert.Equal(8, placed());

            // Black's try at 2,1 takes the white stone at 1,1, as move 9 does on the main board.
            player.Do(Game.Tap("RefGame.Board.BrdReceiver", reference.Coordinates[2, 1]));
            // The stone is placed on OK, as order 9 after the eight copied moves; nine were played
            // and one was taken, so eight remain.
            player.Do("RefGame.TBtnOk.OnClicked");
            Assert.Equal(PebbleColor.Black, reference.PebbleObjects[9].CurrentSequence.Color);
            Assert.Equal(9, reference.PebbleObjects[8].DeadOrder);
            Assert.Equal(8, placed());
            Assert.Equal(3, Point(reference, 1, 1));   // taken, and white may not retake at once

            // A tap on the ko retake leaves the cursor on the nearest allowed point (0,0 would be suicide).
            player.Do(Game.Tap("RefGame.Board.BrdReceiver", reference.Coordinates[1, 1]));
            player.Do("RefGame.TBtnOk.OnClicked");
            var retake = reference.PebbleObjects[10].CurrentSequence;
            // Every point beside 1,1 is occupied, and of its diagonals 2,0 and 2,2 hold white
            // stones, so 0,2 is left; after this white move the ko mark at 1,1 is gone.
            Assert.Equal((PebbleColor.White, 0, 2), (retake.Color, retake.CoorX, retake.CoorY));
            Assert.Equal(0, Point(reference, 1, 1));

            // Reset returns to the copied position of move 8, with the white stone at 1,1 back and
            // black's try at 2,1 gone.
            player.Do("RefGame.TBtnRest.OnClicked");
            Assert.Equal(8, placed());
            Assert.Equal(2, Point(reference, 1, 1));
            Assert.Equal(0, Point(reference, 2, 1));
        }
    }
}
