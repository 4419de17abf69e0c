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

        protected System.Collections.Generic.Dictionary<string, string> User(string code)
        {
            return Server.Tables["users"].Find(u => u["USER_CODE"] == code);
        }
    }
}
