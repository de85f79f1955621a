using System;
using System.Globalization;
using System.IO;
using DigDugHost;
using UnityEngine;
using Xunit;

// The plug-in, the engine and the game keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DigDug.Tests
{
    /// <summary>
    /// Starts the world and loads the plug-in through the Chainloader with a config folder of the
    /// test's own; the host's commands drive it as a player would.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "digdug-tests", Guid.NewGuid().ToString("N"));
        protected readonly StringWriter Log = new StringWriter();
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        protected string ConfigFile => Path.Combine(ConfigDir, DigDugPlugin.PluginGUID + ".cfg");

        protected static Player Player => Player.m_localPlayer;

        protected PluginTest()
        {
            Directory.CreateDirectory(ConfigDir);
            System.Console.SetOut(Log);
        }

        /// <summary>
        /// Loads the plug-in, with the given lines as its config file when there are any.
        /// </summary>
        protected void Load(params string[] configLines)
        {
            if (configLines.Length > 0) File.WriteAllLines(ConfigFile, configLines);
            HostCommands.Start(ConfigDir);
        }

        protected static string Run(params string[] commands)
        {
            string output = "";
            foreach (string command in commands) output += HostCommands.Run(command);
            return output;
        }

        protected static float GroundAt(float x, float z)
        {
            ZoneSystem.instance.GetGroundHeight(new Vector3(x, 0f, z), out float height);
            return height;
        }

        protected static Color PaintAt(float x, float z)
        {
            var point = new Vector3(x, 0f, z);
            Heightmap hm = Heightmap.FindHeightmap(point);
            hm.WorldToVertex(point, out int vx, out int vy);
            return hm.GetPaintMask(vx, vy);
        }

        protected static float Facing()
        {
            Vector3 f = Player.transform.forward;
            return (float)Math.Round((Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg + 360f) % 360f, 1);
        }

        protected static string LastMessage() => MessageHud.instance.m_messages[MessageHud.instance.m_messages.Count - 1];

        public void Dispose()
        {
            EngineLoop.Reset();
            CultureInfo.CurrentCulture = _culture;
            System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
            Directory.Delete(ConfigDir, true);
        }
    }
}
