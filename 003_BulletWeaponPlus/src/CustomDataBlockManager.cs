/*
 * Loads the custom archetype datablocks once at plugin load and indexes the enabled ones by
 * archetype ID for the Harmony patches to look up. Initialize makes sure the folder and file exist
 * under the MTFO custom path, writing a sample on the first run. It then deserializes the file
 * into Config and copies the enabled entries into Settings.
 */
using MTFO.Managers;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace BulletWeaponPlus {
    class CustomDatablockManager {
        public static List<AdvancedArchetypeDatablock> Config = new List<AdvancedArchetypeDatablock>();

        public static Dictionary<uint, AdvancedArchetypeDatablock> Settings = new Dictionary<uint, AdvancedArchetypeDatablock>();

        public static string FilePath;
        public static string FileContent;

        public static JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions {
            WriteIndented = true,
            AllowTrailingCommas = true,
        };

        public static void Initialize() {
            L.Info($"{Plugin.NAME}" + $" version{Plugin.VERSION} by ixlevel" + $"\nDeserializing custom archetype data");

            FilePath = Path.Combine(ConfigManager.CustomPath, "ixlevel");
            if (!Directory.Exists(FilePath)) {
                Directory.CreateDirectory(FilePath);
            }

            FilePath = Path.Combine(FilePath, "AdvancedArchetype.json");
            if (!File.Exists(FilePath)) {
                L.Info("First time setup: generating AdvancedArchetype.json");
                Config = new List<AdvancedArchetypeDatablock> { } ;
                // The sample uses default values, so its InternalEnabled is false: it is written
                // to disk but never registered in Settings.
                Config.Add(new AdvancedArchetypeDatablock { });
                FileContent = JsonSerializer.Serialize(Config, JsonSerializerOptions);
                File.WriteAllText(FilePath, FileContent);
            }
            else {
                FileContent = File.ReadAllText(FilePath);
                // Malformed JSON throws here; a file containing only null gives a null Config,
                // which is handled below.
                Config = JsonSerializer.Deserialize<List<AdvancedArchetypeDatablock>>(FileContent, JsonSerializerOptions);
            }

            if (Config == null) {
                L.Error("Error reading AdvancedArchetype datablock - Deserialized content is null!");
                return;
            }

            foreach (var datablock in Config) {
                if (datablock.InternalEnabled) {
                    // TryAdd keeps the first enabled entry for an ArchetypeID and silently skips
                    // any later duplicates.
                    Settings.TryAdd(datablock.ArchetypeID, datablock);
                }
            }
        }
    }
}
