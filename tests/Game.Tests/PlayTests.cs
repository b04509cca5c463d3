using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>Playing a game (J07-J13, J26, J27, J43), through host/ with the native core stand-in loaded.</summary>
    public class PlayTests
    {
        static readonly string[] Game = { "tap CoverGame 1", "tap Start", "wait 1" };

        /// <summary>The n-th "core:" line `show` printed: frame, P1 x, P1 y, checksum.</summary>
        static int[] Core(string run, int n)
        {
            Match m = Regex.Matches(run, @"core: frame (\d+), P1 at (\d+),(\d+),.*? checksum (\d+)")[n];
            return Enumerable.Range(1, 4).Select(i => int.Parse(m.Groups[i].Value)).ToArray();
        }

        /// <summary>CRC-32 of a file under src/Resources, as the core reports the ROM it was started with.</summary>
        static string Crc(string resource)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in File.ReadAllBytes(Path.Combine(StandIn.Settings.Root, "src", "Resources", resource)))
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (0u - (c & 1)));
            }
            return (~c).ToString("x8");
        }

        static string[] Lines(params string[][] parts) { return parts.SelectMany(p => p).ToArray(); }

        [Fact]
        public void J07_NewGameBootsTheRomAndRunsFrames()
        {
            string run = HostRun.Play(Lines(Game, new[] { "show", "wait 1", "show" }));
            Assert.Contains("== scene Loading", run);
            Assert.Contains("== scene Game", run);
            Assert.Contains("rom 4096 bytes crc " + Crc("ROMS/R_1EN.bytes"), run);
            Assert.Contains("emulator: Playing, screen 320x240", run);
            Assert.InRange(Core(run, 1)[0] - Core(run, 0)[0], 30, 120);
            var screens = Regex.Matches(run, @"screen 320x240 #(\w+)").Select(m => m.Groups[1].Value).ToList();
            Assert.NotEqual(screens[0], screens[1]);
        }

        [Fact]
        public void J08_TouchAndGamepadButtonsReachTheCore()
        {
            string run = HostRun.Play(Lines(Game, new[] { "tap Overlay", "show", "stick dPad 1 0 0.5", "show", "press btnA 0.3", "show", "pad Action2 0.3", "show" }));
            int[] before = Core(run, 0), moved = Core(run, 1), touch = Core(run, 2), pad = Core(run, 3);
            Assert.True(moved[1] > before[1] + 10, "the stick moved P1 right");
            Assert.Equal(before[2], moved[2]);
            Assert.NotEqual(moved[3], touch[3]);
            Assert.NotEqual(touch[3], pad[3]);
        }

        [Fact]
        public void J09_PauseStopsFramesAndResumeGoesOn()
        {
            string run = HostRun.Play(Lines(Game, new[] { "tap Overlay", "tap Pause", "show", "wait 1", "show", "tap Overlay", "tap Resume", "wait 0.5", "show" }));
            Assert.Contains("+ DialogPause", run);
            Assert.Contains("emulator: Pausing", run);
            Assert.Equal(Core(run, 0)[0], Core(run, 1)[0]);
            Assert.Contains("- DialogPause", run);
            Assert.True(Core(run, 2)[0] > Core(run, 1)[0] + 20);
        }

        /// <summary>Saving asks a signed-out player to sign in (the code's rule for free players online); the saved
        /// state comes back exactly on load, and the empty slots cannot be loaded.</summary>
        [Fact]
        public void J10_SaveToSlotThenLoadBringsBackThatState()
        {
            Server.Ensure();
            string data = HostRun.NewDataFolder();
            string run = HostRun.Play(new[] { "dataFolder=" + data, "playerId=play-j10-" + Guid.NewGuid().ToString("N") }, Lines(Game, new[]
            {
                "tap Overlay", "stick dPad 1 0 0.5", "tap Pause", "wait 1", "tap Overlay", "show",
                "tap Save", "tap Slot0", "tap Sign In", "tap OK", "tap Slot0", "tap Yes", "pref Save_Savetime_0", "pref Save_Cheat_0", "tap OK",
                "tap Resume", "stick dPad 0 1 0.5", "tap Pause", "show", "tap Main", "tap Quit",
                "tap Start", "tap Load", "tap Slot1", "tap Slot0", "tap Yes", "tap Pause", "show",
            }));
            Assert.Contains("\"Sign In Required\"", run);
            Assert.Contains("\"Game saved.\"", run);
            Assert.True(File.Exists(Path.Combine(data, "Save", "0.sav")));
            Assert.Matches(@"Save_Savetime_0 = \d+", run);
            Assert.Matches("(?i)Save_Cheat_0 = false", run);
            Assert.Contains("[mBtnButton 2 -> Slot1 (off)]", run);
            Assert.Contains("! Slot1 does not respond (greyed out)", run);
            int[] saved = Core(run, 0), later = Core(run, 1), loaded = Core(run, 2);
            Assert.NotEqual(saved[2], later[2]);
            Assert.Equal(saved.Skip(1), loaded.Skip(1));
            Assert.DoesNotContain("[Rewards", run);
            // Signed in before and launched offline: no sign-in dialog stays up, and a game starts from the main menu.
            string offline = HostRun.Play(new[] { "dataFolder=" + data, "online=false" }, "tap CoverGame 1", "wait 3", "tap OK", "tap Start", "tap Close", "tap Start", "tap SinglePlay", "show");
            Assert.Contains("== scene Game", offline);
            Assert.DoesNotContain("dialog DialogLoading", offline);
        }

        /// <summary>Save rules: offline, a free player is told to connect and sign in, and nothing is written.</summary>
        [Fact]
        public void SaveOfflineNeedsAPaidPlayer()
        {
            string data = HostRun.NewDataFolder();
            string run = HostRun.Play(new[] { "dataFolder=" + data, "online=false" }, Lines(Game, new[] { "tap Overlay", "tap Pause", "wait 1", "tap Overlay", "tap Save", "tap Slot0" }));
            Assert.Contains("\"Connect to the internet and sign in with Google Play to continue.\"", run);
            Assert.Empty(Directory.GetFiles(Path.Combine(data, "Save")));
        }

        /// <summary>A paying player offline saves to slot -1; the main menu then offers to resume it (the state comes
        /// back) or to start over (the file goes, a fresh game starts). Without that save no offer is made.</summary>
        [Fact]
        public void J11_ResumeTheOfflineSaveOrStartOver()
        {
            string data = HostRun.NewDataFolder();
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"KEY_IS_ENABLE_ANDROID_LOCAL_IAP0\": 1, \"TUTORIAL_STEP_0\": 1, \"TUTORIAL_STEP_2\": 1}");
            string[] save = { "tap Pause", "tap Save", "tap Slot1", "tap Yes", "tap OK" }, quit = { "tap Main", "tap Quit", "tap Start" };
            string run = HostRun.Play(new[] { "dataFolder=" + data, "online=false" }, Lines(Game, new[] { "stick dPad 1 0 0.5" }, save, new[] { "show", "pref has_local_save_for_reconnect" },
                quit, new[] { "tap OK", "tap Resume", "tap Pause", "show", "pref has_local_save_for_reconnect" }, quit, new[] { "tap OK", "show" },
                save, quit, new[] { "tap OK", "tap Start Over", "tap Pause", "show" }));
            Assert.Contains("has_local_save_for_reconnect = 1", run);
            Assert.Contains("\"You have an offline save. Resume it, or start over?\"", run);
            int[] saved = Core(run, 0), resumed = Core(run, 1), fresh = Core(run, 3);
            Assert.Equal(saved.Skip(1), resumed.Skip(1));
            Assert.Contains("has_local_save_for_reconnect = 0", run);
            Assert.Equal(2, Regex.Matches(run, "Resume it, or start over").Count);
            Assert.Equal(new[] { 80, 112, 0 }, fresh.Skip(1));
            Assert.False(File.Exists(Path.Combine(data, "Save", "-1SF1.sav")));
        }

        [Fact]
        public void J12_ExitToMainMenuAfterConfirmation()
        {
            string run = HostRun.Play(Lines(Game, new[] { "tap Overlay", "tap Pause", "wait 1", "tap Overlay", "tap Main", "show", "tap Quit", "show" }));
            Assert.Contains("\"Go back to the main menu? Progress that is not saved will be lost.\"", run);
            Assert.Contains("[No: Quit]", run);
            string after = run.Substring(run.IndexOf("> tap Quit", StringComparison.Ordinal));
            Assert.Contains("== scene MainMenu", after);
            Assert.DoesNotContain("emulator:", after);
        }

        /// <summary>The button is off for the first 30 s (the cooldown), then a rewind plays back and restores
        /// the core's state of a few seconds before.</summary>
        [Fact]
        public void J13_RewindBringsBackAnEarlierCoreState()
        {
            string run = HostRun.Play(Lines(Game, new[] { "tap Overlay", "tap rewind", "wait 26", "stick dPad 1 0 2", "show", "tap rewind", "tap Yes", "wait 9", "show", "pref key_rewindCount" }));
            Assert.Contains("! rewind does not respond (greyed out)", run);
            Assert.Contains("\"Watch a short video to rewind the last 15 seconds?\"", run);
            int[] before = Core(run, 0), after = Core(run, 1);
            Assert.True(after[0] < before[0] - 300, "frames went back: " + before[0] + " -> " + after[0]);
            Assert.True(after[1] < before[1], "P1 is back where it was before the stick moved it");
            Assert.Contains("key_rewindCount = 1", run);
        }

        /// <summary>On the 5th rewind a free player is offered remove-ads; buying it there fails (the billing stand-in answers
        /// unpaid), the game goes on and the paid flags stay off. Five real rewinds take 4 x (30 s cooldown + ~9 s ad and
        /// playback) + 30 s, over 3 minutes, so the four earlier rewinds are seeded as key_rewindCount = 4 (J13 shows it counting).</summary>
        [Fact]
        public void J14_RewindUpsellOffersRemoveAdsAndAnUnpaidPurchaseFails()
        {
            string data = HostRun.NewDataFolder();
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"key_rewindCount\": 4}");
            string run = HostRun.Play(new[] { "dataFolder=" + data }, Lines(Game, new[] { "tap Overlay", "wait 29", "tap rewind", "tap Yes", "wait 1", "show",
                "pref KEY_IS_ENABLE_ANDROID_LOCAL_IAP0", "pref is_local_premium_user0", "pref key_rewindCount" }));
            Assert.Contains("\"REWIND WITHOUT ADS\" \"Remove ads to rewind without videos.\"", run);
            Assert.Contains("[Yes: BUY $1.99] [No: WATCH VIDEO]", run);
            Assert.Matches(@"billing purchase RemoveAds_\S+ not paid", run);
            Assert.Contains("emulator: Playing", run.Substring(run.LastIndexOf("> show", StringComparison.Ordinal)));
            Assert.Contains("KEY_IS_ENABLE_ANDROID_LOCAL_IAP0 is not set", run);
            Assert.Contains("is_local_premium_user0 is not set", run);
            Assert.Contains("key_rewindCount = 4", run);
        }

        /// <summary>A build for the SOR games offers rewards in the pause menu. Outside the action phase they are refused;
        /// in it (the game's state word at 0xFFFF00 is 22) a watched video adds a credit in the core's RAM, and the next
        /// save is flagged as cheat.</summary>
        [Fact]
        public void J42_RewardedVideoWritesTheRewardIntoTheCoreAndFlagsTheSave()
        {
            Server.Ensure();
            string run = HostRun.Play(new[] { "gameCode=SOR", "playerId=play-j42-" + Guid.NewGuid().ToString("N") }, Lines(Game, new[]
            {
                "tap Overlay", "tap Pause", "wait 1", "tap Overlay", "tap Overlay", "tap Rewards", "tap prefabButton 1", "tap OK", "tap Close", "tap Resume",
                "call PhoenixManager.SetValueAtAddress 16776960 22", "tap Pause", "tap Rewards", "tap prefabButton 1", "tap Yes",
                "call PhoenixManager.GetValueAtAddress 16776986", "tap OK", "tap Close",
                "tap Save", "tap Slot0", "tap Sign In", "tap OK", "tap Slot0", "tap Yes", "pref Save_Cheat_0",
            }));
            Assert.Contains("\"This reward can only be used during play.\"", run);
            Assert.Contains("\"Watch a short video to get more credits?\"", run);
            Assert.Contains("\"Success\" \"Credits added! You now have 1.\"", run);
            Assert.Contains("GetValueAtAddress = 1", run);
            Assert.Contains("\"Game saved.\"", run);
            Assert.Matches("(?i)Save_Cheat_0 = true", run);

            // Game 2 switches to any of its four characters (the game's state word at 0xFFFC02 is 32788 in play).
            string two = HostRun.Play(new[] { "gameCode=SOR" }, "tap CoverGame 2", "tap Start", "wait 2", "tap Overlay", "call PhoenixManager.SetValueAtAddress 16776194 32788",
                "tap Pause", "wait 1", "tap Overlay", "tap Rewards", "tap Overlay", "tap prefabButton 2", "tap Character3", "tap Yes", "wait 3",
                "call PhoenixManager.GetValueAtAddress 16772876");
            Assert.Contains("\"You are now playing as SKATE.\"", two);
            Assert.Contains("GetValueAtAddress = 6", two);
        }

        [Fact]
        public void J26_GraphicsFilterAndPixelPerfectApplyInTheNextGame()
        {
            string run = HostRun.Play("tap CoverGame 1", "tap Start", "wait 1", "tap Overlay", "show", "tap Pause", "wait 1", "tap Overlay", "tap Main", "tap Quit",
                "tap Settings", "tap GraphicSettings", "tap FilterOption", "tap PixelPerfect", "show", "pref key_classic_filter", "tap Close", "tap Close", "tap Start", "wait 1", "show");
            Assert.Contains("[FilterOption: Smooth] [PixelPerfect: Pixel Perfect: On]", run);
            Assert.Contains("key_classic_filter = 1", run);
            var emu = Regex.Matches(run, @"emulator: Playing, screen 320x240 #\w+, (\w+), drawn (\S+)").Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToList();
            // Sharp at the free size (4:3, screen-high on the 1920x1080 screen); then smooth at the largest whole multiple that fits (4x).
            Assert.Equal(new[] { "Point 1440x1080", "Bilinear 1280x960" }, emu);
        }

        [Fact]
        public void J27_RomLanguageIsStoredAndBooted()
        {
            // The saved version is one this build does not list: Done with no pick changes nothing and closes.
            string data = HostRun.NewDataFolder();
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"KEY_ROM_LANGUAGE_CODE\": \"JP\"}");
            string run = HostRun.Play(new[] { "dataFolder=" + data }, "tap CoverGame 1", "tap Settings", "call DialogSettings.OnGameVersionButtonSelected",
                "tap Done", "tap Yes", "pref KEY_ROM_LANGUAGE_CODE", "tap Close", "key Tab", "pref key_rom_language", "tap Settings",
                "call DialogSettings.OnGameVersionButtonSelected", "tap ENGLISH 2", "tap Done", "tap Yes", "pref key_rom_language", "tap Close", "tap Start", "wait 1", "show");
            string unlisted = run.Substring(run.IndexOf("> tap Done"), run.IndexOf("> pref KEY_ROM_LANGUAGE_CODE") - run.IndexOf("> tap Done"));
            Assert.DoesNotContain("IndexOutOfRangeException", run);
            Assert.Contains("- DialogSelectGameVersion", unlisted);
            Assert.Contains("KEY_ROM_LANGUAGE_CODE = JP", run);
            Assert.Contains("key_rom_language = EN", run);
            // The version dialog lists the ROM languages (one per game in the config); a pick and Done store it.
            Assert.Contains("[template: 3 ENGLISH] [Done]", run);
            Assert.Contains("key_rom_language = EN", run.Substring(run.LastIndexOf("> tap Yes")));
            Assert.Contains("rom 4096 bytes crc " + Crc("ROMS/R_1EN.bytes"), run);
        }

        [Fact]
        public void J43_TutorialHintShownOnceAndPauseRefusedMeanwhile()
        {
            string run = HostRun.Play(Lines(Game, new[] { "call PlayGameScene.OnSettingButtonClicked", "show", "tap Overlay", "pref TUTORIAL_STEP_0",
                "tap Pause", "wait 1", "tap Overlay", "tap Main", "tap Quit", "tap Start", "wait 1", "show" }));
            string first = run.Substring(0, run.IndexOf("> tap Overlay", StringComparison.Ordinal));
            Assert.Contains("\"Tap here to rewind the last seconds of play.\"", first);
            Assert.DoesNotContain("+ DialogPause", first);
            Assert.Contains("TUTORIAL_STEP_0 = 1", run);
            string second = run.Substring(run.LastIndexOf("> tap Start", StringComparison.Ordinal));
            Assert.Contains("emulator: Playing", second);
            Assert.DoesNotContain("Tap here to rewind", second);
        }
    }
}
