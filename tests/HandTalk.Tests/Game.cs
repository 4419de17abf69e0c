using System;
using System.IO;
using System.Reflection;
using HandTalk.Host;
using UnityEngine;
using Veltafen.Client.HandTalk.DataAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HandTalk.Tests
{
    /// <summary>Starts the program as the host does. One data folder serves the test run, as one device's would.</summary>
    public static class Game
    {
        static readonly string dataPath = Path.Combine(Path.GetTempPath(), "handtalk-tests", Environment.ProcessId.ToString());

        /// <summary>Starts the program again on the data it has stored, like a new process would.</summary>
        public static Player Start()
        {
            Application.persistentDataPath = dataPath;
            typeof(LocalRepository).GetField("matchList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(LocalRepository.Instance, null);
            var player = new Player();
            player.Boot();
            return player;
        }

        /// <summary>The typed line that taps a board's point, given in its receiver's space.</summary>
        public static string Tap(string receiver, Vector2 point)
        {
            return FormattableString.Invariant($"tap {receiver} {point.x},{point.y}");
        }

        /// <summary>A device with nothing stored yet.</summary>
        public static void Install()
        {
            if (Directory.Exists(dataPath))
                Directory.Delete(dataPath, true);
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            Engine.Reset();
        }
    }
}
