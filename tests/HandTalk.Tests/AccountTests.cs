/*
 * Drives the account screens end to end through the player returned by Start, where each step is a
 * text naming an object and a member to click or set. Checks read the scene name from
 * Application.loadedLevelName, values saved on the device from UserConfig, and server records from
 * Server and User. Stored is given a code, or null, before a Start.
 */
using UnityEngine;
using Veltafen.Client.HandTalk.Controllers.Misc;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Utils;
using Xunit;

namespace HandTalk.Tests
{
    public class AccountTests : ServerTest
    {
        [Fact]
        public void FirstStartAsksForBothAgreementsOnceAndTheDoorOpensSignUp()
        {
            var player = Start();
            var screen = player.Show();
            // Only the first line of each agreement text is looked for on the screen.
            Assert.Contains(Server.Texts["agreement.txt"].Split('\n')[0], screen);
            Assert.Contains(Server.Texts["personalinfo.txt"].Split('\n')[0], screen);

            player.Do("ServiceAgreement.TBtnAgreement.OnClicked");
            // The popup stays after the first agreement and closes after the second, and the
            // version saved on the device then matches the server's.
            Assert.NotNull(Object.FindObjectOfType<ServiceAgreement>());
            player.Do("ServiceAgreement.TBtnPrivacy.OnClicked");
            Assert.Null(Object.FindObjectOfType<ServiceAgreement>());
            Assert.Equal(Server.Texts["agreement.version"], UserConfig.LoadAgreementVersion());

            // A second start with that version saved skips the agreements and shows the touch-me
            // message.
            player = Start();
            Assert.Null(Object.FindObjectOfType<ServiceAgreement>());
            Assert.Contains(StringGetter.Get("message/touchme"), player.Show());

            player.Do("Intro.DoorClicked");
            Assert.Equal("Join2", Application.loadedLevelName);
        }

        [Fact]
        public void SignUpChecksTheNameThenCreatesTheUserAndOpensTheLobby()
        {
            Stored(null);
            var player = Start();
            player.Do("Intro.DoorClicked");

            // Each name is checked in turn and the label must show the paired message; Kim is also
            // the name of user 100001, as the login test shows.
            foreach (var (name, message) in new[] { ("K", "message/nicklength"), ("Kim", "message/nickno"), ("Kㄱm", "message/nicknotvalid"), ("Choi", "message/nickok") })
            {
                player.Do("Join2.IpiUserName.value = " + name);
                player.Do("Join2.TBtnIdCheck.OnClicked");
                Assert.Equal(StringGetter.Get(message), Object.FindObjectOfType<Join2>().LblMessage.text);
            }

            player.Do("Join2.IpiUserName.value = Choi");
            player.Do("Join2.TBtnSubmit.OnClicked");

            Assert.Equal("Lobby", Application.loadedLevelName);
            // The new user's code is read back from the device and looked up on the server, and
            // the lobby labels must show that record's name, level and PEBBLE count.
            var code = UserConfig.LoadUserCode();
            Assert.Equal("Choi", User(code)["USER_NAME"]);
            var screen = player.Show();
            Assert.Contains("LblUserName: Choi", screen);
            Assert.Contains("LblLevel: " + User(code)["USER_LEVEL"], screen);
            Assert.Contains("LblFundage: " + User(code)["PEBBLE"], screen);
        }

        [Fact]
        public void TheStoredCodeLogsInAndAnUnknownCodeOpensSignUp()
        {
            Stored("100001");
            var player = Start();
            player.Do("Intro.DoorClicked");
            Assert.Equal("Lobby", Application.loadedLevelName);
            Assert.Equal("Kim", GameMng.Instance.currentUser.UserName);

            Stored("999999");
            player = Start();
            player.Do("Intro.DoorClicked");
            Assert.Equal("Join2", Application.loadedLevelName);
        }

        [Fact]
        public void AccountLinkMovesTheSeedUserHereAndAWrongPasswordShowsItsError()
        {
            Stored(null);
            var player = Start();
            player.Do("Intro.DoorClicked");
            player.Do("Join2.TBtnAccount.OnClicked");
            player.Do("Account.IpiEmail.value = kim@example.com");
            player.Do("Account.IpiPwd1.value = wrongpass1");
            player.Do("Account.TBtnSubmit.OnClicked");
            // A wrong password keeps the Account popup open with the PWDX error text; the correct
            // one puts code 100001 on the device and leaves its matches in the local repository.
            Assert.Equal(StringGetter.GetError(Veltafen.Client.HandTalk.DataAccess.ResultCode.PWDX), Object.FindObjectOfType<Account>().LblMessage.text);

            player.Do("Account.IpiPwd1.value = kimpass123");
            player.Do("Account.TBtnSubmit.OnClicked");

            Assert.Equal("Lobby", Application.loadedLevelName);
            Assert.Equal("100001", UserConfig.LoadUserCode());
            Assert.NotEmpty(Veltafen.Client.HandTalk.DataAccess.LocalRepository.Instance.LoadMatchList(1, "100001"));
        }
    }
}
