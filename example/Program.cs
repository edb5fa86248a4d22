// Does the host's part, as the game and its mod loader would: a game with a host player on a farm, the
// mod loaded from its folder through the stand-in loader, the game's events raised, and what comes back.
using System;
using System.IO;
using Pathoschild.Stardew.Common.Integrations.GenericModConfigMenu;
using StardewModdingAPI;
using StardewValley;
using StardewValley.Network;

Constants.GamePath = Directory.CreateTempSubdirectory("game").FullName;
var farm = new Farm { Name = "Farm" };
Game1.locations.Add(farm);
Game1.player = new Farmer { currentLocation = farm };
Context.IsWorldReady = true;

var loader = new ModLoader();
var configMenu = new ConfigMenu();
loader.Apis["spacechase0.GenericModConfigMenu"] = configMenu;
loader.Load(AppContext.BaseDirectory);
loader.Events.GameLaunched?.Invoke(null, new());
loader.Events.SaveLoaded?.Invoke(null, new());
NetMutex mutex = Game1.player.team.globalInventoryMutexes["garnovex.FjordStorage/ShippingBin"];

loader.Events.ButtonPressed?.Invoke(null, new(SButton.B));
Console.WriteLine($"B pressed: the menu is {Game1.activeClickableMenu?.GetType().Name}, the lock is held: {mutex.IsLockHeld()}");
loader.Tick();
Game1.activeClickableMenu.exitThisMenu();
loader.Tick();
Console.WriteLine($"closed and ticked: the lock is taken: {mutex.IsLocked()}");

Farmer host = Game1.player;
Game1.player = new Farmer { team = host.team, currentLocation = farm };
mutex.RequestLock();
Game1.player = host;
loader.Events.ButtonPressed?.Invoke(null, new(SButton.B));
Console.WriteLine($"B pressed while another player holds the lock: '{Game1.hudMessages[^1]}', the menu is {Game1.activeClickableMenu?.GetType().Name ?? "none"}");

configMenu.SetKey(SButton.K);
configMenu.Save();
Console.WriteLine($"key set to K on the config page and saved:\n{File.ReadAllText(Path.Combine(Constants.GamePath, "ConfigFiles-v2", "FjordStorage.json"))}");

/// <summary>A small stand-in for Generic Mod Config Menu: prints the options registered and keeps the key option.</summary>
internal class ConfigMenu : IGenericModConfigMenuApi
{
    public Action Save;
    public Action<SButton> SetKey;

    public void Register(IManifest mod, Action reset, Action save, bool titleScreenOnly = false)
    {
        this.Save = save;
        Console.WriteLine($"config page registered for {mod.Name}");
    }

    public void AddKeybind(IManifest mod, Func<SButton> getValue, Action<SButton> setValue, Func<string> name, Func<string> tooltip = null, string fieldId = null)
    {
        this.SetKey = setValue;
        Console.WriteLine($"  option '{name()}' ({tooltip?.Invoke()}): {getValue()}");
    }
}
