using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Game.Tests
{
    /// <summary>Points the data folder of this test run at a fresh temporary folder before any test runs.</summary>
    static class TestSetup
    {
        [ModuleInitializer]
        internal static void Init()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            StandIn.Settings.Overrides["dataFolder"] = dir;
        }
    }
}
