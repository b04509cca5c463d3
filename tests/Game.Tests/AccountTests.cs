using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>Sign-in, cloud saves, forced update, legal updates and remote config, played through host/ against the server stand-in.</summary>
    public class AccountTests
    {
        static readonly string[] SignIn = { "tap CoverGame 1", "tap Settings", "tap GooglePlus", "wait 1", "tap OK", "tap Close" };
        static readonly string[] ToSaveDialog = { "tap Start", "wait 1", "tap Overlay", "tap Pause", "tap Overlay", "tap Save", "wait 1" };

        /// <summary>Each test signs in as its own player, so the shared server's cells of other tests stay apart.</summary>
        static string[] Player(string data, params string[] more)
        {
            var s = new List<string> { "playerId=p" + Guid.NewGuid().ToString("N").Substring(0, 8), "dataFolder=" + data };
            s.AddRange(more);
            return s.ToArray();
        }

        static string[] Lines(params object[] parts)
        {
            var l = new List<string>();
            foreach (object p in parts) if (p is string s) l.Add(s); else l.AddRange((string[])p);
            return l.ToArray();
        }

        [Fact]
        public void J16_SignInGetsAServerTokenAndSignOutClearsIt()
        {
            Server.Ensure();
            string data = HostRun.NewDataFolder();
            string run = HostRun.Play(Player(data), "tap CoverGame 1", "tap Settings", "tap GooglePlus", "wait 1",
                "pref hasSignedInOnce", "pref phoenix_access_token", "tap OK", "show", "tap GooglePlus", "wait 1", "show",
                "pref hasSignedInOnce", "pref phoenix_access_token", "pref KEY_USER_AGE", "pref show_ads_on_startup");
            Assert.Contains("\"Sign In\" \"You are signed in.\"", run);
            Assert.Contains("hasSignedInOnce = 1", run);
            Assert.Matches("phoenix_access_token = [0-9a-f]{32}", run);
            Assert.Contains("[GooglePlus: Sign Out]", run);
            Assert.Contains("play games: signed out", run);
            string tail = run.Substring(run.LastIndexOf("> tap GooglePlus", StringComparison.Ordinal));
            Assert.Contains("[GooglePlus: Sign in with Google Play]", tail);
            Assert.Contains("hasSignedInOnce = 0", tail);
            Assert.Contains("phoenix_access_token is not set", tail);
            Assert.Contains("KEY_USER_AGE = -1", tail);
            Assert.Contains("show_ads_on_startup = 1", tail);
            // The signed-in player's id reaches analytics as its user id.
            string log = File.ReadAllText(Path.Combine(data, "standin-events.log"));
            Assert.Matches("analytics user_id \\S+", log);
            Assert.DoesNotContain("user_property user_id", log);
        }

        /// <summary>Its own server, whose stored files the test removes to make the third device's downloads fail.
        /// Nothing calls CloudSaveManager (the other cloud-save path), so the test calls it as a binding would.</summary>
        [Fact]
        public void J17_SaveGoesToTheCloudAndASecondDeviceGetsItBack()
        {
            using (OwnServer s = new OwnServer())
            {
                string phone = HostRun.NewDataFolder(), tablet = HostRun.NewDataFolder(), third = HostRun.NewDataFolder();
                string[] me = s.Settings(Player(phone));
                string run = HostRun.Play(me, Lines(SignIn, ToSaveDialog, "tap Slot0", "wait 1", "tap Yes", "wait 3",
                    "call CloudSaveManager.SaveToCloud 0", "wait 2", "pref cloud_save_upload_date"));
                Assert.Contains("\"Game saved.\"", run);
                // A slot that no sync has matched to a cell yet still uploads, and its sync date is kept.
                Assert.DoesNotContain("NullReferenceException", run);
                Assert.Matches("cloud_save_upload_date = \\d\\d/\\d\\d/\\d{4}", run);
                string second = HostRun.Play(s.Settings(me[2], "dataFolder=" + tablet), Lines(SignIn, "wait 2", "pref Save_Savetime_0",
                    "tap Start", "wait 1", "tap Load", "wait 1", "set online=false", "tap Slot0", "wait 2"));
                Assert.Contains("Save_Savetime_0 = ", second);
                string mine = Path.Combine(phone, "Save", "0.sav"), got = Path.Combine(tablet, "Save", "0.sav");
                Assert.True(File.Exists(got), second);
                Assert.Equal(File.ReadAllBytes(mine), File.ReadAllBytes(got));
                // Loading offline: the silent sign-in gets no server code, so the sign-in error shows instead of an endless wait.
                Assert.Contains("\"Sign In Error\" \"The game server could not sign you in. Please try again later.\"", second);

                // The server has lost the files: a download that fails writes no save on the third device.
                foreach (string f in Directory.GetFiles(Path.Combine(s.Folder, "files"))) File.Delete(f);
                HostRun.Play(s.Settings(me[2], "dataFolder=" + third), Lines(SignIn, "call CloudSaveManager.SyncSaves", "wait 2"));
                Assert.False(File.Exists(Path.Combine(third, "Save", "0.sav")));
                Assert.False(File.Exists(Path.Combine(third, "save", "shinobi", "0", "0.sav.gz")));
            }
        }

        /// <summary>The device holds what an offline save leaves (the slot -1 file and its flag; nothing in the code writes
        /// slot -1 from play) and the game is paid for (the billing stand-in answers unpaid, so the test sets the flag).</summary>
        [Fact]
        public void J18_OfflineSaveMovesIntoACloudSlotAndAnOccupiedSlotAsksFirst()
        {
            Server.Ensure();
            string data = HostRun.NewDataFolder(), offline = Path.Combine(data, "Save", "-1SF1.sav"), slot = Path.Combine(data, "Save", "0.sav");
            Directory.CreateDirectory(Path.GetDirectoryName(offline));
            byte[] first = Guid.NewGuid().ToByteArray(), second = Guid.NewGuid().ToByteArray();
            File.WriteAllBytes(offline, first);
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"has_local_save_for_reconnect\":1,\"KEY_IS_ENABLE_ANDROID_LOCAL_IAP0\":1}");
            string[] me = Player(data);
            string run = HostRun.Play(me, "tap CoverGame 1", "tap Settings", "tap GooglePlus", "wait 1", "tap OK", "tap Yes", "wait 1", "tap Slot0", "wait 2",
                "pref has_local_save_for_reconnect");
            Assert.Contains("\"Connection Detected\" \"You are online again. Move your offline save to the cloud?\"", run);
            Assert.Contains("has_local_save_for_reconnect = 0", run);
            Assert.Equal(first, File.ReadAllBytes(slot));

            File.WriteAllBytes(offline, second);
            SetPrefs(data, "has_local_save_for_reconnect");
            string again = HostRun.Play(me, "tap CoverGame 1", "wait 1", "tap OK", "tap Yes", "wait 1", "tap Slot0", "wait 1", "tap No", "wait 1");
            Assert.Contains("\"Save Game\" \"Save your game in slot 1?\"", again);
            Assert.Equal(first, File.ReadAllBytes(slot));

            // Game 3's offline save goes into game 3's first slot (global slot 6), not game 1's.
            File.WriteAllBytes(Path.Combine(data, "Save", "-1SF3.sav"), second);
            SetPrefs(data, "has_local_save_for_reconnect", "KEY_IS_ENABLE_ANDROID_LOCAL_IAP2");
            string third = HostRun.Play(me, "tap CoverGame 3", "wait 1", "tap OK", "tap Yes", "wait 1", "tap Slot0", "wait 2");
            Assert.DoesNotContain("Save your game in slot 1?", third);
            Assert.Equal(second, File.ReadAllBytes(Path.Combine(data, "Save", "6.sav")));
            Assert.Equal(first, File.ReadAllBytes(slot));

            // Saved offline in a game, then back online: returning to the main menu offers the move at once.
            string back = HostRun.Play(me.Append("online=false").ToArray(), "tap CoverGame 1", "wait 3", "tap OK", "tap Start", "tap Close", "tap SinglePlay", "wait 2", "tap Overlay", "tap Pause", "wait 1",
                "tap Save", "tap Slot0", "tap OK", "wait 2", "tap OK", "tap Close", "set online=true", "wait 2", "tap Main", "tap Quit", "wait 2");
            Assert.Contains("\"Connection Detected\"", back.Substring(back.LastIndexOf("== scene MainMenu", StringComparison.Ordinal)));
        }

        /// <summary>Sets these PlayerPrefs to 1 in a data folder, as the app would have left them.</summary>
        static void SetPrefs(string data, params string[] keys)
        {
            string file = Path.Combine(data, "PlayerPrefs.json");
            var prefs = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file)).AsObject();
            foreach (string key in keys) prefs[key] = 1;
            File.WriteAllText(file, prefs.ToJsonString());
        }

        [Fact]
        public void J19_CloudSaveToggleIsKept()
        {
            Server.Ensure();
            string data = HostRun.NewDataFolder();
            HostRun.Play(Player(data), Lines(SignIn, ToSaveDialog, "tap CloudMode"));
            Assert.Contains("CloudSave = 0", HostRun.Play(new[] { "dataFolder=" + data }, "pref CloudSave"));
        }

        /// <summary>Checks: offline, signing in asks for a connection; the cloud toggle without an account closes the dialog and asks to sign in.</summary>
        [Fact]
        public void SignInNeededChecks()
        {
            Server.Ensure();
            string offline = HostRun.Play(Player(HostRun.NewDataFolder()), "tap CoverGame 1", "tap Settings", "set online=false", "tap GooglePlus",
                "wait 1", "show", "pref hasSignedInOnce", "tap Cancel", "call DialogSettings.OnClickCloud", "set online=true", "tap Try Again", "wait 1");
            Assert.Contains("\"An internet connection and signing in are needed for this.\"", offline);
            Assert.Contains("[Yes: Try Again]", offline);
            Assert.Contains("hasSignedInOnce is not set", offline);
            Assert.DoesNotContain("play games: sign-in as", offline);
            // Settings' cloud toggle offline, then Try Again once back online: the toggle is tried again and asks to sign in.
            string retried = offline.Substring(offline.IndexOf("> tap Try Again"));
            Assert.Contains("\"Sign In Required\"", retried);
            Assert.DoesNotContain("webview shows", retried);

            string toggle = HostRun.Play(Player(HostRun.NewDataFolder()), Lines("tap CoverGame 1", ToSaveDialog, "tap CloudMode", "wait 1"));
            Assert.Contains("- DialogSaveLoad", toggle);
            Assert.Contains("\"Sign In Required\"", toggle);
        }

        /// <summary>No button opens the leaderboard (the main menu's slot shows controls) and nothing posts scores, so the test
        /// posts two other players' scores and the player's, and opens the dialog as its inspector binding would.</summary>
        [Fact]
        public void J36_LeaderboardShowsServerRowsAndClosesWhenNotSignedIn()
        {
            Server.Ensure();
            string[] me = Player(HostRun.NewDataFolder(), "playerName=Zed");
            string id = me[0].Substring(9), tag = id.Substring(1);
            using (var http = new System.Net.Http.HttpClient())
                foreach (var row in new[] { ("a" + tag, "Ann" + tag, 500), (id, "Zed", 400), ("b" + tag, "Bob" + tag, 300) })
                    http.PostAsync("http://127.0.0.1:" + Server.Port + "/leaderboard/score", new System.Net.Http.StringContent(
                        "{\"leaderboardId\":\"YOUR_LEADERBOARD_ID\",\"playerId\":\"" + row.Item1 + "\",\"playerName\":\"" + row.Item2 + "\",\"score\":" + row.Item3 + "}")).Result.EnsureSuccessStatusCode();
            // First as a player with no score, then as the player.
            string run = HostRun.Play(me, "tap CoverGame 1", "call DialogOpener.OpenDialog DialogLeaderBoards", "wait 1", "show", "set playerId=n" + tag,
                "tap Settings", "tap GooglePlus", "wait 1", "tap OK", "tap Close", "call DialogOpener.OpenDialog DialogLeaderBoards", "wait 2", "show", "tap Done",
                "tap Settings", "tap GooglePlus", "wait 1", "set playerId=" + id, "tap GooglePlus", "wait 1", "tap OK", "tap Close",
                "call DialogOpener.OpenDialog DialogLeaderBoards", "wait 2", "show",
                "tap Done", "call DialogOpener.OpenDialog DialogSocial", "wait 2", "show");
            string before = run.Substring(0, run.IndexOf("> tap Settings", StringComparison.Ordinal));
            Assert.DoesNotContain("dialog DialogLeaderBoards", before);
            // Without a score the own row is blank and the others' rows still list.
            Assert.Matches("dialog DialogLeaderBoards:\\s+\"---\" \"Zed\" \"-----\" .*\"Ann" + tag + "\" \"500\"", run);
            // The player's own rank on top, then the rows best first.
            Assert.Matches("dialog DialogLeaderBoards:\\s+\"(\\d+)\" \"Zed\" \"400\" .*\"Ann" + tag + "\" \"500\" \"\\1\" \"Zed\" \"400\" .*\"Bob" + tag + "\" \"300\"", run);
            // The social dialog lists the same board under its tabs.
            Assert.Matches("dialog DialogSocial:\\s+.*\"Ann" + tag + "\" \"500\" \"2\" \"Zed\" \"400\" \"3\" \"Bob" + tag + "\" \"300\"\n.*\\[GlobalTap -> Tap\\]", run);
            Assert.DoesNotContain("NullReferenceException", run);
        }

        [Fact]
        public void O2_ServerMinimumVersionBlocksWithTheUpdateDialog()
        {
            using (OwnServer s = new OwnServer("minClientVersion=99"))
            {
                string run = HostRun.Play(s.Settings(), "wait 1", "pref IS_NEW_VERSION_AVAILABLE", "pref KEY_URL_NEW_VERSION", "tap OK", "key Escape");
                Assert.Contains("\"Update Required\"", run);
                Assert.Contains("IS_NEW_VERSION_AVAILABLE = 1", run);
                Assert.Contains("opened url http://127.0.0.1:" + s.Port + "/update/Android", run);
                Assert.Contains("the app quit", run);
            }
        }

        [Fact]
        public void O4_RemoteConfigAndPublishedGamepadPresetAreUsed()
        {
            using (OwnServer s = new OwnServer())
            {
                File.WriteAllText(Path.Combine(s.Folder, "game_config.json"), "{\"gameTitle\":\"Remote Title\",\"underAgeAdBlockedRegions\":[\"DE\"]}");
                File.WriteAllText(Path.Combine(s.Folder, "controller_mapping.json"), "{\"Android\":{\"Retro Pad\":{\"_model\":\"RetroPad\",\"A\":\"10,A\",\"B\":\"9,B\","
                    + "\"X\":\"11,X\",\"Y\":\"12,Y\",\"L1\":\"16,L1\",\"L2\":\"18,L2\",\"R1\":\"17,R1\",\"R2\":\"19,R2\",\"InvertY\":\"false\"}}}");
                string[] data = s.Settings("gamepadName=RetroPad", "dataFolder=" + HostRun.NewDataFolder());
                // A launch fetches the preset and the later ones use it (the second also asks for a rating): it swaps the
                // pad's first two buttons for this model, so Action2 now acts as A, which moves nothing.
                HostRun.Play(data, "wait 1");
                string swapped = HostRun.Play(data, "tap CoverGame 1", "tap Start", "tap Close", "wait 1", "tap Overlay", "wait 1", "pad Action2 1", "show", "pref phoenix_game_config");
                Assert.Matches("core: .*checksum 0,", swapped);
                Assert.Contains("Remote Title", swapped);
                string unswapped = HostRun.Play(data, "tap CoverGame 1", "tap Start", "wait 1", "tap Overlay", "wait 1", "pad Action1 1", "show");
                Assert.Matches("core: .*checksum [1-9]", unswapped);
            }
            // An empty preset file from the server: each pad gets its default, and an Unknown Device's stick, which reports
            // only through its raw analog controls, moves P1.
            using (OwnServer s = new OwnServer())
            {
                File.WriteAllText(Path.Combine(s.Folder, "controller_mapping.json"), "\"\"");
                string raw = HostRun.Play(s.Settings("gamepadName=Unknown Device"), "tap CoverGame 1", "tap Start", "wait 1", "tap Overlay", "wait 1", "show",
                    "pad Analog0 1", "show");
                Assert.DoesNotContain("Exception", raw);
                var x = System.Text.RegularExpressions.Regex.Matches(raw, @"core: frame \d+, P1 at (\d+),").Select(m => int.Parse(m.Groups[1].Value)).ToList();
                Assert.True(x[1] > x[0] + 10, "the raw stick moved P1 right: " + x[0] + " -> " + x[1]);
            }
            // Without the preset (the shared server serves the bundled file) the model gets the default: Action2 is B.
            Server.Ensure();
            Assert.Matches("core: .*checksum [1-9]", HostRun.Play(new[] { "gamepadName=RetroPad" }, "tap CoverGame 1", "tap Start", "wait 1", "tap Overlay", "wait 1", "pad Action2 1", "show"));
        }
    }
}
