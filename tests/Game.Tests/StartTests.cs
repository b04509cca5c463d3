/*
 * Drives the game's start, consent, web page and back-key behavior through scripted runs of
 * HostRun.Play and checks the text transcript each run returns. A run takes optional settings such
 * as deviceCountry, online, dataFolder or appVersion, then typed commands; the transcript echoes
 * each command as a "> command" line, followed by scene changes ("== scene"), dialogs opening or
 * closing ("+"/"-") and "pref" readouts. Count and After cut that transcript into the parts the
 * assertions look at. Tests that span several launches pass one data folder to each, so a later
 * launch reads what an earlier one stored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>Start, consent and navigation, played through host/.</summary>
    public class StartTests
    {
        /// <summary>
        /// Settings for a device in Germany; runs given these go through the age gate and consent
        /// prompt that runs without a country skip.
        /// </summary>
        static readonly string[] DE = { "deviceCountry=DE" };

        /// <summary>
        /// Regex.Escape makes the text match literally, so "(greyed out)" counts only with its
        /// brackets; without it the brackets would form a group and match the bare words.
        /// </summary>
        static int Count(string run, string text) { return Regex.Matches(run, Regex.Escape(text)).Count; }

        /// <summary>The part of a run after the typed line `> line`.</summary>
        static string After(string run, string line) { int i = run.IndexOf("> " + line + "\n"); return i < 0 ? "" : run.Substring(i); }

        [Fact]
        public void J01_LaunchReachesTheCoverList()
        {
            // "wait 8" gives the launch time to settle before the scene and the stored flag are
            // read.
            string run = HostRun.Play("wait 8", "show", "pref key_game_loaded");
            Assert.Contains("== scene ChooseGame", run);
            // With no deviceCountry setting, the launch goes straight to the cover list with no
            // age gate, unlike the DE runs below.
            Assert.DoesNotContain("== scene AgeGate", run);
            Assert.Contains("key_game_loaded = 1", run);
        }

        [Fact]
        public void J01_Check_LocationDeniedForGoodShowsTheSettingsInstructionAndIsNotAskedAgain()
        {
            // The same folder goes to both launches, so the second one reads the stored permission
            // flag and version from the first.
            string data = HostRun.NewDataFolder();
            string first = HostRun.Play(new[] { "dataFolder=" + data, "locationPermission=denied_forever", "appVersion=1.0.10" },
                "show", "tap OK", "pref KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION", "tap OK");
            Assert.Contains("uses your approximate location", first);
            Assert.Contains("location permission asked: PERMISSION_DENIED_NEVER_ASK_AGAIN", first);
            // After starts at the first "tap OK", which answers the location prompt, so the
            // settings instruction must come after that answer.
            Assert.Contains("Please allow location access for Game in the settings of your device.", After(first, "tap OK"));
            Assert.Contains("KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION = 0", first);
            // The cover list must appear only after the pref readout, that is, once the second OK
            // has closed the instruction.
            Assert.Contains("== scene ChooseGame", After(first, "pref KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION"));

            // The next launch is of an updated app, 1.1.0 after 1.0.10: it is seen as newer and stored.
            string second = HostRun.Play(new[] { "dataFolder=" + data, "locationPermission=denied_forever", "appVersion=1.1.0" }, "show", "pref KEY_LAST_VERSION");
            Assert.Contains("KEY_LAST_VERSION = 1.1.0", second);
            Assert.Contains("== scene ChooseGame", second);
            // No prompt and no permission request, because the first launch stored
            // KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION = 0 in the shared folder.
            Assert.DoesNotContain("+ DialogConfirmation", second);
            Assert.DoesNotContain("location permission asked", second);

            // A plain "deny" lets the player on, and asks again next time.
            string denied = HostRun.Play(new[] { "locationPermission=denied" }, "tap OK", "pref KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION");
            // A plain denial does not block the start and leaves the ask flag at 1.
            Assert.Contains("== scene ChooseGame", denied);
            Assert.Contains("KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION = 1", denied);
        }

        [Fact]
        public void J02_AgeGateAndConsentOnFirstLaunchInAGdprCountry()
        {
            // Digits 3 and 0 enter the age 30; lower-case "ok" submits the age, and upper-case
            // "OK" then accepts the consent prompt.
            string run = HostRun.Play(DE, "tap 3", "tap 0", "tap ok", "tap OK",
                "pref KEY_USER_AGE", "pref KEY_AGE_CONFIRMED", "pref KEY_CONSENT_ACCEPTED", "pref key_ads_available");
            Assert.Contains("== scene AgeGate", run);
            Assert.Contains("+ DialogAgeGate", run);
            // IndexOf is case-sensitive, so After finds "> tap ok" and not "> tap OK", and the
            // legal prompt must follow the age submission.
            Assert.Contains("+ DialogGDPRLegalPrompt", After(run, "tap ok"));
            Assert.Contains("== scene ChooseGame", After(run, "tap OK"));
            Assert.Contains("KEY_USER_AGE = 30", run);
            Assert.Contains("KEY_AGE_CONFIRMED = 1", run);
            Assert.Contains("KEY_CONSENT_ACCEPTED = 1", run);
            Assert.Contains("key_ads_available = 1", run);
        }

        [Fact]
        public void J02_Check_OfflineFirstLaunchWaitsForTheConnectionInsteadOfSkippingConsent()
        {
            // The first launch starts offline; going online and tapping "Try Again" must resume
            // the flow.
            string run = HostRun.Play(new[] { "deviceCountry=DE", "online=false" }, "wait 2", "set online=true", "tap Try Again");
            Assert.DoesNotContain("== scene ChooseGame", run);
            // Index 0 of the split is everything before going online, so the message must show
            // while the device is still offline.
            Assert.Contains("No internet connection.", run.Split("> set online=true")[0]);
            Assert.Contains("+ DialogAgeGate", After(run, "tap Try Again"));
        }

        [Fact]
        public void J02_Check_EmptyOrZeroAgeIsRefused_ThirdDigitIgnored_UnderAgeGetsNoAdsNorNotifications()
        {
            // Three submissions are refused: the empty entry, "0", and the entry after the second
            // "0". Then 1, 2 and 3 are typed, and "show" must display "12".
            string run = HostRun.Play(DE, "tap ok", "tap 0", "tap ok", "tap 0", "tap ok", "pref KEY_USER_AGE",
                "tap delete", "tap 1", "tap 2", "tap 3", "show", "tap ok", "tap OK",
                "pref KEY_USER_AGE", "pref key_ads_available", "pref key_socialnetworks_available", "pref KEY_ENABLE_NOTIFICATION");
            // One greyed-out notice per refused submission gives exactly 3.
            Assert.Equal(3, Count(run, "! SubmitAge does not respond (greyed out)"));
            Assert.Contains("KEY_USER_AGE is not set", run);
            // After the third digit is typed, the shown entry holds only "12".
            Assert.Contains("\"12\"", After(run, "show"));
            Assert.Contains("No personalised ads are shown to you.", run);
            Assert.Contains("== scene ChooseGame", run);
            Assert.Contains("KEY_USER_AGE = 12", run);
            // At age 12, which the test treats as under age, ads, social networks and
            // notifications are all stored as off.
            Assert.Contains("key_ads_available = 0", run);
            Assert.Contains("key_socialnetworks_available = 0", run);
            Assert.Contains("KEY_ENABLE_NOTIFICATION = 0", run);
        }

        [Fact]
        public void J03_LegalAndHelpPagesOpenInTheWebView()
        {
            // Consent prompt pages: each web page is closed with WebviewManager.Hide before the
            // next tap. PrivacyPolicy is then opened a second time from the more-info dialog.
            string gdpr = HostRun.Play(DE, "tap 3", "tap 0", "tap ok",
                "tap TermsOfUse", "call WebviewManager.Hide", "tap PrivacyPolicy", "call WebviewManager.Hide",
                "tap MoreInfo", "tap PrivacyPolicy", "show");
            Assert.Contains("webview shows https://legal.example/terms", After(gdpr, "tap TermsOfUse"));
            // After uses the first "tap PrivacyPolicy", the one tapped on the consent prompt
            // itself.
            Assert.Contains("webview shows https://legal.example/privacy", After(gdpr, "tap PrivacyPolicy"));
            Assert.Contains("+ DialogGDPRMoreInfo", gdpr);
            // "webview:" with a colon is the "show" readout of a page still open, unlike the
            // "webview shows" event line.
            Assert.Contains("webview: https://legal.example/privacy", After(gdpr, "show"));

            // Help pages are reached from the information dialog in settings, on a run with no
            // country.
            string help = HostRun.Play("tap CoverGame 1", "tap Settings", "tap Information", "tap FAQ", "call WebviewManager.Hide", "tap TermsOfService",
                "key Escape", "show", "key Escape");
            Assert.Contains("+ DialogInformation", help);
            Assert.Contains("webview shows https://help.example/faq", After(help, "tap FAQ"));
            Assert.Contains("webview closed", help);
            Assert.Contains("webview shows https://legal.example/terms", After(help, "tap TermsOfService"));
            // Back closes the page first, the dialog under it stays; the next Back closes the dialog.
            Assert.Contains("webview closed", After(help, "key Escape"));
            Assert.Contains("dialog DialogInformation", After(help, "show"));
            Assert.DoesNotContain("webview:", After(help, "show"));
            // After applied twice gives the part following the Escape typed after "show", where
            // the dialog itself closes.
            Assert.Contains("- DialogInformation", After(After(help, "show"), "key Escape"));
        }

        [Fact]
        public void J03_Check_OfflineGivesTheNoInternetDialogWhoseRetryRunsAgain()
        {
            // The consent prompt retries its own handler; the information dialog goes through NetworkManager's retry.
            string gdpr = HostRun.Play(DE, "tap 3", "tap 0", "tap ok", "set online=false", "tap TermsOfUse", "tap Try Again",
                "set online=true", "tap Try Again");
            // One message for the TermsOfUse tap and one for the first "Try Again", both typed
            // while offline.
            Assert.Equal(2, Count(After(gdpr, "set online=false"), "No internet connection."));
            // The slice between going offline and coming back online holds no opened page.
            Assert.DoesNotContain("webview shows", After(gdpr, "set online=false").Split("> set online=true")[0]);
            Assert.Contains("webview shows https://legal.example/terms", After(gdpr, "set online=true"));

            string help = HostRun.Play("tap CoverGame 1", "tap Settings", "tap Information", "set online=false", "tap FAQ", "tap Try Again",
                "set online=true", "tap Try Again");
            Assert.Equal(2, Count(After(help, "set online=false"), "No internet connection."));
            // Here the slice is the whole run before going online, so no page opens at any point
            // while offline.
            Assert.DoesNotContain("webview shows", help.Split("> set online=true")[0]);
            Assert.Contains("webview shows https://help.example/faq", After(help, "set online=true"));
        }

        [Fact]
        public void J04_ChangeAgeInSettings_ConsentAskedAgainOnTheNextLaunch()
        {
            string data = HostRun.NewDataFolder();
            // First launch enters age 12 and accepts consent; the age is then edited to 20 from
            // settings.
            string run = HostRun.Play(new[] { "deviceCountry=DE", "dataFolder=" + data }, "tap 1", "tap 2", "tap ok", "tap OK",
                "tap CoverGame 1", "tap Settings", "tap EditAge", "tap delete", "tap 2", "tap 0", "tap ok",
                "pref KEY_USER_AGE", "pref KEY_AGE_CONFIRMED", "pref KEY_CONSENT_ACCEPTED", "pref key_ads_available");
            // The age editor opens showing the stored age of 12.
            Assert.Contains("\"12\"", After(run, "tap EditAge"));
            Assert.Contains("Your age has been changed. Please restart the app.", After(run, "tap delete"));
            Assert.Contains("KEY_USER_AGE = 20", run);
            Assert.Contains("KEY_AGE_CONFIRMED = 1", run);
            // Changing the age clears the consent but keeps the age confirmed.
            Assert.Contains("KEY_CONSENT_ACCEPTED = 0", run);
            Assert.Contains("key_ads_available = 1", run);

            // The relaunch on the same folder must ask for consent again.
            string next = HostRun.Play(new[] { "deviceCountry=DE", "dataFolder=" + data }, "show");
            Assert.Contains("== scene AgeGate", next);
            Assert.Contains("+ DialogGDPRLegalPrompt", next);
            Assert.Contains("personalised ads", next);
        }

        [Fact]
        public void J05_WithdrawConsent_NoKeepsIt_YesLeadsBackToTheAgeGate()
        {
            // WithdrawConsent is answered No first and Yes second; Escape then dismisses what
            // follows the Yes.
            string run = HostRun.Play(DE, "tap 3", "tap 0", "tap ok", "tap OK", "tap CoverGame 1", "tap Settings",
                "tap WithdrawConsent", "tap No", "pref KEY_CONSENT_ACCEPTED",
                "tap WithdrawConsent", "tap Yes", "key Escape", "pref KEY_CONSENT_ACCEPTED", "pref KEY_AGE_CONFIRMED");
            string no = After(run, "tap No");
            Assert.Contains("- DialogWithdrawConsent", no);
            // The slice after "tap No" includes the later readout of 0, so this 1 can only come
            // from the readout taken right after No.
            Assert.Contains("KEY_CONSENT_ACCEPTED = 1", no);
            Assert.Contains("Your consent has been withdrawn.", After(run, "tap Yes"));
            Assert.Contains("ads consent revoked", run);
            string back = After(run, "key Escape");
            Assert.Contains("== scene AgeGate", back);
            Assert.Contains("+ DialogAgeGate", back);
            // Withdrawal resets both consent and the age confirmation, which is why the age gate
            // shows again.
            Assert.Contains("KEY_CONSENT_ACCEPTED = 0", back);
            Assert.Contains("KEY_AGE_CONFIRMED = 0", back);
        }

        [Fact]
        public void J06_PickAGameFromTheCoverList()
        {
            // The cover list shows three pictures; the second one is picked.
            string run = HostRun.Play("show", "tap CoverGame 2", "show", "pref indexGame");
            Assert.Contains("pictures: Cover1 Cover2 Cover3", run);
            Assert.Contains("== scene MainMenu", After(run, "tap CoverGame 2"));
            Assert.Contains("pictures: logo2", After(run, "tap CoverGame 2"));
            // Cover 2 is stored as index 1, so covers count from zero in the preference.
            Assert.Contains("indexGame = 1", run);
        }

        [Fact]
        public void J46_BackGoesToTheCoverList_ThenAsksBeforeLeaving_QuickSecondBackIgnored()
        {
            // "key Escape Escape" sends two quick presses in one command; later the dialog is
            // closed with Escape, opened again and confirmed with Yes.
            string run = HostRun.Play("tap CoverGame 3", "key Escape", "key Escape Escape", "show", "key Escape", "key Escape", "tap Yes");
            // The "\n" that After appends keeps "> key Escape" from matching the double-press
            // line, so this slice begins at the first single press.
            Assert.Contains("== scene ChooseGame", After(run, "key Escape"));
            string twice = After(run, "key Escape Escape");
            // Between the double press and "show", only one quit dialog may open; the second press
            // is ignored.
            Assert.Equal(1, Count(twice.Split("> show")[0], "+ Dialog2Buttons"));
            Assert.Contains("Do you really want to quit?", twice);
            // The part after "show" must contain the dialog closing on the next Escape.
            Assert.Contains("- Dialog2Buttons", twice.Split("> show")[1]);
            Assert.Contains("the app quit", After(run, "tap Yes"));
            // Quitting ends the device process as well.
            Assert.Contains("[device] process killed", run);
        }

        [Fact]
        public void O3_NewLegalTermsOrCountryListFromTheServerAskConsentAgain()
        {
            // A server of its own, so that its legal and country files can change under this test alone.
            using (OwnServer server = new OwnServer())
            {
                // Each country gets its own data folder, so the DE and US devices keep separate
                // state against the same server.
                string[] de = server.Settings("deviceCountry=DE", "dataFolder=" + HostRun.NewDataFolder());
                string[] us = server.Settings("deviceCountry=US", "dataFolder=" + HostRun.NewDataFolder());
                // The DE device goes through the age gate and consent once; the US device reaches
                // the cover list at once.
                Assert.Contains("== scene ChooseGame", HostRun.Play(de, "tap 3", "tap 0", "tap ok", "tap OK"));
                Assert.Contains("== scene ChooseGame", HostRun.Play(us, "show"));

                // New terms and a country list that now holds the US; a launch learns of them, the next one asks.
                File.WriteAllText(Path.Combine(server.Folder, "legal.json"), "{\"L\":2,\"C\":2}");
                // The country list now holds the US as well as DE.
                File.WriteAllText(Path.Combine(server.Folder, "country_regulation.json"), "{\"countries\":[{\"id\":\"DE\",\"age\":16},{\"id\":\"US\",\"age\":13}]}");
                // Offline, the device learns nothing from the server; the next online launch does.
                string offline = HostRun.Play(de.Append("online=false").ToArray(), "pref KEY_LEGAL_REFERENCE_UPDATED");
                Assert.Contains("== scene ChooseGame", offline);
                // The offline launch has learned nothing, so the update flag stays 0.
                Assert.Contains("KEY_LEGAL_REFERENCE_UPDATED = 0", offline);
                // Online launches given time to fetch the changed server files.
                HostRun.Play(de, "wait 2");
                HostRun.Play(us, "wait 2");
                // The next DE launch asks consent again, and accepting it returns to the cover
                // list.
                string again = HostRun.Play(de, "tap OK", "pref KEY_LEGAL_REFERENCE_UPDATED");
                Assert.Contains("== scene AgeGate", again);
                Assert.Contains("+ DialogGDPRLegalPrompt", again);
                Assert.Contains("== scene ChooseGame", After(again, "tap OK"));
                // Once the new terms are accepted, the update flag reads 0.
                Assert.Contains("KEY_LEGAL_REFERENCE_UPDATED = 0", again);
                string nowGdpr = HostRun.Play(us, "show");
                // The US device, now in the country list, gets the age gate too.
                Assert.Contains("== scene AgeGate", nowGdpr);
                Assert.Contains("+ DialogAgeGate", nowGdpr);
            }
        }
    }
}
