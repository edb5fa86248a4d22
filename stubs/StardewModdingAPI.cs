// A stand-in for the mod loader SMAPI, which can't be had here: only the members that FjordStorage
// calls, with the little behaviour its callers rely on. It is not the loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Menus;
using StardewValley.Objects;

namespace StardewModdingAPI.Events
{
    /// <summary>The game's events by group; here every group is the one <see cref="ModEvents"/>.</summary>
    public interface IModEvents
    {
        ModEvents GameLoop { get; }
        ModEvents Input { get; }
        ModEvents Display { get; }
        ModEvents World { get; }
    }

    /// <summary>The game's events, which mods hook and the host raises.</summary>
    public class ModEvents : IModEvents
    {
        public ModEvents GameLoop => this;
        public ModEvents Input => this;
        public ModEvents Display => this;
        public ModEvents World => this;
        public EventHandler<GameLaunchedEventArgs> GameLaunched;
        public EventHandler<SaveLoadedEventArgs> SaveLoaded;
        public EventHandler<UpdateTickedEventArgs> UpdateTicked;
        public EventHandler<ReturnedToTitleEventArgs> ReturnedToTitle;
        public EventHandler<ButtonPressedEventArgs> ButtonPressed;
        public EventHandler<MenuChangedEventArgs> MenuChanged;
        public EventHandler<RenderedActiveMenuEventArgs> RenderedActiveMenu;
        public EventHandler<ChestInventoryChangedEventArgs> ChestInventoryChanged;
    }

    public class GameLaunchedEventArgs : EventArgs { }
    public class SaveLoadedEventArgs : EventArgs { }
    public class UpdateTickedEventArgs : EventArgs { }
    public class ReturnedToTitleEventArgs : EventArgs { }
    public record ButtonPressedEventArgs(SButton Button, ICursorPosition Cursor = null);
    public record MenuChangedEventArgs(IClickableMenu OldMenu, IClickableMenu NewMenu);
    public record RenderedActiveMenuEventArgs(SpriteBatch SpriteBatch);
    public record ChestInventoryChangedEventArgs(Chest Chest);
}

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

    public interface ICursorPosition
    {
        Vector2 ScreenPixels { get; }
    }

    public record CursorPosition(Vector2 ScreenPixels) : ICursorPosition;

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
        IModEvents Events { get; }
    }

    /// <summary>The base of a mod's entry class.</summary>
    public abstract class Mod
    {
        public IModHelper Helper { get; internal set; }
        public IMonitor Monitor { get; internal set; }
        public IManifest ModManifest { get; internal set; }

        public abstract void Entry(IModHelper helper);

        public virtual object GetApi() => null;
    }

    /// <summary>The loader's part: loads a mod from its folder, keeps the APIs that mods give, and runs update ticks.</summary>
    public class ModLoader
    {
        private IClickableMenu LastMenu;

        public ModEvents Events { get; } = new();

        /// <summary>The APIs that mods gave, by UniqueID; the host may add another mod's.</summary>
        public Dictionary<string, object> Apis { get; } = new();

        public Mod Load(string folder)
        {
            Manifest manifest = JsonConvert.DeserializeObject<Manifest>(File.ReadAllText(Path.Combine(folder, "manifest.json")));
            string name = Path.GetFileNameWithoutExtension(manifest.EntryDll);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.GetName().Name == name)
                ?? Assembly.LoadFrom(Path.Combine(folder, manifest.EntryDll));
            Mod mod = (Mod)Activator.CreateInstance(assembly.GetTypes().Single(p => p.IsSubclassOf(typeof(Mod))));
            mod.ModManifest = manifest;
            mod.Monitor = new Monitor(manifest.Name);
            mod.Helper = new ModHelper(this);
            mod.Entry(mod.Helper);
            if (mod.GetApi() is { } api)
                this.Apis[manifest.UniqueID] = api;
            return mod;
        }

        /// <summary>Raise MenuChanged when the active menu changed since the last tick, then UpdateTicked.</summary>
        public void Tick()
        {
            IClickableMenu menu = Game1.activeClickableMenu;
            if (menu != this.LastMenu)
            {
                MenuChangedEventArgs args = new(this.LastMenu, menu);
                this.LastMenu = menu;
                this.Events.MenuChanged?.Invoke(null, args);
            }
            this.Events.UpdateTicked?.Invoke(null, new());
        }
    }

    public class Manifest : IManifest
    {
        public string Name { get; set; }
        public string UniqueID { get; set; }
        public string EntryDll { get; set; }
    }

    /// <summary>Writes a mod's log to the console.</summary>
    public class Monitor : IMonitor
    {
        private readonly string Source;

        public Monitor(string source) => this.Source = source;

        public void Log(string message, LogLevel level) => Console.WriteLine($"[{this.Source}] {level}: {message}");
    }

    /// <summary>The helper a mod gets: JSON files in folders, the APIs that other mods gave, and the events.</summary>
    public class ModHelper : IModHelper, IContentPackHelper, IModRegistry
    {
        private readonly ModLoader Loader;

        public IContentPackHelper ContentPacks => this;
        public IModRegistry ModRegistry => this;
        public IModEvents Events => this.Loader.Events;

        public ModHelper(ModLoader loader) => this.Loader = loader;

        public IContentPack CreateFake(string directoryPath) => new ContentPack(directoryPath);

        public T GetApi<T>(string uniqueID) where T : class
            => this.Loader.Apis.TryGetValue(uniqueID, out object api) ? api as T : null;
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
