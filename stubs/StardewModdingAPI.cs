// A stand-in for the mod loader SMAPI, which can't be had here: only the members that FjordStorage
// calls, with the little behaviour its callers rely on. It is not the loader.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace StardewModdingAPI.Utilities
{
    /// <summary>One value per split-screen player, made by the factory on first read.</summary>
    public class PerScreen<T>
    {
        private readonly Dictionary<int, T> Values = new();
        private readonly Func<T> Create;

        public PerScreen() : this(() => default) { }

        public PerScreen(Func<T> createNewState) => this.Create = createNewState;

        public T Value
        {
            get => this.Values.TryGetValue(Context.ScreenId, out T value) ? value : this.Values[Context.ScreenId] = this.Create();
            set => this.Values[Context.ScreenId] = value;
        }
    }
}

namespace StardewModdingAPI
{
    /// <summary>The state of the game, set by the host.</summary>
    public static class Context
    {
        public static bool IsWorldReady { get; set; }
        public static bool IsMainPlayer { get; set; } = true;
        public static int ScreenId { get; set; }
    }

    public static class Constants
    {
        /// <summary>The game's folder, set by the host.</summary>
        public static string GamePath { get; set; }
    }

    public enum LogLevel { Info, Error }

    public enum SButton { MouseLeft, B, K }

    public interface IMonitor
    {
        void Log(string message, LogLevel level);
    }

    public interface IManifest
    {
        string Name { get; }
        string UniqueID { get; }
        string EntryDll { get; }
    }

    public interface IModRegistry
    {
        /// <summary>The API that the mod with this id gave, or null when that mod isn't there.</summary>
        T GetApi<T>(string uniqueID) where T : class;
    }

    public interface IContentPack
    {
        bool HasFile(string path);
        T ReadJsonFile<T>(string file) where T : class;
        void WriteJsonFile<T>(string file, T data) where T : class;
    }

    public interface IContentPackHelper
    {
        IContentPack CreateFake(string directoryPath);
    }

    public interface IModHelper
    {
        IContentPackHelper ContentPacks { get; }
        IModRegistry ModRegistry { get; }
    }

    /// <summary>The helper a mod gets: JSON files in folders, and the APIs that other mods gave.</summary>
    public class ModHelper : IModHelper, IContentPackHelper, IModRegistry
    {
        private readonly IDictionary<string, object> Apis;

        public IContentPackHelper ContentPacks => this;
        public IModRegistry ModRegistry => this;

        public ModHelper(IDictionary<string, object> apis) => this.Apis = apis;

        public IContentPack CreateFake(string directoryPath) => new ContentPack(directoryPath);

        public T GetApi<T>(string uniqueID) where T : class
            => this.Apis.TryGetValue(uniqueID, out object api) ? api as T : null;
    }

    /// <summary>JSON files in one folder.</summary>
    public class ContentPack : IContentPack
    {
        private static readonly JsonSerializerSettings Settings = new() { Formatting = Formatting.Indented, Converters = { new StringEnumConverter() } };
        private readonly string Folder;

        public ContentPack(string folder) => this.Folder = folder;

        public bool HasFile(string path) => File.Exists(Path.Combine(this.Folder, path));

        public T ReadJsonFile<T>(string file) where T : class
            => this.HasFile(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(this.Folder, file)), Settings) : null;

        public void WriteJsonFile<T>(string file, T data) where T : class
            => File.WriteAllText(Path.Combine(this.Folder, file), JsonConvert.SerializeObject(data, Settings));
    }
}
