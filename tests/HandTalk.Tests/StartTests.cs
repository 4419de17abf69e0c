/*
 * Starts the program while no server runs. The start's request fails and a Confirm popup offers a
 * retry. Pressing it tries again and shows a new popup with the same network message.
 */
using UnityEngine;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Utils;
using Xunit;

namespace HandTalk.Tests
{
    /// <summary>
    /// Not a ServerTest: only Game.Install runs, so nothing answers the start's request.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartWithNoServerShowsTheNetworkPromptAndRetryTriesAgain()
        {
            Game.Install();
            var player = Game.Start();

            var screen = player.Show();
            Assert.Contains(StringGetter.NetworkXStr(), screen);
            Assert.Contains(StringGetter.Get("word/retry"), screen);
            var first = Object.FindObjectOfType<Confirm>();

            player.Do("Confirm.TBtn1.OnClicked");

            var again = Object.FindObjectOfType<Confirm>();
            Assert.NotNull(again);
            // NotSame shows that the retry built a new popup instead of leaving the first one
            // open.
            Assert.NotSame(first, again);
            Assert.Contains(StringGetter.NetworkXStr(), player.Show());
            Assert.Empty(Engine.Errors);
        }
    }
}
