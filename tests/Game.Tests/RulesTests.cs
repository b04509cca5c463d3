/*
 * Checks small rules by calling them directly and asserting the results. The rules covered are the
 * socket header byte, gzip payloads, base-36 room codes, the loaded game config, save-slot file
 * paths and the key fallback in localized text. The config and save tests call
 * GameConfigs.LoadConfig first. The save test also writes the shared static GameConfigs.indexGame,
 * which the slot file names depend on.
 */
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Rules of the first commit's code that the jobs rest on, called directly.</summary>
    public class RulesTests
    {
        [Fact]
        public void SocketHeaderPacksGroupAndCommandIntoOneFlagByte()
        {
            // Group 1 with command 3 packs into the two bytes shown, while group 0 with command 0
            // packs into a single zero byte.
            Assert.Equal(new byte[] { 0x01, 0x23 }, SocketMessage.ToArray(1, 3));
            Assert.Equal(new byte[] { 0x00 }, SocketMessage.ToArray(0, 0));
            // Decoding is given only the flag byte 0x23 and the payload, and it recovers group 1
            // and command 3 while passing the payload through unchanged.
            SocketMessage plain = SocketMessage.decode(0x23, new byte[] { 7 });
            Assert.Equal((1, 3), (plain.groupId, plain.command));
            Assert.Equal(new byte[] { 7 }, plain.buffer);
        }

        [Fact]
        public void SocketPayloadWithCompressBitIsGunzipped()
        {
            byte[] payload = new byte[7000];
            // The repeating pattern of 0 to 12 makes the 7000 bytes compress well, so the zipped
            // input is much shorter than the expected output.
            for (int i = 0; i < payload.Length; i++) payload[i] = (byte)(i % 13);
            MemoryStream zipped = new MemoryStream();
            // leaveOpen is true so the MemoryStream can still be read after the GZipStream is
            // disposed, and disposing first writes out the gzip trailer that ToArray must include.
            using (GZipStream gz = new GZipStream(zipped, CompressionMode.Compress, true)) gz.Write(payload, 0, payload.Length);
            // 0xA3 is 0x23 plus the 0x80 bit, and with that bit set the same group and command
            // come back with the payload gunzipped.
            SocketMessage msg = SocketMessage.decode(0xA3, zipped.ToArray());
            Assert.Equal((1, 3), (msg.groupId, msg.command));
            Assert.Equal(payload, msg.buffer);
        }

        [Fact]
        public void RoomCodesRoundTripThroughBase36()
        {
            // 1295 is 36 * 36 - 1, the largest two-digit code, and encoding gives it in lower
            // case.
            Assert.Equal("zz", DiaLogCreateJoinHost.EncodeBase36(1295));
            Assert.Equal("0", DiaLogCreateJoinHost.EncodeBase36(0));
            // Decoding accepts upper case, so "ZZ" gives the same 1295.
            Assert.Equal(1295u, DiaLogCreateJoinHost.DecodeBase36("ZZ"));
            // A nine-digit value survives encode then decode unchanged.
            Assert.Equal(123456789u, DiaLogCreateJoinHost.DecodeBase36(DiaLogCreateJoinHost.EncodeBase36(123456789)));
        }

        [Fact]
        public void ConfigStringGivesOneRomPerGameAndTheGameCode()
        {
            // The config must be loaded before the ROM lists and game code below are read.
            GameConfigs.LoadConfig();
            Assert.Equal(3, GameConfigs.romNames.Length);
            // Each ROM has exactly one language entry.
            Assert.Equal(GameConfigs.romNames.Length, GameConfigs.romLanguages.Length);
            Assert.Equal("SF", GameConfigs.GameCode);
        }

        [Fact]
        public void SaveSlotPathsStayInsideTheBundleAndNameTheOfflineSlotByGame()
        {
            GameConfigs.LoadConfig();
            GameSave save = new GameSave();
            // With index 1 selected, the offline slot file name is built from -1, the game code
            // "SF" and the digit 2.
            GameConfigs.indexGame = 1;
            Assert.EndsWith("/Save/-1SF2.sav", save.GetSlotPath(-1));
            // A slot of -5 maps to the same offline file as -1.
            Assert.EndsWith("/Save/-1SF2.sav", save.GetSlotPath(-5));
            // Slot 99 lies past the last slot and is clamped to totalSlot - 1.
            Assert.EndsWith("/Save/" + (save.totalSlot - 1) + ".sav", save.GetSlotPath(99));
            Assert.EndsWith("/Save/4.sav", save.GetSlotPath(4));
            // A fresh run has written no file for slot 4.
            Assert.False(save.IsExist(4));
        }

        [Fact]
        public void LocalizedTextShowsTheStringForItsKeyAndTheKeyItselfWhenMissing()
        {
            // LocalizedText sits on the same GameObject as the Text it writes into.
            GameObject label = new GameObject("label");
            Text text = label.AddComponent<Text>();
            LocalizedText localized = label.AddComponent<LocalizedText>();
            localized.LocalizeText("_ADVANCED_CONTROL_3_BUTTONS");
            Assert.Equal("3 Buttons", text.text);
            // A key with no string is shown as the key itself.
            localized.LocalizeText("_NO_SUCH_KEY");
            Assert.Equal("_NO_SUCH_KEY", text.text);
        }
    }
}
