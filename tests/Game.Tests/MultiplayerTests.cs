using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>Online and local multiplayer (J37-J41): two players, each a host/ process with its own data folder and
    /// player, against the server stand-in on 127.0.0.1.</summary>
    public class MultiplayerTests
    {
        /// <summary>Host processes fed lines while they run: between lines both keep running frames in real time, as two
        /// phones do while their players look at the screen.</summary>
        sealed class Players : IDisposable
        {
            readonly List<Process> procs = new List<Process>();
            readonly List<StringBuilder> outs = new List<StringBuilder>();
            readonly List<int> seen = new List<int>();
            readonly int[] sent = new int[2], started = new int[2];
            /// <summary>Players whose app waits for its first line: no time passes for them until then.</summary>
            public readonly HashSet<int> Unopened = new HashSet<int>();

            public Players(int count)
            {
                Server.Ensure();
                for (int i = 0; i < count; i++)
                {
                    var sb = new StringBuilder();
                    Process p = HostRun.Start("Host.dll", new Dictionary<string, string>
                    {
                        ["dataFolder"] = HostRun.NewDataFolder(), ["playerId"] = "player" + (i + 1), ["playerName"] = "Player " + (i + 1),
                        ["serverPort"] = Server.Port, ["socketPort"] = Server.SocketPort,
                    });
                    int n = i;
                    DataReceivedEventHandler add = (o, e) => { if (e.Data != null) lock (sb) sb.AppendLine(e.Data); };
                    p.OutputDataReceived += (o, e) => { if (e.Data != null && e.Data.StartsWith("> ")) Interlocked.Increment(ref started[n]); add(o, e); };
                    p.ErrorDataReceived += add;
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    procs.Add(p);
                    outs.Add(sb);
                    seen.Add(0);
                }
            }

            public string Out(int who) { lock (outs[who]) return outs[who].ToString(); }

            public void Say(int who, params string[] lines)
            {
                foreach (string l in lines) { procs[who].StandardInput.WriteLine(l); sent[who]++; }
                procs[who].StandardInput.Flush();
            }

            /// <summary>Keeps everyone running until player who has printed text (after what an earlier Until found).</summary>
            public string Until(int who, string text, double seconds = 40)
            {
                var clock = Stopwatch.StartNew();
                while (clock.Elapsed.TotalSeconds < seconds)
                {
                    string o = Out(who);
                    int at = o.IndexOf(text, seen[who], StringComparison.Ordinal);
                    if (at >= 0) { seen[who] = at + text.Length; return o.Substring(at); }
                    Run(0.1);
                }
                var all = new StringBuilder("player " + (who + 1) + " never showed \"" + text + "\"");
                for (int i = 0; i < procs.Count; i++) all.Append("\n--- player " + (i + 1) + ":\n" + Regex.Replace(Out(i), @"> wait .*\n|\[sdk\].*\n", ""));
                throw new TimeoutException(all.ToString());
            }

            public void Run(double seconds)
            {
                for (double t = 0; t < seconds; t += 0.1)
                {
                    // Only to a player that has begun every line it was given, so no backlog builds up.
                    for (int i = 0; i < procs.Count; i++) if (!Unopened.Contains(i) && Volatile.Read(ref started[i]) >= sent[i]) Say(i, "wait 0.1");
                    Thread.Sleep(100);
                }
            }

            /// <summary>Both players look at the same moment: each core's frame, and the rest of its state (positions, checksum).</summary>
            public (int frame, string state)[] Cores()
            {
                // Both first finish what they were doing (a pref line prints at once), then both look.
                for (int i = 0; i < 2; i++) Say(i, "pref sync");
                for (int i = 0; i < 2; i++) Until(i, "sync is not set");
                for (int i = 0; i < 2; i++) Say(i, "show");
                var r = new (int, string)[2];
                for (int i = 0; i < 2; i++)
                {
                    Match m = Regex.Match(Until(i, "  core: frame "), @"core: frame (\d+), (.*)");
                    r[i] = (int.Parse(m.Groups[1].Value), Regex.Replace(m.Groups[2].Value, @"keys \d+, ", ""));
                }
                return r;
            }

            /// <summary>From the cover list through the main menu's Multiplayer button into online play: quick match.</summary>
            public void QuickMatch(int who)
            {
                Say(who, "tap CoverGame 1");
                Until(who, "== scene MainMenu");
                Say(who, "tap Multiplayer", "tap OnlineMul", "tap Quick");
            }

            /// <summary>Into the game, and past the first-play hint over the rewind button (it takes taps a second after it shows).</summary>
            public void InGame(int who)
            {
                Until(who, "== scene Game");
                for (int i = 0, shown = 0; i < 30; i++)
                {
                    Say(who, "show", "pref sync");
                    Until(who, "sync is not set");
                    string o = Out(who);
                    bool up = o.Substring(o.LastIndexOf("> show")).Contains("[Overlay]");
                    if (shown > 0 && !up) return;
                    if (up) { shown++; Say(who, "tap Overlay"); }
                    Run(0.5);
                }
            }

            public void Dispose()
            {
                foreach (Process p in procs)
                {
                    try { Say(procs.IndexOf(p), "quit"); p.StandardInput.Close(); } catch (IOException) { }
                    if (!p.WaitForExit(20000)) p.Kill(true);
                    p.Dispose();
                }
            }
        }

        [Fact]
        public void J37_QuickMatchTwoPlayersRunInStep()
        {
            using var two = new Players(2);
            two.QuickMatch(0);
            string room = Regex.Match(two.Until(0, "+ DialogQuickJoinRoom"), @"FFE400FF>(\d+)<").Groups[1].Value;
            Assert.Matches(@"^\d{6}$", room);
            two.QuickMatch(1);
            two.InGame(0);
            two.InGame(1);
            two.Say(0, "stick dPad 1 0 1");
            two.Say(1, "stick dPad 0 1 1");
            two.Run(3);
            var core = two.Cores();
            Assert.Equal(core[0].state, core[1].state);
            Assert.DoesNotContain("P1 at 80,112", core[0].state);
            Assert.DoesNotContain("P2 at 224,112", core[0].state);
            Assert.DoesNotContain("checksum 0,", core[0].state);
            Assert.InRange(Math.Abs(core[0].frame - core[1].frame), 0, 12);
        }

        [Fact]
        public void J40_PauseResumeReconnectAndQuit()
        {
            using var two = new Players(2);
            two.QuickMatch(0);
            two.Until(0, "+ DialogQuickJoinRoom");
            two.QuickMatch(1);
            two.InGame(0);
            two.InGame(1);
            // Player 1 pauses: the other waits with a countdown; resume frees both.
            two.Say(0, "tap Pause");
            two.Until(0, "+ DialogPause");
            Assert.Contains("Waiting for the other player", two.Until(1, "+ DialogWaitingMult"));
            two.Run(1.5);
            two.Say(0, "tap Overlay", "tap Resume");
            two.Until(1, "- DialogWaitingMult");
            // Player 1's network goes: its socket drops; the other waits with the room code; Retry reconnects both.
            two.Say(0, "set online=false");
            Assert.Contains("connection to the other player was lost", two.Until(0, "+ DialogWaitingMult"));
            two.Until(1, "+ DialogWaitingMult");
            two.Say(0, "set online=true", "tap Retry");
            two.Until(0, "- DialogWaitingMult");
            two.Until(1, "- DialogWaitingMult");
            two.Say(0, "stick dPad 1 0 1");
            two.Run(2);
            var core = two.Cores();
            Assert.Equal(core[0].state, core[1].state);
            Assert.DoesNotContain("P1 at 80,112", core[0].state);
            // The match shows the connection's signal picture.
            Assert.Contains("pictures: WifiSignal", two.Out(0));
            // Player 1 pauses again and leaves by Main -> Quit (the match's own question): player 2 is told at once, not after 30 s.
            two.Say(0, "tap Pause");
            two.Until(1, "+ DialogWaitingMult");
            two.Say(0, "tap Main");
            two.Until(0, "Leave the match and go back to the main menu?");
            two.Say(0, "tap Quit");
            two.Until(0, "== scene MainMenu");
            Assert.Contains("Share this room ID", two.Until(1, "+ DialogWaitingMult", 10));
        }

        [Fact]
        public void J38_JoinFromARoomCodeLink()
        {
            using var two = new Players(2);
            two.Unopened.Add(1);
            two.QuickMatch(0);
            string room = Regex.Match(two.Until(0, "+ DialogQuickJoinRoom"), @"FFE400FF>(\d+)<").Groups[1].Value;
            // The app is opened by the link, as the cover list shows: the join waits there and runs in the main menu of the game picked.
            two.Say(1, "link dorbetor://com.standin.game?goto=multiplayer&room=" + room);
            two.Unopened.Remove(1);
            two.Run(3);
            Assert.DoesNotContain("Exception", two.Out(1));
            two.Say(1, "tap CoverGame 1");
            two.InGame(0);
            two.InGame(1);
            two.Say(1, "stick dPad -1 0 1");
            two.Run(2);
            var core = two.Cores();
            Assert.Equal(core[0].state, core[1].state);
            Assert.DoesNotContain("P2 at 224,112", core[0].state);
        }

        [Fact]
        public void J39_InviteLinkBringsAPlayerBackIntoMyRoom()
        {
            using var two = new Players(2);
            two.QuickMatch(0);
            string room = Regex.Match(two.Until(0, "+ DialogQuickJoinRoom"), @"FFE400FF>(\d+)<").Groups[1].Value;
            two.QuickMatch(1);
            two.InGame(0);
            two.InGame(1);
            two.Say(0, "stick dPad 1 0 1", "tap Pause");
            // The second player leaves; the first waits in its room and invites someone in.
            two.Until(1, "+ DialogWaitingMult");
            two.Say(1, "tap Done");
            two.Until(1, "== scene MainMenu");
            Assert.Contains("Share this room ID", two.Until(0, "+ DialogWaitingMult"));
            two.Say(0, "tap Invite");
            string link = Regex.Match(two.Until(0, "[device] share "), @"share (\S+)").Groups[1].Value;
            Assert.Equal("dorbetor://com.standin.game?goto=multiplayer&room=" + room, link);
            two.Say(1, "link " + link);
            two.Until(0, "- DialogWaitingMult");
            two.InGame(1);
            two.Run(1);
            var core = two.Cores();
            Assert.Equal(core[0].state, core[1].state);
            Assert.DoesNotContain("P1 at 80,112", core[1].state);
        }

        [Fact]
        public void J41_LocalMultiplayerOffersOnlyTheLocalDialog()
        {
            string run = HostRun.Play("tap CoverGame 1", "tap StartGame", "call DialogStartGame.OnMultiplayPlayClicked",
                "tap Create", "tap Join", "tap Close", "set online=false", "call DialogStartGame.OnMultiplayPlayClicked");
            string local = run.Substring(run.IndexOf("+ DialogMultiplayer"));
            Assert.StartsWith("+ DialogMultiplayer\n    [Create -> CreateHost] [Join -> JoinHost]", local.Replace("\r", ""));
            // Create and Join are empty in the first commit: nothing opens, nothing connects.
            string taps = run.Substring(run.IndexOf("> tap Create"), run.IndexOf("> tap Close") - run.IndexOf("> tap Create"));
            Assert.DoesNotContain("+ ", taps);
            Assert.Contains("An internet connection is needed to play online.", run.Substring(run.IndexOf("set online=false")));
        }

        [Fact]
        public void Links_AndLobbyErrors_EndInAConnectionDialogOrNothing()
        {
            Server.Ensure();
            string run = HostRun.Play("tap CoverGame 1",
                // A join link naming no open room: the lobby says so.
                "link dorbetor://com.standin.game?goto=multiplayer&room=000000", "wait 1", "tap OK",
                // A link to another page, after a join link, starts no join again: a universal link, then a deep link.
                "link https://play.example/app?goto=news", "wait 1",
                "link https://play.example/app?goto=multiplayer&room=000000", "wait 1", "tap OK",
                "link dorbetor://com.standin.game?goto=news", "wait 1",
                // A link for another app is dropped.
                "link otherapp://com.standin.game?goto=multiplayer&room=000000", "wait 1", "show",
                // No network: the quick match cannot reach the lobby.
                "tap Multiplayer", "tap OnlineMul", "set online=false", "tap Quick");
            Assert.Contains("+ DialogConfirmation\n    \"Connection\" \"Room not found\"", run.Replace("\r", ""));
            string other = run.Substring(run.IndexOf("otherapp:"), run.IndexOf("> show") - run.IndexOf("otherapp:"));
            Assert.DoesNotContain("+ ", other);
            Assert.DoesNotContain("+ ", run.Substring(run.IndexOf("app?goto=news"), run.IndexOf("app?goto=multiplayer") - run.IndexOf("app?goto=news")));
            Assert.DoesNotContain("+ ", run.Substring(run.IndexOf("game?goto=news"), run.IndexOf("otherapp:") - run.IndexOf("game?goto=news")));
            Assert.Contains("\"Connection\" \"Cannot resolve destination host\"", run.Substring(run.IndexOf("tap Quick")));
        }

        [Fact]
        public void QuickMatch_NobodyComesIn30s_RetryOpensANewRoom()
        {
            using var one = new Players(1);
            one.QuickMatch(0);
            string room = Regex.Match(one.Until(0, "+ DialogQuickJoinRoom"), @"FFE400FF>(\d+)<").Groups[1].Value;
            one.Run(32);
            one.Say(0, "show");
            Assert.Contains("No player was found", one.Until(0, "dialog DialogQuickJoinRoom"));
            one.Say(0, "tap Retry");
            one.Run(2);
            one.Say(0, "show");
            string again = Regex.Match(one.Until(0, "dialog DialogQuickJoinRoom"), @"FFE400FF>(\d+)<").Groups[1].Value;
            Assert.Matches(@"^\d{6}$", again);
            Assert.NotEqual(room, again);
        }
    }
}
