/*
 * Drives study mode through typed player paths and compares what the lists, popups and board show
 * with the test server's tables. Rows reads a list's labels from whichever of three item types
 * each row carries. Tap finds a row by that text and builds the click path from the row's
 * list-item type. ScrollPastTheEnd moves the grid far past its rows and raises the drag-finished
 * event. Notations, Matching and ProMove work out the expected results from the same tables the
 * server serves, so the assertions follow the seeded data. Board reads the study game's board and
 * needs a game to be open.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.Controllers.GameView;
using Veltafen.Client.HandTalk.Controllers.StudyMode;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Xunit;
using Shortcut = Veltafen.Client.HandTalk.Controllers.GameView.Shortcut;
using StudyController = Veltafen.Client.HandTalk.Controllers.StudyMode.Controller;

namespace HandTalk.Tests
{
    /// <summary>Study mode: browsing, searching, buying and the saved notations; studying and replaying one.</summary>
    public class StudyTests : ServerTest
    {
        /// <summary>
        /// Typed paths to the three lists: category browsing, search results and saved notations.
        /// Each ends at the LsvView whose GrdBox holds the rows.
        /// </summary>
        const string Category = "Controller.CategoryView.LsvView", Search = "Controller.SearchView.LsvView", Save = "Controller.SaveView.LsvView";

        /// <summary>The user logs in (help slides seen, notices closed) and opens study mode.</summary>
        HandTalk.Host.Player OpenStudy(string user)
        {
            var player = Lobby(user);
            player.Do("Lobby.StudyClicked");
            return player;
        }

        /// <summary>The rows a list shows: a category's name or a notation's title.</summary>
        static List<string> Rows(HandTalk.Host.Player player, string list)
        {
            // The dotted path to the row grid is split into parts, which Resolve follows to the
            // UIGrid.
            var parts = (list + ".GrdBox").Split('.');
            // Each child is read as a category item, then a notation item, then a saved item. A
            // child with none of the three throws on the last GetComponent, so an unexpected row
            // fails here.
            return ((UIGrid)player.Resolve(parts, parts.Length)).transform.Cast<Transform>().Select(t => t.GetComponent<ContestCategoryItem>()?.LblCategory.text
                ?? t.GetComponent<ContestScriptItem>()?.LblTitle.text ?? t.GetComponent<ContestSavedItem>().LblTitle.text).ToList();
        }

        /// <summary>Taps the row with the given text.</summary>
        static void Tap(HandTalk.Host.Player player, string list, string row)
        {
            // IndexOf gives -1 when no row has the text. The assertion message names the row so
            // the failure shows which tap could not be made.
            int i = Rows(player, list).IndexOf(row);
            Assert.True(i >= 0, row);
            var parts = (list + ".GrdBox." + i).Split('.');
            // The row's AbstractListItem type name completes the click path, for example
            // GrdBox.3.ContestScriptItem.OnClicked for a notation row.
            player.Do(list + ".GrdBox." + i + "." + ((GameObject)player.Resolve(parts, parts.Length)).GetComponent<AbstractListItem>().GetType().Name + ".OnClicked");
        }

        /// <summary>The player drags the rows well past the last one (3000 is more than two pages of rows) and lets go.</summary>
        static void ScrollPastTheEnd(HandTalk.Host.Player player, string list)
        {
            // The grid is moved 3000 units up and the drag-finished event is raised as if the
            // finger let go there. The paging tests show that letting go before the end loads
            // nothing.
            player.Do(list + ".GrdBox.transform.localPosition = 0,3000,0");
            player.Do(list + ".ScvView.onDragFinished.Invoke");
        }

        /// <summary>The notations of the study lists that match, newest first.</summary>
        List<Dictionary<string, string>> Notations(System.Func<Dictionary<string, string>, bool> where)
        {
            // Rows with an empty CATEGORY_NO belong to no study list and are left out. Newest
            // first is the descending order of the MATCH_DATE strings.
            return Server.Tables["notations"].Where(n => n["CATEGORY_NO"] != "" && where(n)).OrderByDescending(n => n["MATCH_DATE"]).ToList();
        }

        /// <summary>The listed notations a search word finds in their title, place, players or championship.</summary>
        List<string> Matching(string word)
        {
            // A notation matches when any of the five columns contains the word, ignoring case.
            // Only titles come back, in the order Notations gives.
            return Notations(n => new[] { "MATCH_TITLE", "MATCH_PLACE", "BLACK_PLAYER", "WHITE_PLAYER", "CHAMPIONSHIP" }
                .Any(c => n[c].IndexOf(word, System.StringComparison.OrdinalIgnoreCase) >= 0)).Select(n => n["MATCH_TITLE"]).ToList();
        }

        /// <summary>The pro move of a turn, on the board's grid.</summary>
        int[] ProMove(string matchNo, int turn)
        {
            // MOVES holds semicolon-separated x,y pairs with turn 1 first, so turn N is at index
            // N-1.
            var xy = Server.Tables["notations"].First(n => n["MATCH_NO"] == matchNo)["MOVES"].Split(';')[turn - 1].Split(',').Select(int.Parse).ToArray();
            // The stored coordinates are centred on the board's middle. Adding 9 to x and taking y
            // from 9 maps them to grid indexes, so -3,2 becomes 6,7.
            return new[] { xy[0] + 9, 9 - xy[1] };
        }

        static Mother Board
        {
            // Throws when no ContestGame is loaded, so read it only after a study game has opened.
            get { return Object.FindObjectOfType<ContestGame>().Board; }
        }

        [Fact]
        public void BrowsingGoesFromCategoriesToNotationsAndBackUpOneLevel()
        {
            var player = OpenStudy("100001");
            // The top level lists each category row's CATEGORY_LIST in table order.
            Assert.Equal(Server.Tables["categories"].Select(c => c["CATEGORY_LIST"]), Rows(player, Category));

            Tap(player, Category, "Recent games");
            Assert.Equal(Notations(n => n["CATEGORY_NO"] == "12").Select(n => n["MATCH_TITLE"]), Rows(player, Category));
            player.Do("Shortcut.Back_Clicked");

            Tap(player, Category, "Korean players");
            // This category lists people from the players table, not notations.
            Assert.Equal(Server.Tables["players"].Where(p => p["CATEGORY_NO"] == "21").Select(p => p["NAME"]), Rows(player, Category));
            Tap(player, Category, "Park Doyun");
            // A player's row lists the notations in which that player took either colour.
            Assert.Equal(Notations(n => n["BLACK_PLAYER"] == "Park Doyun" || n["WHITE_PLAYER"] == "Park Doyun").Select(n => n["MATCH_TITLE"]), Rows(player, Category));
            player.Do("Shortcut.Back_Clicked");
            Assert.Contains("Park Doyun", Rows(player, Category));
            // Each Back goes up one level. At the top level the exit button is shown.
            player.Do("Shortcut.Back_Clicked");
            Assert.Contains("Korean players", Rows(player, Category));
            Assert.Contains("Shortcut/TBtnExit", player.Show());

            Tap(player, Category, "Domestic championships");
            Assert.Equal(new[] { "Korean League", "Myungin" }, Rows(player, Category));
            Tap(player, Category, "Myungin");
            Assert.Equal(Notations(n => n["CHAMPIONSHIP"] == "Myungin").Select(n => n["MATCH_TITLE"]), Rows(player, Category));
            Assert.False(Veltafen.Client.HandTalk.Managers.SceneMng.Instance.IsLoading);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ScrollingPastTheEndLoadsTheNextPageOnce()
        {
            var player = OpenStudy("100001");
            Tap(player, Category, "Title matches");
            var titles = Notations(n => n["CATEGORY_NO"] == "11").Select(n => n["MATCH_TITLE"]).ToList();
            // Twelve notations with pages of ten, so the first load shows ten rows and two are
            // left for the next page.
            Assert.Equal(12, titles.Count);
            Assert.Equal(titles.Take(10), Rows(player, Category));

            // Let go before the end: nothing more loads.
            player.Do(Category + ".ScvView.onDragFinished.Invoke");
            // Letting go without scrolling past the end loads nothing more.
            Assert.Equal(10, Rows(player, Category).Count);

            ScrollPastTheEnd(player, Category);
            Assert.Equal(titles, Rows(player, Category));
            // A second scroll past the end finds no further page and adds nothing, so no row is
            // listed twice.
            ScrollPastTheEnd(player, Category);
            Assert.Equal(titles, Rows(player, Category));

            // The top list takes no page: it is never repeated.
            player.Do("Shortcut.Back_Clicked");
            // At the top level scrolling adds no rows, and the count stays that of the categories
            // table.
            ScrollPastTheEnd(player, Category);
            Assert.Equal(Server.Tables["categories"].Count, Rows(player, Category).Count);
        }

        [Fact]
        public void SearchListsTheMatchingNotationsPagedAndANewWordStartsAgain()
        {
            var player = OpenStudy("100001");
            player.Do("Controller.TabSearch.TglTab.value = true");
            player.Do("Controller.SearchView.InpSearch.value = Se");
            player.Do("Controller.SearchView.BtnSearch.OnClicked");
            var found = Matching("Se");
            // Between 11 and 19 hits fills exactly two pages of ten, so one extra load is
            // exercised.
            Assert.InRange(found.Count, 11, 19);
            Assert.Equal(found.Take(10), Rows(player, Search));

            ScrollPastTheEnd(player, Search);
            Assert.Equal(found, Rows(player, Search));
            ScrollPastTheEnd(player, Search);
            Assert.Equal(found, Rows(player, Search));

            // A new word, then a scroll, lists the new word's first page.
            player.Do("Controller.SearchView.InpSearch.value = Myungin");
            // The word is changed without pressing search, and the scroll then lists the new
            // word's first page in place of the old rows. The full list is compared, so the new
            // word has at most ten hits.
            ScrollPastTheEnd(player, Search);
            Assert.Equal(Matching("Myungin"), Rows(player, Search));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void SearchRefusesAWordOfFewerThanTwoLettersOncePunctuationIsStripped()
        {
            var player = OpenStudy("100001");
            player.Do("Controller.TabSearch.TglTab.value = true");
            player.Do("Controller.SearchView.InpSearch.value = S.e");
            player.Do("Controller.SearchView.BtnSearch.OnClicked");
            // The dot is stripped before searching, and the input is rewritten to show the
            // stripped word.
            Assert.Equal("Se", Object.FindObjectOfType<SearchView>().InpSearch.value);
            var found = Rows(player, Search);
            Assert.Equal(Matching("Se").Take(10), found);
            player.Wait(3);

            // Refused: the input keeps the stripped word and the list is not asked for again. The code shows no message.
            foreach (var (word, left) in new[] { ("ㅎ-ㅎ", ""), (" (x) ", "x") })
            {
                // The first word strips to nothing and the second to x, both fewer than two
                // letters, so the rows from the earlier search stay.
                player.Do("Controller.SearchView.InpSearch.value = " + word);
                player.Do("Controller.SearchView.BtnSearch.OnClicked");
                Assert.Equal(left, Object.FindObjectOfType<SearchView>().InpSearch.value);
                Assert.Equal(found, Rows(player, Search));
            }
            Assert.Null(Object.FindObjectOfType<Confirm>());
        }

        [Fact]
        public void AFreeNotationOpensDimmedAndIsSavedForNoPebbles()
        {
            var player = OpenStudy("100001");
            Tap(player, Category, "Recent games");
            Tap(player, Category, "Korean League round 1");
            // A free notation's price box is drawn at half alpha.
            Assert.Equal(0.5f, Object.FindObjectOfType<StudyScriptDetail>().LblPrice.parent.alpha);
            player.Do("StudyScriptDetail.BtnSave.OnClicked");
            player.Do("UsePebble.TBtnOk.OnClicked");
            player.Do("Confirm.TBtn1.OnClicked");

            // The balance stays at 500, so saving a free notation costs nothing.
            Assert.Equal("500", User("100001")["PEBBLE"]);
            player.Do("Controller.TabSave.TglTab.value = true");
            Assert.Equal("Korean League round 1", Rows(player, Save)[0]);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void BuyingANotationPaysItsPriceSavesItForReplayAndShowsItSaved()
        {
            var player = OpenStudy("100001");
            Tap(player, Category, "Title matches");
            Tap(player, Category, "12th Spring Cup final, game 2");
            // The detail shows the price of 20 pebbles before the purchase.
            Assert.Contains("StudyScriptDetail/GbjPrice/LblPrice: 20", player.Show());
            player.Do("StudyScriptDetail.BtnSave.OnClicked");
            player.Do("UsePebble.TBtnOk.OnClicked");
            Assert.Contains(StringGetter.Get("message/savesuccess"), player.Show());
            player.Do("Confirm.TBtn1.OnClicked");

            // 500 less 20 leaves 480. The server row and the user info label agree.
            Assert.Equal("480", User("100001")["PEBBLE"]);
            Assert.Contains("UserInfoControl/GbjFundage/LblFundage: 480", player.Show());
            Assert.Contains(Server.Tables["saved"], s => s["USER_CODE"] == "100001" && s["MATCH_NO"] == "1002");
            // The bought notation is also stored on the device with all 56 moves, which the
            // offline replay needs.
            var stored = LocalRepository.Instance.LoadMatch(1002);
            Assert.Equal(56, stored.LastTurn);
            Assert.Equal(56, LocalRepository.Instance.LoadSequence(1002).Count);
            var row = Object.FindObjectOfType<CategoryView>().LsvView.GrdBox.transform.GetChild(Rows(player, Category).IndexOf("12th Spring Cup final, game 2"));
            // Once the notation is saved, the row's pebble button is hidden.
            Assert.False(row.GetComponent<ContestScriptItem>().BtnPebble.gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TooFewPebblesShowsTheLackMessageAndSavesNothing()
        {
            var player = OpenStudy("100003");
            Tap(player, Category, "Title matches");
            // The row's pebble button is tapped directly, without opening the detail.
            player.Do(Category + ".GrdBox.0.ContestScriptItem.BtnPebble.OnClicked");

            Assert.Equal(StringGetter.Get("message/lackpebble"), Object.FindObjectOfType<Confirm>().LblDesc.text);
            // The lack message is shown in place of the purchase popup, and no saved row is added
            // on the server.
            Assert.Null(Object.FindObjectOfType<UsePebble>());
            Assert.DoesNotContain(Server.Tables["saved"], s => s["USER_CODE"] == "100003");
        }

        [Fact]
        public void SavedTabListsTheStudyCountsAndOpensTheDetailWithItsGraph()
        {
            var player = OpenStudy("100001");
            player.Do("Controller.TabSave.TglTab.value = true");
            // Saved notations, newest first. An empty label marks one still under study and the
            // complete label marks the other.
            Assert.Equal(new[] { "12th Spring Cup final, game 3", "12th Spring Cup final, game 1" }, Rows(player, Save));
            var items = Object.FindObjectOfType<SaveView>().LsvView.GrdBox.gameObject.GetComponentsInChildren<ContestSavedItem>();
            Assert.Equal(2, items.Length);
            Assert.Equal("", items[0].LblLabel.text);
            Assert.Equal(StringGetter.Get("word/challenges/studycomplete"), items[1].LblLabel.text);

            // 1001: one round studied (7001), one under way at move 14 (7002).
            player.Do("Controller.SaveView.LsvView.GrdBox.1.ContestSavedItem.OnClicked");
            var detail = Object.FindObjectOfType<StudySavedDetail>();
            Assert.Equal("12th Spring Cup final, game 1", detail.LblMatchTitle.text);
            Assert.StartsWith("14", detail.LblCurrentTurn.text);
            var studied = Server.Tables["predictions"].Where(p => p["GAME_NO"] == "7001").ToList();
            // The success rate is the percentage of SUCCESS rows in the finished round, for
            // example 9 of 12 gives 75.
            var rate = 100.0 * studied.Count(p => p["RESULT"] == "SUCCESS") / studied.Count;
            // The round's end date, parsed with the server's format, is shown as yy.MM.dd under
            // the first bar.
            var ended = System.DateTime.ParseExact(Server.Tables["studyGames"].First(g => g["GAME_NO"] == "7001")["DATE"], Veltafen.Server.GameServer.DateFormat, null);
            Assert.Equal(ended.ToString("yy.MM.dd"), detail.Graph.GbjOrdinalBox.GetComponentsInChildren<UILabel>()[0].text);
            // The label is compared to one decimal place, so rounding on screen does not fail the
            // test.
            Assert.Equal(rate, double.Parse(detail.Graph.GbjBTextBox.GetComponentsInChildren<UILabel>()[0].text), 1);
            // Only one round has finished, so the second date label is empty.
            Assert.Equal("", detail.Graph.GbjOrdinalBox.GetComponentsInChildren<UILabel>()[1].text);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void StudyingPlacesTheMovesSoFarPredictsWithHintsAndStatisticsAndEndsWithTheSummary()
        {
            // The stored play time is 3 seconds, the same amount each turn below waits before
            // moving.
            UserConfig.SavePlaySec(3);
            var player = OpenStudy("100001");
            player.Do("Controller.TabSave.TglTab.value = true");
            player.Do("Controller.SaveView.LsvView.GrdBox.0.ContestSavedItem.OnClicked");
            // Choosing white makes black's first move be played before the user's turn.
            player.Do("StudySavedDetail.RdoWhite.TglBullet.value = true");
            player.Do("StudySavedDetail.BtnStudyView.OnClicked");

            // White: black's first move is placed, and it is white's turn with its hints shown.
            var game = Object.FindObjectOfType<ContestGame>().game;
            Assert.Equal(PebbleColor.White, game.PebbleColor);
            Assert.Equal("White", Server.Tables["studyGames"].First(g => g["MATCH_NO"] == "1003")["PEBBLE_COLOR"]);
            Assert.Equal(2, game.ProgressedTurn);
            Assert.Equal(1, Board.PebbleObjects.Count(p => p.Value.IsPlaced));
            Assert.Equal(3, Board.ReadyHints.Count);
            // Hints are children of the receiver whose names begin with hint. Turning the toggle
            // off deactivates all of them.
            Assert.Equal(3, Board.BrdReceiver.transform.Cast<Transform>().Count(t => t.name.StartsWith("hint") && t.gameObject.activeSelf));
            player.Do("Shortcut.CkbIsViewHint.TglBullet.value = false");
            Assert.Equal(0, Board.BrdReceiver.transform.Cast<Transform>().Count(t => t.name.StartsWith("hint") && t.gameObject.activeSelf));

            // The prediction's statistics stand as sticks, and the pro move follows.
            var pro = ProMove("1003", 2);
            // ForceMoveCursor puts the cursor on the pro's grid point, and OK submits it as the
            // prediction.
            player.Do($"ContestGame.Board.ForceMoveCursor({pro[0]}, {pro[1]})");
            player.Do("Shortcut.TBtnOk.OnClicked");
            // The expected stick count is the turn 2 CROWD entries cut to x,y, plus the pro move
            // turned back to centred coordinates, with each point counted once.
            var points = Server.Tables["notations"].First(n => n["MATCH_NO"] == "1003")["CROWD"].Split(';')[1].Split(' ')
                .Select(c => string.Join(",", c.Split(',').Take(2))).Append((pro[0] - 9) + "," + (9 - pro[1])).Distinct().Count();
            Assert.Equal(points, Board.BrdReceiver.gameObject.GetComponentsInChildren<Stick>().Length);
            // The pro's stone sits under key 2 at the pro's grid point.
            Assert.Equal(pro[0], Board.PebbleObjects[2].CurrentSequence.CoorX);
            Assert.Equal(pro[1], Board.PebbleObjects[2].CurrentSequence.CoorY);

            // Moves at the board's centre for up to 40 turns. The loop ends early once GameFinish
            // appears.
            for (int i = 0; i < 40 && Object.FindObjectOfType<GameFinish>() == null; i++)
            {
                player.Wait(3);
                player.Do("ContestGame.Board.ForceMoveCursor(9, 9)");
                player.Do("Shortcut.TBtnOk.OnClicked");
            }
            Assert.NotNull(Object.FindObjectOfType<GameFinish>());
            Assert.Equal("1", Server.Tables["studyGames"].First(g => g["MATCH_NO"] == "1003")["CLOSED"]);
            // The game ends at turn 62, and the server marks the round closed.
            Assert.Equal(62, Object.FindObjectOfType<ContestGame>().game.ProgressedTurn);
            Assert.Contains("GameFinish/LblMatchResult: Black resignation win", player.Show());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AWonPredictionShowsSuccessAndALostOneFailed()
        {
            UserConfig.SavePlaySec(3);
            var player = OpenStudy("100001");
            player.Do("Controller.TabSave.TglTab.value = true");
            player.Do("Controller.SaveView.LsvView.GrdBox.1.ContestSavedItem.OnClicked");
            player.Do("StudySavedDetail.BtnStudyView.OnClicked");
            // The round under way resumes at turn 15, after the moves already made.
            Assert.Equal(15, Object.FindObjectOfType<ContestGame>().game.ProgressedTurn);

            var pro = ProMove("1001", 15);
            player.Do($"ContestGame.Board.ForceMoveCursor({pro[0]}, {pro[1]})");
            Server.Down = true;   // the first try finds no network, the retry gets through
            player.Do("Shortcut.TBtnOk.OnClicked");
            Assert.Equal(StringGetter.NetworkXStrRetry(), Object.FindObjectOfType<Confirm>().LblDesc.text);
            Server.Down = false;
            player.Do("Confirm.TBtn1.OnClicked");
            // Matching the pro move shows success and hides the failed mark.
            Assert.True(Board.EftMessage.GbjSuccess.activeSelf);
            Assert.False(Board.EftMessage.GbjFailed.activeSelf);
            player.Wait(3);

            pro = ProMove("1001", 17);
            // For turn 17 the row is moved by one, wrapping at 19, so the guess misses the pro
            // move.
            player.Do($"ContestGame.Board.ForceMoveCursor({pro[0]}, {(pro[1] + 1) % 19})");
            player.Do("Shortcut.TBtnOk.OnClicked");
            Assert.True(Board.EftMessage.GbjFailed.activeSelf);
            Assert.False(Board.EftMessage.GbjSuccess.activeSelf);

            // The server holds SUCCESS for turn 15 and FAILED for turn 17 of round 7002. The turns
            // are sorted as numbers.
            Assert.Equal(new[] { "SUCCESS", "FAILED" }, Server.Tables["predictions"].Where(p => p["GAME_NO"] == "7002" && (p["TURN"] == "15" || p["TURN"] == "17"))
                .OrderBy(p => int.Parse(p["TURN"])).Select(p => p["RESULT"]));
        }

        [Fact]
        public void AppreciatingDownloadsANotationNotStoredAndReplaysItOffline()
        {
            var player = OpenStudy("100001");
            Assert.False(LocalRepository.Instance.ExistsMatch(1003, "100001"));
            player.Do("Controller.TabSave.TglTab.value = true");
            player.Do("Controller.SaveView.LsvView.GrdBox.0.ContestSavedItem.OnClicked");
            player.Do("StudySavedDetail.BtnLocalView.OnClicked");

            // Opening the local view stored the notation on the device, and play continues in
            // GameView as a local contest.
            Assert.True(LocalRepository.Instance.ExistsMatch(1003, "100001"));
            Assert.Equal("GameView", Application.loadedLevelName);
            Assert.Equal(GameKind.LocalContest, Object.FindObjectOfType<Shortcut>().gameKind);
            player.Do("LocalGame.TBtnNNNext.OnClicked");
            // After the button the turn label reads 62, the notation's last turn.
            Assert.Contains("LblTurn2: 62", player.Show());

            // Leaving goes back to the saved tab.
            player.Do("Shortcut.TBtnLeave.OnClicked");
            // Leaving asks for confirmation, and accepting it returns to StudyMode.
            player.Do("Confirm.TBtn1.OnClicked");
            Assert.Equal("StudyMode", Application.loadedLevelName);
            Assert.True(Object.FindObjectOfType<StudyController>().TabSave.IsSelected);
            Assert.Empty(Engine.Errors);
        }
    }
}
