using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>Controls and settings (J20-J25, J28, J33), played through host/.</summary>
    public class ControlsTests
    {
        static readonly string[] ToMenu = { "wait 1", "tap CoverGame 1", "wait 1" };
        static readonly string[] ToEditor = { "wait 1", "tap CoverGame 1", "wait 1", "tap Social", "tap Customize", "wait 1" };

        static string Play(string[] start, params string[] lines) { return HostRun.Play(Concat(start, lines)); }

        static string[] Concat(string[] a, string[] b)
        {
            var all = new string[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }

        [Fact]
        public void J20_MovedResizedSixButtonLayoutIsKeptAndUsedInGame()
        {
            string run = Play(ToEditor, "show", "type hapticSelect 2", "tap btnA", "drag btnB 0 80", "type LayoutDropdown 1", "type styleSelect 1", "show",
                "tap confirm", "pref btn_a_scale", "pref KEY_BUTTON_LAYOUT", "pref KEY_CONTROLLER_STYLE", "pref KEY_VIBRATION_MODE",
                "tap Close", "tap Start", "wait 2", "show");
            // The editor opens on the stored style's caption and the layout the game draws on this screen.
            string first = run.Split("> show")[1];
            Assert.Contains("\"Modern\"", first);
            Assert.Contains("dPad@(203,203)x1.0 btnA@(1459,108)x1.0 btnB@(1649,176)x1.0", first);
            Assert.Contains("\"6 buttons\" \"Vibration: Strong\" \"Arcade\"", run);
            Assert.Contains("[device] vibrate 20 ms", run);
            Assert.Contains("btnA@(1459,108)x1.2 btnB@(1649,256)x1.0", run);
            Assert.Contains("btn_a_scale = 1.2", run);
            Assert.Contains("KEY_BUTTON_LAYOUT = 6", run);
            Assert.Contains("KEY_CONTROLLER_STYLE = 1", run);
            Assert.Contains("KEY_VIBRATION_MODE = 2", run);
            // In game: A is 1.2 times the base size, B sits where it was dropped, X/Y/Z are on screen, the core has a six-button pad.
            Assert.Contains("btnA@(1459,108) size 0.0324", run);
            Assert.Contains("btnB@(1649,256) size 0.027", run);
            Assert.Contains("btnX@", run);
            Assert.Contains("6-button pad", run);
        }

        [Fact]
        public void J20_Check_OverlapDisablesConfirm_DragIsClamped_ResetAsks()
        {
            string run = Play(ToEditor, "drag btnB -190 -68", "show", "drag btnB 0 200", "show", "tap btnA", "tap btnA", "drag btnB 0 -138", "show",
                "drag btnC -3000 3000", "show", "tap Reset", "tap Yes", "show", "tap confirm", "pref btn_c_offset_x");
            string[] shows = run.Split("> show");
            Assert.Contains("[confirm (off)]", shows[1]);
            Assert.DoesNotContain("[confirm (off)]", shows[2]);
            // btnA grown to 1.5 since btnB first touched it: 62 px apart, they overlap by btnA's new size.
            Assert.Contains("btnA@(1459,108)x1.5 btnB@(1459,170)x1.0", shows[3]);
            Assert.Contains("[confirm (off)]", shows[3]);
            // Past the top-left of the right-hand area: held at its edge, the radius inside.
            Assert.Contains("btnC@(1088,634)", shows[4]);
            Assert.Contains("+ Dialog2Buttons\n    \"Reset Controls\"", run);
            Assert.Contains("btnB@(1649,176)x1.0 btnC@(1839,244)", shows[5]);
            Assert.Contains("btn_c_offset_x = 0.0423", run);
        }

        [Fact]
        public void J21_OpacityIsStoredAndAppliedInGame_ResetAsksFirst()
        {
            string run = Play(ToEditor, "tap opacitySetting", "type opacitySlider 40", "tap ConfirmOpacity", "tap opacitySetting", "tap ResetOpacity",
                "tap No", "pref KEY_CONTROLLER_OPACITY", "tap confirm", "tap Close", "tap Start", "wait 2", "show");
            Assert.Contains("+ Dialog2Buttons\n    \"Reset Controls\"", run);
            Assert.Contains("KEY_CONTROLLER_OPACITY = 0.4", run);
            // Confirm without moving anything keeps the controls where the game draws them.
            Assert.Contains("btnA@(1459,108) size 0.027 alpha 0.4", run);
        }

        [Fact]
        public void J22_RemappedPadButtonDrivesTheNewActionInGame()
        {
            // START's pad button (Y) is given to A, and the swap puts START on X; START's own row then takes B (C gets X),
            // and holding B opens the pause menu. The rows of X, Y and Z, which the games don't use, are hidden.
            string run = Play(ToMenu, "pad Action1", "tap Social", "tap BTN_A-0", "wait 1", "pad Action4", "tap BTN_START-0", "wait 1", "pad Action2",
                "tap BTN_START-1", "wait 1", "pad LeftBumper", "show", "tap Confirm",
                "pref KEY_CONTROLLER_MAPPING", "tap Start", "wait 2", "tap Overlay", "pad Action4 1", "wait 1", "show", "pad Action2 1", "wait 1");
            Assert.Contains("+ DialogControllerMapping\n    \"X\" \"NONE\" \"A\"", run);
            Assert.Contains("[BTN_C-1] [BTN_START-0] [BTN_START-1] [BTN_REWIND-0]", run);
            Assert.Contains("\"Y\" \"NONE\" \"A\" \"NONE\" \"X\" \"NONE\" \"B\"", run);
            Assert.Contains("\"BTN_A\":[\"Y\",\"NONE\"]", run);
            // START is on B and also on L1; holding B alone is the long press that pauses, the released L1 aside.
            Assert.Contains("\"BTN_START\":[\"B\",\"L1\"]", run);
            string game = run.Substring(run.IndexOf("== scene Game"));
            Assert.DoesNotContain("DialogPause", game.Substring(0, game.IndexOf("> pad Action2")));
            Assert.Contains("+ DialogPause", game.Substring(game.IndexOf("> pad Action2")));
        }

        [Fact]
        public void J22_Check_UnboundRequiredActionIsRefused_ControllerFileReadsBack()
        {
            // A's second slot takes the pad's B, which was C's only key: C is left unbound.
            Server.Ensure();
            string data = HostRun.NewDataFolder();
            string run = HostRun.Play(new[] { "dataFolder=" + data }, Concat(ToMenu, new[] { "pad Action1", "tap Social", "tap BTN_A-1", "wait 1", "pad Action2", "show",
                "tap Confirm", "pref KEY_CONTROLLER_MAPPING", "tap OK", "tap Close", "tap Settings", "tap GooglePlus", "wait 2",
                "call AccountManager.SaveControllerConfig", "wait 1", "call AccountManager.LoadControllerConfig", "wait 2" }));
            Assert.Contains("\"X\" \"B\" \"A\" \"NONE\" \"NONE\" \"NONE\"", run);
            Assert.Contains("+ DialogConfirmation", run);
            Assert.Contains("KEY_CONTROLLER_MAPPING is not set", run);
            // controller.txt holds each button as "<number>,<label>", the form its reader parses when the cloud copy comes back.
            Assert.Contains("You are signed in.", run);
            Assert.DoesNotContain("errorCode=", run);
            Assert.DoesNotContain("Exception", run.Substring(run.IndexOf("> call AccountManager.LoadControllerConfig")));
            string saved = File.ReadAllText(Path.Combine(data, "controller.txt"));
            Assert.Contains("\"Name\":\"Gamepad\",\"A\":\"9,A\",\"B\":\"10,B\",\"X\":\"11,X\"", saved);
        }

        [Fact]
        public void J23_LegacyWindowSwapsButtonFunctions_SwitchingOffCancels()
        {
            string run = Play(ToMenu, "tap ControlSetting", "toggle Action1", "toggle Action1", "toggle Action2", "toggle Action3", "show",
                "tap Close", "pref GameSetting");
            Assert.Contains("\"Attack\" \"Skill\" \"Jump\"", run);
            Assert.Contains("GameSetting = {\"Action1\":1,\"Action2\":0,\"Action3\":2", run);
        }

        [Fact]
        public void J24_ControlsHelpScreensOpen()
        {
            string run = Play(ToMenu, "tap Social", "tap Handheld", "tap Back", "tap CustomizeInstruction", "key Escape");
            Assert.Contains("+ DialogControlsHandheld", run);
            Assert.Contains("- DialogControlsHandheld", run);
            Assert.Contains("+ DialogCustomizeControlInstruction", run);
            Assert.Contains("- DialogCustomizeControlInstruction", run);
        }

        [Fact]
        public void J25_SoundOffIsStoredAndLabelled()
        {
            string run = Play(ToMenu, "tap Settings", "tap Sound", "show", "pref SoundSetting", "tap Sound", "pref SoundSetting");
            Assert.Contains("[Sound: Music: Off]", run);
            Assert.Contains("SoundSetting = 0", run);
            Assert.Contains("SoundSetting = 1", run);
        }

        [Fact]
        public void J28_NotificationsOffDropsTopicsAndOnSubscribesThem()
        {
            string data = HostRun.NewDataFolder();
            string run = HostRun.Play(new[] { "dataFolder=" + data }, Concat(ToMenu, new[] { "tap Settings", "tap Notification", "wait 2", "pref KEY_ENABLE_NOTIFICATION", "show", "tap Notification", "wait 2", "pref KEY_ENABLE_NOTIFICATION" }));
            string off = run.Substring(run.IndexOf("NotificationToggle\n"));
            Assert.Contains("KEY_ENABLE_NOTIFICATION = 0", off);
            Assert.Contains("Notifications: Off", off);
            Assert.Contains("KEY_ENABLE_NOTIFICATION = 1", off.Substring(off.IndexOf("KEY_ENABLE_NOTIFICATION = 0")));
            // The stand-in's own record, in order: off drops the topics, on subscribes them again.
            string log = File.ReadAllText(Path.Combine(data, "standin-events.log"));
            Assert.Contains("push unsubscribe Non_Payers", log);
            string on = log.Substring(log.LastIndexOf("push unsubscribe Non_Payers"));
            foreach (string topic in new[] { "Shining_Force", "App_Version_Android_10", "Non_Payers" }) Assert.Contains("push subscribe " + topic, on);
        }

        [Fact]
        public void J28_Check_UnderAgeSeesNoNotificationToggle()
        {
            string run = HostRun.Play(new[] { "deviceCountry=DE" }, "wait 1", "tap 1", "tap 0", "tap ok", "tap OK", "wait 1", "tap CoverGame 1", "wait 1", "tap Settings");
            string settings = run.Substring(run.IndexOf("+ DialogSettings"));
            Assert.Contains("[Sound: Music: On]", settings);
            Assert.DoesNotContain("Notification", settings.Substring(0, settings.IndexOf(">")));
        }

        [Fact]
        public void J33_CreditsAreShown()
        {
            string run = Play(ToMenu, "tap Settings", "tap Information", "tap Credits",
                "call DialogCredit.OnCloseClicked BUTTON_ACTION_CLOSE,CLOSE_PREVIOUS_DIALOGS", "wait 1", "show",
                "call DialogSettings.OnCloseClicked CLOSE_PREVIOUS_DIALOGS", "wait 1", "tap Settings");
            Assert.Contains("+ DialogCredit\n    \"<color=#3FA3F8>Publisher</color>", run);
            // The close-previous flag among other parts closes every dialog but the settings, which the menu keeps.
            string closed = run.Substring(run.IndexOf("> show\n"));
            Assert.Contains("dialog DialogSettings:", closed);
            Assert.DoesNotContain("DialogInformation", closed.Substring(0, closed.IndexOf("> call")));
            // Closing all from the kept settings dialog itself leaves no dialog over the menu.
            Assert.Contains("+ DialogSettings", run.Substring(run.LastIndexOf("> tap Settings\n")));
        }
    }
}
