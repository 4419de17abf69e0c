using System.Linq;
using UnityEngine;
using Veltafen.Client.HandTalk.Controllers.Misc;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Xunit;

namespace HandTalk.Tests
{
    public class LobbyTests : ServerTest
    {
        static string NoticeShown()
        {
            var notice = Object.FindObjectOfType<ImageNotice>();
            var field = typeof(ImageNotice).GetField("m_nif", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return notice == null ? null : ((NoticeInfo)field.GetValue(notice)).no;
        }

        [Fact]
        public void HelpOnceThenPostsAndNoticesAndTheMailboxCreditsPebbles()
        {
            Stored("100001");
            var player = Start();
            player.Do("Intro.DoorClicked");

            // First visit: the help slides, and nothing else until they close.
            Assert.NotNull(Object.FindObjectOfType<HelpSlide>());
            Assert.Null(Object.FindObjectOfType<ImageNotice>());
            player.Do("HelpSlide.Close");

            Assert.True(Object.FindObjectOfType<Lobby>().GbjPostN.activeSelf);
            Assert.Equal("1", NoticeShown());
            player.Do("ImageNotice.TBtnEnough.OnClicked");
            Assert.Equal("2", NoticeShown());
            player.Do("ImageNotice.Close");
            Assert.Null(Object.FindObjectOfType<ImageNotice>());

            player.Do("Lobby.PostClicked");
            Assert.Contains("Welcome gift", player.Show());
            player.Do("ScrollList.LsvOptions.GrdBox.0.PostItem.Confirm.OnClicked");
            Assert.DoesNotContain("Welcome gift", player.Show());
            Assert.Equal("530", User("100001")["PEBBLE"]);

            // Next visit: no help, and the notice hidden for today stays hidden.
            player = Start();
            player.Do("Intro.DoorClicked");
            Assert.Null(Object.FindObjectOfType<HelpSlide>());
            Assert.Equal("2", NoticeShown());
            player.Do("ImageNotice.Close");

            player.Do("Lobby.ChallengeClicked");
            Assert.Equal("ChallengeMode", Application.loadedLevelName);
            Assert.Equal(530UL, GameMng.Instance.currentUser.Fundage);
        }
    }
}
