using System;
using System.Collections.Generic;
using System.IO;
using FenreNia.Data;
using FenreNia.Settings;
using Xunit;

namespace TelreRoSigner.Tests
{
    public class SettingsProviderTests : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_directory))
                Directory.Delete(_directory, true);
        }

        private static void FillUsers(SettingsProvider settings)
        {
            settings.Default.UserIndex = 1;
            settings.Default.AutoSignDirectory = "/tmp/auto";
            settings.Default.Users = new List<UserData>
            {
                new UserData { DisplayName = "Перший", MediaTypeCode = "FileMedia", CaCode = "43395033", KeyFilePath = "/keys/first.pfx" },
                new UserData { DisplayName = "Другий", MediaTypeCode = "DepositSignSignServer", CloudClientId = "+380501234567", DisableUsingOcspServer = true },
            };
        }

        [Fact]
        public void SaveThenLoadKeepsUsersAndSelectedIndex()
        {
            var saved = new SettingsProvider(Path.Combine(_directory, "settings.json"));
            FillUsers(saved);
            saved.Save();

            var loaded = new SettingsProvider(saved.FilePath);
            loaded.Load();

            Assert.Equal(1, loaded.Default.UserIndex);
            Assert.Equal("/tmp/auto", loaded.Default.AutoSignDirectory);
            Assert.Equal(new[] { "Перший", "Другий" }, loaded.Default.Users.ConvertAll(u => u.DisplayName));
            Assert.Equal("/keys/first.pfx", loaded.Default.Users[0].KeyFilePath);
            Assert.Equal("43395033", loaded.Default.Users[0].CaCode);
            Assert.Equal("+380501234567", loaded.Default.Users[1].CloudClientId);
            Assert.True(loaded.Default.Users[1].DisableUsingOcspServer);
        }

        [Fact]
        public void ExportThenImportReplacesUsersAndSavesThem()
        {
            var source = new SettingsProvider(Path.Combine(_directory, "a", "settings.json"));
            FillUsers(source);
            string exported = Path.Combine(_directory, "export.json");
            source.Export(exported);

            var target = new SettingsProvider(Path.Combine(_directory, "b", "settings.json"));
            target.Default.Users.Add(new UserData { DisplayName = "Старий" });
            target.Import(exported);

            Assert.Equal(new[] { "Перший", "Другий" }, target.Default.Users.ConvertAll(u => u.DisplayName));
            var reloaded = new SettingsProvider(target.FilePath);
            reloaded.Load();
            Assert.Equal(2, reloaded.Default.Users.Count);
        }

        [Fact]
        public void LoadWithoutFileGivesDefaults()
        {
            var settings = new SettingsProvider(Path.Combine(_directory, "missing.json"));
            FillUsers(settings);
            settings.Load();

            Assert.Empty(settings.Default.Users);
            Assert.Equal(0, settings.Default.UserIndex);
        }
    }
}
