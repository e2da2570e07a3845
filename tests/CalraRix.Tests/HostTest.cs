using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// GameMain, Plugin and BeaconWindow are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalraRix.Tests
{
    /// <summary>Starts the plugin as the host example does, on a fresh config and a new planet.</summary>
    public abstract class HostTest : IDisposable
    {
        protected const string ConfigPath = "BepInEx/config/torrevo.dsp.calrarix.cfg";
        protected readonly StringWriter Out = new StringWriter();
        private readonly TextWriter stdout = Console.Out;

        protected HostTest()
        {
            Console.SetOut(Out);
            if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
            Host.Start();
            // the skipped set is static: clear what an earlier test chose
            for (int ore = 1001; ore <= 1006; ore++) Plugin.SetSkipped(ore, false);
            Localization.isZHCN = false;
            // a new planet shuts a window that an earlier test left open
            Run("mouse 0 0", "planet Aurora 200", "frame");
        }

        public void Dispose()
        {
            Host.Stop();
            Console.SetOut(stdout);
        }

        protected static void Run(params string[] lines)
        {
            foreach (string line in lines) Host.Do(line);
        }

        protected static string Window => string.Join("\n", GUI.Lines);
        protected static PlanetFactory F => Host.Factory;
        protected static PrebuildData[] Ghosts => F.prebuildPool.Where((p, i) => i > 0 && p.id == i).ToArray();
        protected static EntityData[] Buildings => F.entityPool.Where((e, i) => i > 0 && e.id == i).ToArray();
        protected static int Count(int item) => GameMain.mainPlayer.package.GetItemCount(item);
        protected static string At(Vector3 v) => FormattableString.Invariant($"{v.x} {v.y} {v.z}");

        // An iron patch and a copper patch, a quarter of the planet apart.
        protected static void TwoPatches()
            => Run("vein Iron 1 200 0 0", "vein Iron 1 199.9 3 0", "vein Copper 2 0 0 200", "vein Copper 2 3 0 199.9");
    }
}
