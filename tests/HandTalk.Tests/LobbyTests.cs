using System.Linq;
using UnityEngine;
using Veltafen.Client.HandTalk.Controllers.Misc;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Popups;
using Xunit;

namespace HandTalk.Tests
{
    public class LobbyTests : ServerTest
    {
        /// <summary>The notice on screen: the first has no link to follow, the second has one.</summary>
        static string NoticeShown(HandTalk.Host.Player player)
        {
            var screen = player.Show();
            return !screen.Contains("ImageNotice/TBtnEnough") ? null : screen.Contains("ImageNotice/TBtnDetail") ? "2" : "1";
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
            Assert.Equal("1", NoticeShown(player));
            player.Do("ImageNotice.TBtnEnough.OnClicked");
            Assert.Equal("2", NoticeShown(player));
            player.Do("ImageNotice.Close");
            Assert.Null(Object.FindObjectOfType<ImageNotice>());

            player.Do("Lobby.PostClicked");
            Assert.Contains("Welcome gift", player.Show());
            Assert.False(SceneMng.Instance.IsLoading);
            player.Do("ScrollList.LsvOptions.GrdBox.0.PostItem.Confirm.OnClicked");
            Assert.DoesNotContain("Welcome gift", player.Show());
            Assert.False(SceneMng.Instance.IsLoading);
            Assert.Equal("530", User("100001")["PEBBLE"]);

            // Next visit: no help, and the notice hidden for today stays hidden.
            player = Start();
            player.Do("Intro.DoorClicked");
            Assert.Null(Object.FindObjectOfType<HelpSlide>());
            Assert.Equal("2", NoticeShown(player));
            player.Do("ImageNotice.Close");

            // A double tap: both taps are taken in one frame.
            var lobby = Object.FindObjectOfType<Lobby>();
            lobby.ChallengeClicked();
            lobby.ChallengeClicked();
            player.Settle();
            Assert.Equal("ChallengeMode", Application.loadedLevelName);
            Assert.False(SceneMng.Instance.IsLoading);
            Assert.Equal(530UL, GameMng.Instance.currentUser.Fundage);
        }
    }
}
