using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The runs play in real time against shared ports and one machine's cores: one test at a time keeps their timing honest.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
