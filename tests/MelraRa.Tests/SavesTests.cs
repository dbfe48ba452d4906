/*
 * Checks how the app keeps its settings and saves: two tests run the whole app against the stub
 * backend, and the rest call the save and preference classes in-process. Files the app must read
 * are written with DESEncryption under the key from SecurePlayerPrefs.GetPass. Files the app wrote
 * are decrypted the same way to check their contents. Runs that share a work folder see each
 * other's files, which is how a setting or a moved save is checked after a restart.
 */
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Saves;
using UnityEngine;
using Xunit;

namespace MelraRa.Tests
{
    public class SavesTests
    {
        /// <summary>
        /// GetPass gives a char array; it is turned into the string that Encrypt and TryDecrypt
        /// take as their key.
        /// </summary>
        static string Pass => new string(SecurePlayerPrefs.GetPass());

        /// <summary>
        /// The folder is created before the app starts, so a test can put a save there for the app
        /// to find.
        /// </summary>
        static string Persistent(string workDir) => Directory.CreateDirectory(Path.Combine(workDir, "data", "persistent")).FullName;

        [Fact]
        public void J03_SettingsChosenInTheOverlayAreKeptAndTheCacheResetLoadsTheBundlesAgain()
        {
            using var backend = new Backend();
            var workDir = Programs.NewFolder();

            var first = App.Run(backend, "wait 4\ncall UIPublicPanel ToggleSettings true\nset UIPublicPanel.hintToggle.isOn false\n" +
                "set UIPublicPanel.animationToggle.isOn false\nset UIPublicPanel.voicesToggle.isOn false\nset UIPublicPanel.vsyncToggle.isOn false\n" +
                "set UIPublicPanel.soundSlider.value 0.25\nset ToneToggle.isOn true\ncall UIPublicPanel OnFPS 1\n" +
                "set UIPublicPanel.languageDropdown.value 4\nprint Session.Language\nprint UIPublicPanel.frameRateText.text", workDir: workDir);
            // The second run uses the same work folder, so the settings it shows must come from
            // the first run's saves; it sets none of them again.
            var second = App.Run(backend, "wait 4\nprint Session.Language\ncall UIPublicPanel ToggleSettings true\ndump UIPublicPanel\n" +
                "call UIPublicPanel OnResetAssetCache\ncall UIConfirmPanel OnYes\nwait 3", workDir: workDir);

            // UA shows its texts at once and after the restart.
            Assert.Contains("Session.Language = Ukrainian", first);
            // Dropdown value 4 chose Ukrainian, so the frame rate chosen with OnFPS 1 is shown as
            // 60 in Ukrainian text.
            Assert.Contains("UIPublicPanel.frameRateText.text = Кадрів/с: 60", first);
            Assert.Contains("Session.Language = Ukrainian", second);
            Assert.True(SignInTests.Saved(workDir, "language"));
            foreach (var shown in new[] { "hintToggle isOn=False", "animationToggle isOn=False", "voicesToggle isOn=False", "vsyncToggle isOn=False",
                "soundSlider value=0.25", "ToneToggle isOn=True", "frameRateText text=\"Кадрів/с: 60\"" })
                Assert.Contains(shown, second);
            Assert.Contains("Asset bundles cache cleared", second);
            // One backend serves both runs, so its log adds up the bundle downloads of both runs
            // and of the cache reset.
            Assert.Equal(3, Regex.Matches(backend.Log, "GET /files/ded.bundle -> 200").Count);
        }

        [Fact]
        public void J26_SaveUnderTheOldNameMovesToTheProfileIdAndKeepsWhatIsWrittenEncrypted()
        {
            using var backend = new Backend();
            var workDir = Programs.NewFolder();
            // The old save is named after the login and the display name; after sign-in it must be
            // gone, and its content must be in id1001.bin.
            var oldSave = Path.Combine(Persistent(workDir), "student@example.com_Anna Petrenko.bin");
            File.WriteAllText(oldSave, new DESEncryption().Encrypt("{\"chatId\":\"c-42\",\"last_message_text\":\"old\"}", Pass));

            var output = App.Run(backend, "wait 4\ncall UIGreetings OnStartBtn\ncall UIUserTypePanel OnUser\n" +
                "set UIAuthorizationPanel.login.text student@example.com\nset UIAuthorizationPanel.password.text student\n" +
                "call UIAuthorizationPanel OnStartButton\nwait 5\nprint SaveManager.currentSave.chatId\ncall UIPublicPanel ToggleMessage true\nwait 2", workDir: workDir);

            Assert.Contains("SaveManager.currentSave.chatId = c-42", output);
            Assert.False(File.Exists(oldSave));
            Assert.True(new DESEncryption().TryDecrypt(File.ReadAllText(Path.Combine(Persistent(workDir), "id1001.bin")), Pass, out var json));
            var save = JObject.Parse(json);
            Assert.Equal("c-42", (string)save["chatId"]);
            // The message panel opened during the run replaces the saved "old" text, and the
            // rewritten file still decrypts with the same key.
            Assert.StartsWith("Lesson on Friday", (string)save["last_message_text"]);
        }

        // SaveManager (internal): CreateSave<SaveFile>(name, oldName, encrypt).
        static SaveFile CreateSave(string name, string oldName, bool encrypt) =>
            (SaveFile)typeof(SaveFile).Assembly.GetType("Saves.SaveManager").GetMethod("CreateSave").MakeGenericMethod(typeof(SaveFile))
                .Invoke(null, new object[] { name, oldName, encrypt });

        [Theory]
        [InlineData(true, ".bin")]
        [InlineData(false, ".sav")]
        public void SavedFileIsReadBackAndOnlyTheEncryptedOneHidesItsJson(bool encrypt, string ext)
        {
            // The save files are written to the persistent folder under the data path that
            // Prefs.Fresh returns.
            var persistent = Path.Combine(Prefs.Fresh(), "persistent");
            var save = CreateSave("id7", "id7", encrypt);
            save.chatId = "c-7";

            Assert.True(save.Save());

            var text = File.ReadAllText(Path.Combine(persistent, "id7" + ext));
            // Only the plain .sav file shows the chat id as text. A second CreateSave must still
            // read the id back from either kind of file.
            Assert.Equal(!encrypt, text.Contains("c-7"));
            Assert.Equal("c-7", CreateSave("id7", "id7", encrypt).chatId);
        }

        [Fact]
        public void UnreadableSaveIsKeptAsideAndTheGameStartsFromDefaults()
        {
            var persistent = Directory.CreateDirectory(Path.Combine(Prefs.Fresh(), "persistent")).FullName;
            // This file decrypts, but what it holds is not valid JSON, so the load fails after
            // decryption.
            File.WriteAllText(Path.Combine(persistent, "id8.bin"), new DESEncryption().Encrypt("{not json", Pass));
            // A save under the old name that does not decrypt is not moved, and stays where it is.
            File.WriteAllText(Path.Combine(persistent, "old8.bin"), "{\"chatId\":\"c-8\"}");

            var save = CreateSave("id8", "old8", true);

            // A failed load leaves default values: there is no chat id, but a village object is
            // made. The bad file is renamed with a .corrupted ending.
            Assert.Null(save.chatId);
            Assert.NotNull(save.village);
            Assert.True(File.Exists(Path.Combine(persistent, "id8.bin.corrupted")));
            Assert.False(File.Exists(Path.Combine(persistent, "id8.bin")));
            Assert.True(File.Exists(Path.Combine(persistent, "old8.bin")));
        }

        [Fact]
        public void SecurePrefsHideKeyAndValueAndStillReadAPlainOldValue()
        {
            var dataPath = Prefs.Fresh();
            // userId is written through the secure wrapper, while FramesPerSecond goes straight
            // into PlayerPrefs as a plain value.
            SecurePlayerPrefs.SetInt("userId", 1001);
            PlayerPrefs.SetInt("FramesPerSecond", 60);
            SecurePlayerPrefs.Save();

            var file = File.ReadAllText(Path.Combine(dataPath, "PlayerPrefs.json"));
            Assert.DoesNotContain("userId", file);
            Assert.DoesNotContain("1001", file);
            // The hidden int reads back both as an int and as a string. The plain FramesPerSecond
            // is still found (60, not the default 30), and showHints, which was never set, gives
            // its default, true.
            Assert.Equal(1001, SecurePlayerPrefs.GetInt("userId"));
            Assert.Equal("1001", SecurePlayerPrefs.GetString("userId"));
            Assert.Equal(60, SecurePlayerPrefs.GetInt("FramesPerSecond", 30));
            Assert.True(SecurePlayerPrefs.GetBool("showHints", true));
        }
    }
}
