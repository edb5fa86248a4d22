/*
 * Reads and writes player-only JSON settings files kept in a folder under the game directory.
 * OpenStore wraps that folder in one fake content pack per mod helper, and both Load and Save use
 * that pack for JSON reading and writing. Load writes the defaults when a file is missing. Save
 * writes a temporary file first and leaves the existing file untouched when only whitespace
 * outside strings differs. Failures are logged and not thrown, except for argument checks.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using StardewModdingAPI;

namespace DalroVel.Shared
{
    internal static class PlayerConfigStore
    {
        private const string DirectoryName = "ConfigFiles-v2";
        /// <summary>
        /// Keyed weakly by helper, so each helper gets its own store and the entry can be collected
        /// along with the helper. The Lazy makes the folder creation and fake pack run at most once
        /// per stored entry, even if two callers race in GetValue.
        /// </summary>
        private static readonly ConditionalWeakTable<IModHelper, Lazy<IContentPack>> Stores = new();

        public static T Load<T>(IModHelper helper, IMonitor monitor, string fileName) where T : class, new()
        {
            return Load(helper, monitor, fileName, static () => new T());
        }

        public static T Load<T>(IModHelper helper, IMonitor monitor, string fileName, Func<T> readDefaults) where T : class
        {
            ValidateFileName(fileName);
            if (readDefaults is null)
                throw new ArgumentNullException(nameof(readDefaults));

            try
            {
                IContentPack store = OpenStore(helper);
                if (store.HasFile(fileName))
                {
                    T loaded = store.ReadJsonFile<T>(fileName);
                    // A file that deserializes to null is treated as a failure and lands in the
                    // catch, which returns the defaults without overwriting the file.
                    return loaded ?? throw new InvalidDataException($"The player config file is empty: {GetPath(fileName)}");
                }

                string path = GetPath(fileName);
                T defaults = readDefaults();
                // Defaults are written only when the file is absent, which gives the player an
                // editable file.
                store.WriteJsonFile(fileName, defaults);
                monitor.Log($"Created player-only settings at '{path}'.", LogLevel.Info);
                return defaults;
            }
            catch (Exception ex)
            {
                monitor.Log($"Couldn't load player settings from '{GetPath(fileName)}'; using defaults for this session.\n{ex}", LogLevel.Error);
                // readDefaults runs again here, so it can be invoked twice in one call, and an
                // exception it throws now propagates to the caller.
                return readDefaults();
            }
        }

        public static void Save<T>(IModHelper helper, IMonitor monitor, string fileName, T config) where T : class
        {
            ValidateFileName(fileName);
            try
            {
                IContentPack store = OpenStore(helper);
                // The leading dot and the GUID give each save its own temporary name in the same
                // folder, so Replace and Move stay within one directory.
                string temporaryFileName = $".{Path.GetFileNameWithoutExtension(fileName)}.{Guid.NewGuid():N}.json";
                string temporaryPath = GetPath(temporaryFileName);
                string path = GetPath(fileName);
                try
                {
                    store.WriteJsonFile(temporaryFileName, config);
                    // Returning here still runs the finally block, which deletes the temporary
                    // file and leaves the existing file unchanged.
                    if (File.Exists(path) && JsonFilesEqual(path, temporaryPath))
                        return;

                    if (File.Exists(path))
                        File.Replace(temporaryPath, path, null);
                    else
                        File.Move(temporaryPath, path);
                }
                finally
                {
                    // Cleans up after a skipped write or a failed Replace or Move; after a
                    // successful one the temporary file no longer exists.
                    if (File.Exists(temporaryPath))
                        File.Delete(temporaryPath);
                }
            }
            catch (Exception ex)
            {
                monitor.Log($"Couldn't save player settings to '{GetPath(fileName)}'.\n{ex}", LogLevel.Error);
            }
        }

        private static bool JsonFilesEqual(string leftPath, string rightPath)
        {
            return string.Equals(
                ReadSignificantJson(leftPath),
                ReadSignificantJson(rightPath),
                StringComparison.Ordinal
            );
        }

        /// <summary>
        /// Strips whitespace outside string literals so formatting differences don't count as
        /// changes; for example '{ "a b": 1 }' becomes '{"a b":1}'.
        /// </summary>
        private static string ReadSignificantJson(string path)
        {
            string json = File.ReadAllText(path);
            var builder = new StringBuilder(json.Length);
            bool inString = false;
            bool escaped = false;
            foreach (char character in json)
            {
                if (inString)
                {
                    builder.Append(character);
                    // Tracking escapes stops an escaped quote from ending the string, while a
                    // doubled backslash consumes its own escape so a following quote still closes
                    // it.
                    if (escaped)
                        escaped = false;
                    else if (character == '\\')
                        escaped = true;
                    else if (character == '"')
                        inString = false;
                    continue;
                }

                if (character == '"')
                {
                    inString = true;
                    builder.Append(character);
                }
                else if (!char.IsWhiteSpace(character))
                    builder.Append(character);
            }
            return builder.ToString();
        }

        private static IContentPack OpenStore(IModHelper helper)
        {
            return Stores.GetValue(helper, static owner => new Lazy<IContentPack>(() =>
            {
                string directory = Path.Combine(Constants.GamePath, DirectoryName);
                // The folder must exist before CreateFake points a content pack at it.
                Directory.CreateDirectory(directory);
                return owner.ContentPacks.CreateFake(directory);
            })).Value;
        }

        private static string GetPath(string fileName)
        {
            return Path.Combine(Constants.GamePath, DirectoryName, fileName);
        }

        private static void ValidateFileName(string fileName)
        {
            // Rejects blank names, any name with a directory part (for example 'sub/a.json', whose
            // GetFileName is 'a.json'), and names that don't end in .json, checked
            // case-insensitively.
            if (string.IsNullOrWhiteSpace(fileName) || !string.Equals(fileName, Path.GetFileName(fileName), StringComparison.Ordinal) || !fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Player config names must be simple .json file names.", nameof(fileName));
        }
    }
}
