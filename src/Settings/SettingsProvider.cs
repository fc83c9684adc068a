using System;
using System.IO;
using System.Text.Json;

namespace FenreNia.Settings
{
    /// <summary>
    /// Keeps the settings as JSON beside the signing library's files, in
    /// ApplicationData/TelreRo/Signer/settings.json. A missing file loads the defaults.
    /// </summary>
    public class SettingsProvider
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };

        public string FilePath { get; }

        public Settings Default { get; private set; } = new Settings();

        public SettingsProvider(string filePath = null)
        {
            FilePath = filePath ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelreRo", "Signer", "settings.json");
        }

        public void Load()
        {
            Default = File.Exists(FilePath) ? Read(FilePath) : new Settings();
        }

        public void Save()
        {
            Write(FilePath);
        }

        public void Export(string path)
        {
            Write(path);
        }

        /// <summary>
        /// The imported settings replace the current ones and are saved.
        /// </summary>
        public void Import(string path)
        {
            Default = Read(path);
            Save();
        }

        private static Settings Read(string path)
        {
            return JsonSerializer.Deserialize<Settings>(File.ReadAllText(path), JsonOptions) ?? new Settings();
        }

        private void Write(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(Default, JsonOptions));
        }
    }
}
