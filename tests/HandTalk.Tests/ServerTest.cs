using System;
using Veltafen.Server;

namespace HandTalk.Tests
{
    /// <summary>A test with the game-server stand-in on 127.0.0.1:18080 (where content.xml points), freshly seeded.</summary>
    public abstract class ServerTest : IDisposable
    {
        protected readonly GameServer Server = new GameServer(18080);
        protected ServerTest()
        {
            Game.Install();
            Server.Start();
        }

        public void Dispose()
        {
            Server.Stop();
        }

        protected static HandTalk.Host.Player Start()
        {
            return Game.Start();
        }

        /// <summary>Stores what an earlier start would have: accepted agreements and, if given, a user code.</summary>
        protected void Stored(string userCode)
        {
            Veltafen.Client.HandTalk.Utils.UserConfig.SaveAgreementVersion(Server.Texts["agreement.version"]);
            Veltafen.Client.HandTalk.Utils.UserConfig.SavePersonalInfoVersion(Server.Texts["personalinfo.version"]);
            if (userCode != null)
                Veltafen.Client.HandTalk.Utils.UserConfig.SaveUserCode(userCode);
        }

        /// <summary>The stored user logs in with the help slides seen (all three unless some are given) and the lobby's notices closed.</summary>
        protected HandTalk.Host.Player Lobby(string code, params int[] helpsSeen)
        {
            Stored(code);
            foreach (var help in helpsSeen.Length > 0 ? helpsSeen : new[] { 1, 2, 3 })
                Veltafen.Client.HandTalk.Utils.UserConfig.SaveHelpOpen(help, true);
            var player = Start();
            player.Do("Intro.DoorClicked");
            while (UnityEngine.Object.FindObjectOfType<Veltafen.Client.HandTalk.Popups.ImageNotice>() != null)
                player.Do("ImageNotice.Close");
            return player;
        }

        protected System.Collections.Generic.Dictionary<string, string> User(string code)
        {
            return Server.Tables["users"].Find(u => u["USER_CODE"] == code);
        }
    }
}
