/*
 * Drives the settings page and my page through typed player actions, and checks each result in up
 * to three places: the Confirm popup's message, the test server's row for the user, and what the
 * device keeps for the next start. Every test derives from ServerTest, so before its first line
 * runs the data folder is empty and the server is running. Lobby and Personal then log a stored
 * user in with the help slides already seen and the notices closed. Find and Message read back
 * whatever is on screen and give null when nothing is there. Favourite turns a name into the row
 * index that a typed path needs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Xunit;
using Setting = Veltafen.Client.HandTalk.Controllers.SettingPage;

namespace HandTalk.Tests
{
    /// <summary>The settings page (options, personal, e-mail, logout and dropout) and my page.</summary>
    public class SettingTests : ServerTest
    {
        /// <summary>
        /// Logs the user in through Lobby, opens settings and switches the personal tab on, so
        /// tests using it begin at the personal view with nothing changed.
        /// </summary>
        HandTalk.Host.Player Personal(string code)
        {
            var player = Lobby(code);
            player.Do("Lobby.SettingClicked");
            player.Do("Controller.TabPersonal.TglTab.value = true");
            return player;
        }

        /// <summary>
        /// FindObjectOfType returns null when no such object is active, which lets the tests assert
        /// with Null or NotNull that a popup or page has closed or opened.
        /// </summary>
        static T Find<T>() where T : Object
        {
            return Object.FindObjectOfType<T>();
        }

        static string Message()
        {
            // Gives null when no Confirm popup is open, so an equality check against an expected
            // message also fails when no popup appeared at all.
            var confirm = Find<Confirm>();
            return confirm == null ? null : confirm.LblDesc.text;
        }

        /// <summary>The index of a player's check box in the favourites list.</summary>
        static int Favourite(string name)
        {
            // The favourites are the grid's children in display order, and each child carries a
            // CheckBox whose Text is the player's name.
            var items = Find<Setting.PersonalView>().SltFavorite.LsvView.GrdBox.transform;
            // First throws when no row has the name, so a missing favourite fails here instead of
            // tapping the wrong row. The index fills paths such as GrdBox.N.CheckBox.
            return Enumerable.Range(0, items.childCount).First(i => items.GetChild(i).GetComponent<CheckBox>().Text == name);
        }

        [Fact]
        public void OptionsAreSavedHereAndOnTheServerAndTheNextStartReadsThemBack()
        {
            var player = Lobby("100001");
            player.Do("Lobby.SettingClicked");
            // Slider values are fractions of their range. The readback below expects 0.5 to show 3
            // sec, 0.25 to show x2 and 0.4 to show Top 2.
            player.Do("OptionView.SldInterval.SldUISlider.value = 0.5");
            player.Do("OptionView.SldSensitivity.SldUISlider.value = 0.25");
            player.Do("OptionView.SldStatistics.SldUISlider.value = 0.4");
            player.Do("OptionView.CkbSoundEffect.TglBullet.value = false");
            player.Do("OptionView.CkbVibrate.TglBullet.value = false");
            player.Do("OptionView.CkbPush.TglBullet.value = false");
            player.Do("Shortcut.TBtnSave.OnClicked");

            Assert.Equal(StringGetter.Get("message/settingsuccess"), Message());
            // Statistics and push are kept on the server: the 0.4 slider is stored as a count of 2
            // and push off as GCM_FLAG 0.
            Assert.Equal("2", User("100001")["VIEW_STATISTICS_COUNT"]);
            Assert.Equal("0", User("100001")["GCM_FLAG"]);

            // Logging in again goes through Game.Start and builds a new program, so the values on
            // screen come from what the save stored and not from the page left open.
            player = Lobby("100001");
            player.Do("Lobby.SettingClicked");
            var screen = player.Show();
            Assert.Contains("SldInterval/LblValue: 3 sec", screen);
            Assert.Contains("SldSensitivity/LblValue: x2", screen);
            Assert.Contains("SldStatistics/LblValue: Top 2", screen);
            var options = Find<Setting.OptionView>();
            Assert.False(options.CkbSoundEffect.Selected);
            Assert.False(options.CkbVibrate.Selected);
            Assert.False(options.CkbPush.Selected);
            // For a logged-in user the covers stay hidden. The offline guest test expects them
            // shown.
            Assert.False(options.GbjCovers.activeSelf);
        }

        [Fact]
        public void ASaveCutOffFromTheServerIsRetriedAndThenEnds()
        {
            var player = Lobby("100001");
            player.Do("Lobby.SettingClicked");
            player.Do("OptionView.CkbPush.TglBullet.value = false");
            // With the server down the save's request fails, and the Confirm popup offers a retry
            // instead of the success message.
            Server.Down = true;
            player.Do("Shortcut.TBtnSave.OnClicked");
            Assert.Equal(StringGetter.NetworkXStrRetry(), Message());

            // The server comes back before retry is pressed, so the repeated request goes through.
            // The success message and GCM_FLAG 0 show that the same save was sent again.
            Server.Down = false;
            player.Do("Confirm.TBtn1.OnClicked");
            Assert.Equal(StringGetter.Get("message/settingsuccess"), Message());
            Assert.Equal("0", User("100001")["GCM_FLAG"]);
            // IsLoading false shows that the loading state raised for the request was cleared
            // after the retry.
            Assert.False(SceneMng.Instance.IsLoading);
        }

        [Fact]
        public void AGuestOfflineSeesTheServerOptionsCoveredAndSavesTheRestHere()
        {
            Stored("100001");
            // Stopping the server before the start makes the start's request fail. TBtn2 on that
            // prompt leads on to LocalMode without a login.
            Server.Stop();
            var player = Start();
            player.Do("Confirm.TBtn2.OnClicked");
            Assert.Equal("LocalMode", Application.loadedLevelName);

            player.Do("Shortcut.SettingClicked");
            // The covers hide the options that need the server.
            Assert.True(Find<Setting.OptionView>().GbjCovers.activeSelf);
            player.Do("OptionView.CkbVibrate.TglBullet.value = false");
            // Save is called directly on the view here, not through the Shortcut button used
            // online.
            player.Do("OptionView.Save");

            Assert.Equal(StringGetter.Get("message/settingsuccess"), Message());
            // The vibrate choice still reaches UserConfig on the device even though no server
            // answers.
            Assert.False(UserConfig.LoadIsVibrateEffect());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void GradeAndFavouritePlayersShowAndChangeOnTheServer()
        {
            var player = Personal("100001");
            var personal = Find<Setting.PersonalView>();
            // The grade and favourites come from the user's server row. Favourites are read back
            // as one semicolon-joined string.
            Assert.Equal("2d", personal.SltGrade.GetGrade());
            Assert.Equal("Cho Minho;Han Sejin", personal.SltFavorite.GetSelectedList());

            // Choosing the prefix at index 2 replaces the second box's items with the pro grades,
            // which is what makes 3p selectable in the next step.
            player.Do("PersonalView.SltGrade.PulBox1.value = " + Veltafen.Client.HandTalk.Models.User.GradePrefixList[2]);
            Assert.Equal(Veltafen.Client.HandTalk.Models.User.GradeProList, personal.SltGrade.PulBox2.items);
            player.Do("PersonalView.SltGrade.PulBox2.value = 3p");
            // One favourite is unticked and another ticked through their check box toggles, using
            // row indexes found by name.
            player.Do("PersonalView.SltFavorite.LsvView.GrdBox." + Favourite("Han Sejin") + ".CheckBox.TglBullet.value = false");
            player.Do("PersonalView.SltFavorite.LsvView.GrdBox." + Favourite("Li Wen") + ".CheckBox.TglBullet.value = true");
            player.Do("Shortcut.TBtnSave.OnClicked");

            Assert.Equal(StringGetter.Get("message/settingsuccess"), Message());
            Assert.Equal("3p", User("100001")["USER_GRADE"]);
            Assert.Equal("Cho Minho;Li Wen", User("100001")["FAVORITES"]);
            // GameMng's current user also takes the new grade, not only the server row.
            Assert.Equal("3p", GameMng.Instance.currentUser.GradeStr);
        }

        [Fact]
        public void EmailConfirmationRequestIsSentThenFullThenRefused()
        {
            // A name with a quote in it, an address whose domain ends in four letters.
            User("100002")["USER_NAME"] = "O'Neil";
            var player = Personal("100002");
            player.Do("PersonalView.TBtnAccountSet.OnClicked");
            player.Do("Account.IpiEmail.value = lee@example.info");
            player.Do("Account.TBtnSubmit.OnClicked");

            // The success message is followed by a request count that starts at 1, so StartsWith
            // checks only the message and the start of the count.
            Assert.StartsWith(StringGetter.Get("message/emailconfirmrequestok") + " [231f20](1" + StringGetter.Get("word/count2"), Message());
            Assert.Equal("lee@example.info", User("100002")["EMAIL"]);
            // EMAIL_CONFIRM 1 is the state that the next visit reads as waiting for confirmation.
            Assert.Equal("1", User("100002")["EMAIL_CONFIRM"]);
            player.Do("Confirm.TBtn1.OnClicked");
            // Closing the success message also closes the whole settings page, so no settings
            // Controller is left.
            Assert.Null(Find<Setting.Controller>());

            // Waiting for confirmation: the request goes again for the stored address.
            Server.Settings["emailRequestsPerDay"] = "1";
            // With the limit set to one request a day and one already made, the next request is
            // refused as full.
            player.Do("Lobby.SettingClicked");
            player.Do("Controller.TabPersonal.TglTab.value = true");
            Assert.Contains("LblAccountDesc: " + StringGetter.Get("message/accountnotconfirm"), player.Show());
            player.Do("PersonalView.TBtnAccountSet.OnClicked");
            player.Do("Account.TBtnSubmit.OnClicked");
            Assert.Equal(StringGetter.Get("message/emailconfirmrequestfull"), Message());
            player.Do("Confirm.TBtn1.OnClicked");

            // Another account took the address meanwhile.
            lock (Server.Sync)
                User("100001")["EMAIL"] = "lee@example.info";
            player.Do("PersonalView.TBtnAccountSet.OnClicked");
            // The per-day limit is still used up, yet the refusal now is the taken-address
            // message, so the address check is made before the count.
            player.Do("Account.TBtnSubmit.OnClicked");
            Assert.Equal(StringGetter.Get("message/emailconfirmrequestno"), Message());
        }

        [Fact]
        public void LogoutWithAnEmailAndDropoutClearThisDeviceAndQuitAndTheNextStartSignsUp()
        {
            // A match stored on the device beforehand lets the test check that logout removes the
            // user's local data.
            LocalRepository.Instance.SaveMatch(new MatchInfo { MatchNo = 7, MatchTitle = "Kept", MatchDate = new System.DateTime(2024, 3, 1) },
                new List<Sequence> { new Sequence { Order = 1, CoorX = 3, CoorY = 3, Color = PebbleColor.Black } }, "100001");
            var player = Personal("100001");
            player.Do("PersonalView.TBtnLogout.OnClicked");
            Assert.Equal(StringGetter.Get("message/logoutdesc"), Message());
            player.Do("Confirm.TBtn1.OnClicked");

            Assert.True(Engine.HasQuit);
            // An account that has an e-mail stays on the server after logout. Only the device is
            // cleared.
            Assert.NotNull(User("100001"));
            Assert.Empty(UserConfig.LoadUserCode());
            Assert.Empty(LocalRepository.Instance.LoadMatchList(1, "100001"));
            // With no stored user code, the door at the next start leads to the Join2 sign-up
            // scene.
            player = Start();
            player.Do("Intro.DoorClicked");
            Assert.Equal("Join2", Application.loadedLevelName);

            // A user with no e-mail is warned that logging out deletes the account.
            player = Personal("100002");
            // Without an e-mail the popup shows the warning instead. Accepting it deletes the
            // user's server row and clears the stored agreement version as well as the user code.
            player.Do("PersonalView.TBtnLogout.OnClicked");
            Assert.Equal(StringGetter.Get("message/logoutwarnning"), Message());
            player.Do("Confirm.TBtn1.OnClicked");

            Assert.True(Engine.HasQuit);
            Assert.Null(User("100002"));
            Assert.Empty(UserConfig.LoadUserCode());
            Assert.Empty(UserConfig.LoadAgreementVersion());
        }

        [Fact]
        public void MyPageShowsLevelPointsSavedGamesChallengesAndTheWeeklyGraph()
        {
            var player = Lobby("100001");
            player.Do("UserInfoControl.My_Clicked");

            var screen = player.Show();
            // The level is shown as the full grade name for the stored grade, and the points are
            // shown with a thousands separator.
            Assert.Contains("IpiLevel/GbjContent/0: " + Veltafen.Client.HandTalk.Models.User.GetFullGrade("15k"), screen);
            Assert.Contains("IpiPoint/GbjContent/0: 1,200", screen);
            Assert.Contains("IpiSaved/GbjContent/0: " + Server.Tables["saved"].Count(s => s["USER_CODE"] == "100001"), screen);
            // The challenge count leaves out games whose GAME_INFORMATION is 3 and games still at
            // turn 0.
            Assert.Contains("IpiChallenge/GbjContent/0: " + Server.Tables["challengeGames"].Count(g => g["USER_CODE"] == "100001" && g["GAME_INFORMATION"] != "3" && g["PROGRESSED_TURN"] != "0"), screen);
            // The week labels run from oldest to newest: week 4 is at index 0 and week 1 at index
            // 3.
            foreach (var week in new[] { 4, 3, 2, 1 })
                Assert.Contains("GbjOrdinal/" + (4 - week) + ": " + week + StringGetter.Get("word/weekbeforeending"), screen);
            var graph = Find<Veltafen.Client.HandTalk.Controllers.ChallengeMode.RankMineView>().Graph;
            // Each of the three graph lines has four children, one per week shown.
            Assert.All(new[] { graph.GbjLineA, graph.GbjLineB, graph.GbjLineC }, line => Assert.Equal(4, line.transform.childCount));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AConfirmedAddressRegistersANewPassword()
        {
            var player = Personal("100001");
            player.Do("PersonalView.TBtnAccountSet.OnClicked");
            // A confirmed address is filled in and covered, so only the two password fields are
            // typed.
            Assert.True(Find<Account>().GbjEmailCover.activeSelf);
            Assert.Equal("kim@example.com", Find<Account>().IpiEmail.value);
            player.Do("Account.IpiPwd1.value = newpass123");
            player.Do("Account.IpiPwd2.value = newpass123");
            player.Do("Account.TBtnSubmit.OnClicked");

            Assert.Equal(StringGetter.Get("message/accountsuccess"), Message());
            Assert.Equal("newpass123", User("100001")["PASSWORD"]);
        }

        [Fact]
        public void ADuplicateEmailIsRefusedByTheCheckAndIsNotRequested()
        {
            var player = Personal("100002");
            player.Do("PersonalView.TBtnAccountSet.OnClicked");
            // This address differs from another user's stored one only in letter case, and the
            // check still refuses it, so the comparison ignores case.
            player.Do("Account.IpiEmail.value = Kim@example.com");
            player.Do("Account.TBtnIdCheck.OnClicked");
            Assert.Equal(StringGetter.Get("message/emailno"), Find<Account>().LblMessage.text);

            // Submitting after a refused check keeps the Account page open with the same message
            // and changes neither user's server row.
            player.Do("Account.TBtnSubmit.OnClicked");
            Assert.NotNull(Find<Account>());
            Assert.Equal(StringGetter.Get("message/emailno"), Find<Account>().LblMessage.text);
            Assert.Equal("", User("100002")["EMAIL"]);
            Assert.Equal("kim@example.com", User("100001")["EMAIL"]);
        }
    }
}
