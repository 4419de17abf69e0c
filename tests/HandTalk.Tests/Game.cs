using System;
using System.IO;
using HandTalk.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HandTalk.Tests
{
    /// <summary>Starts the program as the host does, on a fresh data folder.</summary>
    public static class Game
    {
        public static Player Start(string dataPath = null)
        {
            Application.persistentDataPath = dataPath ?? NewDataPath();
            var player = new Player();
            player.Boot();
            return player;
        }

        public static string NewDataPath()
        {
            return Path.Combine(Path.GetTempPath(), "handtalk-tests", Guid.NewGuid().ToString("N"));
        }
    }
}
