using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CaldeZa;
using OnePF;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Purchases, ads, newsletter, news, sharing, analytics, reminders and the sample screens, played through host/.</summary>
    public class ShopTests
    {
        /// <summary>
        /// Waits for start-up, taps the first game cover and waits for the main menu.
        /// </summary>
        static readonly string[] ToMenu = { "wait 3", "tap CoverGame 1", "wait 2" };

        static string[] Menu(params string[] lines) { return ToMenu.Concat(lines).ToArray(); }

        /// <summary>
        /// File.ReadAllText throws when the log is missing, so a run that may have logged nothing
        /// checks that the file exists first.
        /// </summary>
        static string Log(string folder) { return File.ReadAllText(Path.Combine(folder, "standin-events.log")); }

        /// <summary>
        /// Counts lines, not occurrences, so two matches on one line count once.
        /// </summary>
        static int Count(string text, string part) { return text.Split('\n').Count(l => l.Contains(part)); }

        [Fact]
        public void J14_RemoveAdsUnpaid_PurchaseFailsAndFlagsStayOff()
        {
            // Each path to the no-ads purchase is tried without paying, and the typed calls then
            // try to set the flags or confirm the payment directly.
            string run = HostRun.Play("wait 3", "tap NoAds", "tap btn_PriceItem 4", "wait 1", "tap Close", "tap CoverGame 1", "wait 2",
                "tap NoAds", "tap ThisGame", "wait 1", "tap OK", "tap AllGame", "wait 1",
                "call AccountManager.setKeyIsEnableLocalIAP 0 true", "call PlayerPrefs.SetInt KEY_IS_ENABLE_ANDROID_LOCAL_IAP0 1",
                "call MainMenuScene._OnCheckPayment RemoveAds_phoenix_shiningforce_removeads", "call DialogRewind._OnCheckPayment RemoveAds_phoenix_shiningforce_removeads", "tap OK",
                "pref KEY_IS_ENABLE_ANDROID_LOCAL_IAP0", "pref KEY_IS_ENABLE_ANDROID_LOCAL_IAP3", "pref is_local_premium_user0");
            Assert.Contains("+ DialogRemoveAllAds", run);
            Assert.Contains("+ DialogRemoveAds", run);
            // Every purchase attempt in the script ends in "not paid", three times in all.
            Assert.Equal(3, Count(run, "not paid"));
            Assert.Equal(2, Count(run, "The store is not available right now"));
            Assert.DoesNotContain("_DIALOG_TITLE_PURCHASE_NO_ADS_SUCCESS", run);
            // No typed line makes the player paid.
            Assert.Equal(2, Count(run, "only the game does that"));
            // Both typed _OnCheckPayment calls are rejected because the method is not reachable
            // that way.
            Assert.Equal(2, Count(run, "has no method _OnCheckPayment"));
            // None of the no-ads preferences were set by any step above.
            Assert.Contains("KEY_IS_ENABLE_ANDROID_LOCAL_IAP0 is not set", run);
            Assert.Contains("KEY_IS_ENABLE_ANDROID_LOCAL_IAP3 is not set", run);
            Assert.Contains("is_local_premium_user0 is not set", run);
        }

        /// <summary>The purchase through IAPManager and AccountManager in this process: unpaid leaves every no-ads flag
        /// off; paid (the store switch set here, in the test) is verified with the server stand-in and turns them on.</summary>
        [Fact]
        public void J14_RemoveAdsInProcess_UnpaidStaysOff_PaidVerifiedTurnsOn()
        {
            Server.Ensure();
            // The previous override is kept so that finally can put it back or remove it, leaving
            // other tests unaffected.
            string oldPort = Settings.Overrides.TryGetValue("serverPort", out string p) ? p : null;
            Settings.Overrides["serverPort"] = Server.Port;
            var shop = new GameObject("ShopTest");
            var idle = new GameObject("ShopTestAccount");
            // The object is kept inactive so the AccountManager added to it does not run its own
            // start-up; the test sets its SDK field and the static instance by reflection instead.
            idle.SetActive(false);
            // The private static instance is set to this test's AccountManager and cleared in
            // finally, so later tests do not find it.
            FieldInfo instance = typeof(AccountManager).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                GameConfigs.LoadConfig();
                int n = IAPManager.SKU_REMOVEADS_ITEM.Length;
                // Flags left by earlier runs are cleared so that the unpaid checks start from off.
                for (int i = 0; i < n; i++) PlayerPrefs.DeleteKey("KEY_IS_ENABLE_ANDROID_LOCAL_IAP" + i);
                PhoenixSDK sdk = shop.AddComponent<PhoenixSDK>();
                IAPManager iap = shop.AddComponent<IAPManager>();
                AccountManager account = idle.AddComponent<AccountManager>();
                typeof(AccountManager).GetField("mPhoenixSDK", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(account, sdk);
                instance.SetValue(null, account);
                // Purchases are only tried once the store has listed every SKU.
                Assert.True(RunUntil(() => AccountManager.isProductionAllowed.All(a => a)), "the store listed every SKU");

                string failed = null;
                // With OpenIAB.Paid still false, the failure callback records the code and
                // message; a success would record "bought" and fail the Contains check below.
                iap.purchaseProduct(IAPManager.SKU_REMOVEADS_ITEM[0], _ => failed = "bought", (code, msg) => failed = code + " " + msg);
                Assert.True(RunUntil(() => failed != null));
                Assert.Contains("Payment not made", failed);
                Assert.False(account.IsNoAdsVersion(0));
                Assert.False(account.IsNoAdsVersion_All);

                // This store switch makes purchases succeed, and finally sets it back to false.
                OpenIAB.Paid = true;
                bool signedIn = false;
                sdk.AuthenticateGG("authcode-shoptest", _ => signedIn = true, (c, m) => throw new Exception("sign-in failed: " + m));
                Assert.True(RunUntil(() => signedIn));
                Purchase bought = null;
                iap.purchaseProduct(IAPManager.SKU_REMOVEADS_ITEM[n - 1], b => bought = b, (code, msg) => throw new Exception(msg));
                Assert.True(RunUntil(() => bought != null));
                string verified = null;
                account.VerifyGooglePayment(bought, "USD", r => verified = r);
                Assert.True(RunUntil(() => verified != null));
                Assert.DoesNotContain("ERROR:", verified);
                // The server's reply carries the order id of this purchase.
                Assert.Contains(bought.OrderId, verified);
                // As the scenes' ClampUserRole does with the bought SKU once the purchase is confirmed.
                account.setKeyIsEnableLocalIAP(bought.Sku, null);
                Assert.True(account.IsNoAdsVersion_All);
                for (int i = 0; i < n; i++) Assert.Equal(1, account.getKeyIsEnableLocalIAP(i));
            }
            finally
            {
                OpenIAB.Paid = false;
                // The static instance is cleared before the objects are destroyed.
                instance.SetValue(null, null);
                UnityEngine.Object.Destroy(shop);
                UnityEngine.Object.Destroy(idle);
                // One frame lets the pending Destroy calls take effect before the next test runs.
                Engine.Frame();
                if (oldPort == null) Settings.Overrides.Remove("serverPort"); else Settings.Overrides["serverPort"] = oldPort;
            }
        }

        /// <summary>
        /// Pumps engine frames until the condition holds, for at most 3000 frames, and then returns
        /// the final check so the caller can assert it.
        /// </summary>
        static bool RunUntil(Func<bool> done)
        {
            for (int i = 0; i < 3000 && !done(); i++)
            {
                Engine.Frame();
                // Sleeps 5 ms on every tenth frame (0, 10, 20 and so on), about 1.5 s over a full
                // run, to give replies outside the frame loop time to arrive.
                if (i % 10 == 0) System.Threading.Thread.Sleep(5);
            }
            return done();
        }

        [Fact]
        public void J14_Checks_OfflinePagesAskForAConnection()
        {
            // Offline, the no-ads, send-message and invite actions each ask to connect, and
            // signing up for the newsletter reports that there is no internet.
            string run = HostRun.Play(Menu("set online=false", "wait 1", "tap NoAds", "tap No", "tap Settings", "tap SendMessage", "tap No",
                "call DialogSettings.OnClickInvite true", "tap No", "tap Close", "tap signUp"));
            Assert.Equal(2, Count(run, "\"An internet connection and signing in are needed for this.\""));
            Assert.Contains("sign in with Google Play to continue", run);
            Assert.Contains("sign in with Facebook to continue", run);
            Assert.Equal(2, Count(run, "\"No Internet\""));
            // The offline paths open neither the web view nor the device share sheet.
            Assert.DoesNotContain("webview shows", run);
            Assert.DoesNotContain("[device] share", run);
        }

        [Fact]
        public void J15_RestoreWithNothingOwnedRestoresNothing()
        {
            // A restore with nothing bought fails and leaves the first no-ads flag unset.
            string run = HostRun.Play("wait 3", "tap Restore", "tap OK", "pref KEY_IS_ENABLE_ANDROID_LOCAL_IAP0");
            Assert.Contains("\"Restore Failed\" \"Your purchases could not be restored.", run);
            Assert.Contains("KEY_IS_ENABLE_ANDROID_LOCAL_IAP0 is not set", run);
        }

        [Fact]
        public void J29_NewsletterSignUpIsPostedAndStopsAsking()
        {
            Server.Ensure();
            string run = HostRun.Play(Menu("tap signUp", "tap PrivacyBox1", "tap PrivacyBox2", "type emailInputField player@mail.example", "tap ok",
                "wait 6", "pref HideSubscribeDialog", "pref email_filled", "pref KEY_EMAIL_COLLECTION_COUNT"));
            // The dialog closes without asking for confirmation, and all three preferences are
            // stored.
            Assert.Contains("- DialogSubscribeNews", run);
            Assert.DoesNotContain("+ DialogConfirmation", run);
            Assert.Contains("HideSubscribeDialog = 1", run);
            Assert.Contains("email_filled = 1", run);
            Assert.Contains("KEY_EMAIL_COLLECTION_COUNT = 1", run);
        }

        [Fact]
        public void J29_Checks_OkNeedsBothBoxesAndAValidEmail()
        {
            // Ok is tapped before any box is ticked and with one box ticked, then with an address
            // lacking "@" and one lacking a dot after it.
            string run = HostRun.Play(Menu("tap signUp", "tap ok", "tap PrivacyBox1", "tap ok", "tap PrivacyBox2",
                "type emailInputField player.mail.example", "tap ok", "type emailInputField player@mail", "tap ok", "show", "pref email_filled"));
            // The two taps before both boxes are ticked find ok greyed out.
            Assert.Equal(2, Count(run, "! ok does not respond (greyed out)"));
            Assert.Contains("Please enter a valid e-mail address.", run);
            Assert.DoesNotContain("- DialogSubscribeNews", run);
            Assert.Contains("email_filled is not set", run);
        }

        [Fact]
        public void J30_NewsBadgeFromTheCheckClearsWhenNewsOpens()
        {
            Server.Ensure();
            string run = HostRun.Play(Menu("wait 4", "show", "pref news_new_day", "tap News", "show", "pref news_last_day"));
            // The transcript is split at each MainMenu screen, so index 1 is the first show and
            // index 2 the show after News was opened.
            string[] shows = run.Split("\nscene MainMenu");
            Assert.Contains("\"NEW\"", shows[1]);
            Assert.Contains("opened url https://news.example/news", run);
            Assert.DoesNotContain("\"NEW\"", shows[2]);
            // The value of news_new_day is taken from its pref line, and news_last_day must then
            // equal it.
            string day = run.Split("news_new_day = ")[1].Split('\n')[0].Trim();
            Assert.Contains("news_last_day = " + day, run);
        }

        [Fact]
        public void J31_ContactPageOpensInTheWebView()
        {
            string run = HostRun.Play(Menu("tap Settings", "tap SendMessage", "key Escape", "key Escape", "tap Email",
                "type inputEmail abc", "type inputMessage hello", "show", "type inputEmail a@b", "show", "tap Send"));
            Assert.Contains("webview shows https://help.example/contact", run);
            // The contact form: Send stays off until the e-mail holds an "@" and the message is not empty, then sends and closes.
            string[] shows = run.Split("> show");
            Assert.Contains("[Send (off)]", shows[1]);
            Assert.Contains("[Send]", shows[2]);
            Assert.Contains("- DialogSendMessage", shows[2]);
        }

        [Fact]
        public void J32_RateAppOnSecondOpenNeverAgain()
        {
            // All three runs share this folder so that the open count and HasRated carry across
            // them.
            string data = HostRun.NewDataFolder();
            string[] folder = { "dataFolder=" + data };
            // The first open only starts the app, and the rating is asked on the second.
            HostRun.Play(folder, "wait 2");
            string second = HostRun.Play(folder, Menu("tap Start", "tap Yes", "wait 2", "pref HasRated"));
            string third = HostRun.Play(folder, Menu("tap Start", "wait 2"));
            Assert.Contains("\"Rate Us\"", second);
            Assert.Contains("opened url market://details?id=", second);
            Assert.Contains("HasRated = 1", second);
            Assert.DoesNotContain("\"Rate Us\"", third);
            Assert.Contains("== scene Game", third);
        }

        [Fact]
        public void J34_InviteLinkGoesToTheShareSheet()
        {
            string run = HostRun.Play(Menu("tap Settings", "call DialogSettings.OnClickInvite true"));
            Assert.Contains("[device] share ", run);
            Assert.Contains("goto=invite", run);
        }

        [Fact]
        public void J35_ShareScreenshotReachesFacebookOnlineAndAsksOffline()
        {
            string run = HostRun.Play(Menu("tap Start", "wait 3", "tap Overlay", "tap Pause", "tap share", "wait 1", "set online=false", "tap share"));
            Assert.Contains("+ DialogPause", run);
            // The text after the first share tap is the online part and the text after the second
            // is the offline part.
            string online = run.Split("> tap share")[1], offline = run.Split("> tap share")[2];
            Assert.DoesNotContain("+ Dialog", online);
            Assert.Contains("sign in with Facebook to continue", offline);
        }

        [Fact]
        public void J45_OnlineShopPageIsAskedFor()
        {
            string run = HostRun.Play(Menu("tap Settings", "tap Shop"));
            Assert.Contains("opened url https://shop.example/", run);
        }

        [Fact]
        public void O1_O5_O7_AdsAnalyticsAndTopicsForANonPayingPlayer()
        {
            string data = HostRun.NewDataFolder();
            // Opened twice before, under an older version (a third open asks for no rating in the menu).
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"AppOpen\": 2, \"LastVersion\": \"0.9\"}");
            // The run goes on to start the game as a non-paying player.
            string run = HostRun.Play(new[] { "dataFolder=" + data }, Menu("tap Start", "wait 2"));
            string log = Log(data);
            Assert.Contains("ads init ", log);
            Assert.Contains("ads banner create ", log);
            Assert.Contains("ads interstitial show ", log);
            Assert.Contains("analytics event firebase-", log);
            Assert.Contains("ad_impression", log);
            Assert.Contains("appsflyer event ad_view", log);
            Assert.Contains("push subscribe Non_Payers", log);
            Assert.Contains("push subscribe App_Version_Android_", log);
            Assert.Contains("== scene Game", run);
            // The game_update event carries the current version, 1.0, which differs from the
            // stored 0.9.
            Assert.Contains("game_update {\"app_version\":\"1.0\"}", log);
        }

        /// <summary>An ad that had to be loaded behind the loading dialog and is watched longer than the load may take holds
        /// the game until the player closes it.</summary>
        [Fact]
        public void O1_Checks_AnAdWatchedPastTheLoadTimeoutHoldsTheGameUntilClosed()
        {
            // Ads show for 15 s here: the run starts offline, goes online, and waits 11 s after
            // Start before the show.
            string run = HostRun.Play(new[] { "online=false", "adShowSeconds=15" }, "wait 3", "set online=true", "tap CoverGame 1", "wait 2",
                "tap Start", "wait 11", "show", "wait 5");
            string held = run.Split("> show")[1];
            // The show output before the next wait still has the main menu under the loading
            // dialog, and the game scene only appears after the further 5 s.
            Assert.Contains("scene MainMenu", held.Split("> wait")[0]);
            Assert.Contains("dialog DialogLoading", held.Split("> wait")[0]);
            Assert.Contains("== scene Game", held);
        }

        [Fact]
        public void O1_O5_Checks_NothingBeforeConsent_ChildAdsUnderAge()
        {
            string data = HostRun.NewDataFolder();
            // With the country set to DE the age gate appears, and nothing is logged before it is
            // answered.
            string run = HostRun.Play(new[] { "dataFolder=" + data, "deviceCountry=DE" }, "wait 3");
            Assert.Contains("DialogAgeGate", run);
            string log = File.Exists(Path.Combine(data, "standin-events.log")) ? Log(data) : "";
            Assert.DoesNotContain("ads ", log);
            Assert.DoesNotContain("analytics", log);
            Assert.DoesNotContain("appsflyer", log);
            Assert.DoesNotContain("push subscribe", log);

            // The same folder is used to answer the age gate and then start a game.
            HostRun.Play(new[] { "dataFolder=" + data, "deviceCountry=DE" }, "wait 3", "tap 1", "tap 0", "tap ok", "tap OK", "wait 3", "tap CoverGame 1", "wait 3", "tap Start", "wait 2");
            log = Log(data);
            Assert.Contains("ads gdpr applicable", log);
            Assert.Contains("ads consent revoked", log);
            // After these answers consent is revoked, ads are non-personalised and the child ad
            // unit shows.
            Assert.Contains("AdMob.npa=1", log);
            Assert.Contains("ads interstitial show YOUR_ANDROID_FULLSCREEN_COPPA_ID", log);
            Assert.DoesNotContain("ads consent granted", log);
        }

        /// <summary>The no-ads flags as a paid purchase leaves them (every SKU, bundle included): the no-ads button greys out,
        /// no interstitial shows and the push topic says Payers.</summary>
        [Fact]
        public void O1_Checks_PaidFlagsSkipAds()
        {
            string data = HostRun.NewDataFolder();
            // Flags 0 to 3 are all set, as a paid purchase leaves them.
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"KEY_IS_ENABLE_ANDROID_LOCAL_IAP0\": 1, \"KEY_IS_ENABLE_ANDROID_LOCAL_IAP1\": 1, "
                + "\"KEY_IS_ENABLE_ANDROID_LOCAL_IAP2\": 1, \"KEY_IS_ENABLE_ANDROID_LOCAL_IAP3\": 1}");
            string run = HostRun.Play(new[] { "dataFolder=" + data }, "wait 3", "tap NoAds", "tap CoverGame 1", "wait 3", "show", "tap Start", "wait 2");
            Assert.Contains("! NoAds does not respond (greyed out)", run);
            // Index 1 is the main menu shown after the cover tap, where NoAds is off.
            Assert.Contains("[NoAds (off)]", run.Split("\nscene MainMenu")[1]);
            Assert.Contains("== scene Game", run);
            string log = Log(data);
            Assert.DoesNotContain("ads interstitial show", log);
            Assert.Contains("push subscribe Payers", log);
            Assert.DoesNotContain("Non_Payers", log);
        }

        [Fact]
        public void O6_RemindersScheduledOnLeaving_NoneWhenNotificationsAreOff()
        {
            // Separate folders keep the two logs apart.
            string on = HostRun.NewDataFolder(), off = HostRun.NewDataFolder();
            HostRun.Play(new[] { "dataFolder=" + on }, "wait 3");
            HostRun.Play(new[] { "dataFolder=" + off }, Menu("tap Settings", "tap Notification"));
            // The run with notifications left on schedules seven reminders when it ends.
            Assert.Equal(7, Count(Log(on), "notification send "));
            Assert.Equal(0, Count(Log(off), "notification send "));
            // Turning notifications off cancels the reminders and drops the Non_Payers topic.
            Assert.Contains("notification cancel_all", Log(off));
            Assert.Contains("push unsubscribe Non_Payers", Log(off));
        }

        [Fact]
        public void O8_EverySeventhTapTurnsTheDebugLogOn()
        {
            // Six taps leave the debug log off, the seventh turns it on and the eighth turns it
            // off again.
            string[] taps = Enumerable.Repeat("tap DebugLog", 6).ToArray();
            string run = HostRun.Play(new[] { "wait 3" }.Concat(taps).Concat(new[] { "show", "tap DebugLog", "show", "tap DebugLog", "show" }).ToArray());
            // Each part after the first is one show of the ChooseGame screen.
            string[] shows = run.Split("\nscene ChooseGame");
            Assert.DoesNotContain("debug log: on", shows[1]);
            Assert.Contains("debug log: on", shows[2]);
            Assert.DoesNotContain("debug log: on", shows[3]);
        }

        [Fact]
        public void O9_SampleScreensShowPanelsPopupsLanguageAndDrawing()
        {
            string run = HostRun.Play("wait 2", "call SceneManager.LoadScene MyUGUISamples", "wait 1", "show", "tap VI", "show", "tap EN",
                "call MyClasses.MyUGUIManager.ShowPopup TestCustomPopup", "tap VI", "tap Dialog2", "show", "tap ButtonRight", "show",
                "call MyClasses.MyUGUIManager.ShowPopup TestCustomPopup", "tap SceneWith", "wait 1", "show");
            // The parts are, in order: the shows after loading, after VI, in the two-button
            // dialog, after ButtonRight, and after the scene change.
            string[] shows = run.Split("\nscene MyUGUISamples");
            Assert.Contains("\"Continue\"", shows[1]);
            Assert.Contains("[VI] [EN]", shows[1]);
            Assert.Contains("\"Tiếp tục\"", shows[2]);
            // With the popup open, VI lies under a dialog and cannot be tapped.
            Assert.Contains("! VI is under a dialog", run);
            Assert.Contains("\"dialog with 2 buttons\"", shows[3]);
            Assert.Contains("[Left: Close] [Right: Close All]", shows[3]);
            Assert.DoesNotContain("[Dialog2]", shows[4]);
            Assert.DoesNotContain("[VI]", shows[5]);
            // The screens draw more than six times in total.
            Assert.True(Count(run, "[draw] ") > 6);
        }

        /// <summary>The promoted games come from the server stand-in's metadata: the launch button shows the first one's icon, the
        /// full-screen carousel browses them, play-for-free asks for the centre game's page; menu buttons and Back do not leave it.</summary>
        [Fact]
        public void J44_CrossPromoBrowsesServedGamesOpensTheirPageAndBlocksBack()
        {
            Server.Ensure();
            string run = HostRun.Play(Menu("show", "tap XPromo", "show", "tap Right", "wait 1", "show", "tap PlayForFree 2",
                "drag m_FullScreenView 1920 0", "wait 1", "tap PlayForFree 2", "tap Settings",
                "key Escape", "wait 1", "show", "key Escape", "wait 1"));
            // The parts are, in order: the menu, the open carousel, the carousel after Right, and
            // the screen after the first Escape.
            string[] shows = run.Split("\nscene MainMenu at");
            Assert.Contains("[XPromo -> Launch]", shows[1]);
            Assert.Contains("moonlit_orchard_icon_128x128", shows[1]);
            Assert.Contains("tidepool_knights_1920x1080 moonlit_orchard_1920x1080 brass_comet_1920x1080", shows[2]);
            Assert.Contains("PLAY FOR FREE", shows[2]);
            // Right moves the first served game to the end, so brass_comet is the centre game
            // whose page opens.
            Assert.Contains("moonlit_orchard_1920x1080 brass_comet_1920x1080 tidepool_knights_1920x1080", shows[3]);
            Assert.Contains("opened url https://store.example/apps/brass-comet", shows[3]);
            // A drag of one screen lands on the left page: its game is the one in the centre now.
            Assert.Contains("opened url https://store.example/apps/moonlit-orchard", run.Split("> drag m_FullScreenView")[1]);
            Assert.DoesNotContain("+ DialogSettings", run);
            // While the carousel is open, Settings and the first Escape do not leave it.
            Assert.DoesNotContain("== scene ChooseGame", shows[3]);
            Assert.DoesNotContain("PLAY FOR FREE", shows[4].Split("> key Escape")[0]);
            // Only the second Escape closes the carousel and returns to ChooseGame.
            Assert.Contains("== scene ChooseGame", shows[4]);
        }
    }
}
