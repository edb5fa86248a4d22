// Does the host's part, as the game and its mod loader would: a game with a host player on a farm, the
// mod loaded from its folder through the stand-in loader, the game's events raised, and what comes back.
using System;
using System.Collections.Generic;
using System.IO;
using DalroVel.Automation;
using Microsoft.Xna.Framework;
using Pathoschild.Stardew.ChestsAnywhere;
using Pathoschild.Stardew.Common.Integrations.GenericModConfigMenu;
using StardewModdingAPI;
using StardewValley;
using StardewValley.Menus;
using StardewValley.Network;
using StardewValley.Objects;

Constants.GamePath = Directory.CreateTempSubdirectory("game").FullName;
var farm = new Farm { Name = "Farm" };
Game1.locations.Add(farm);
Game1.player = new Farmer { currentLocation = farm };
Context.IsWorldReady = true;

var loader = new ModLoader();
var configMenu = new ConfigMenu();
loader.Apis["spacechase0.GenericModConfigMenu"] = configMenu;
loader.Apis["garnovex.FjordAutomation"] = new Automation();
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

var chest = new Chest("130");
var menu = new ItemGrabMenu(new List<Item>(), chest);
Game1.activeClickableMenu = menu;
loader.Tick();
var api = new ModHelper(loader).ModRegistry.GetApi<IChestsAnywhereApi>("garnovex.FjordStorage");
Console.WriteLine($"supported chest opened: IsOverlayActive = {api.IsOverlayActive()}");
Click(0);
Console.WriteLine($"clicked 'Store items': the chest's modData is {string.Join(", ", chest.modData)}");
NetworkRelayContract.SetOutputControlLocked(chest.modData, true);
Click(1);
Console.WriteLine($"locked 'Take items' and clicked it: still enabled = {NetworkRelayContract.IsOutputEnabled(chest.modData)}");
Game1.activeClickableMenu = new ItemGrabMenu(new List<Item>(), new Chest("275"));
loader.Tick();
Console.WriteLine($"unsupported chest opened: IsOverlayActive = {api.IsOverlayActive()}");

// Clicks an automate option: one 40-pixel line each, from 16 pixels right of the menu's top-right corner.
void Click(int line) => loader.Events.ButtonPressed?.Invoke(null, new(SButton.MouseLeft, new CursorPosition(new Vector2(menu.xPositionOnScreen + menu.width + 20, menu.yPositionOnScreen + line * 40 + 10))));

/// <summary>A small stand-in for the automation mod's API: prints each reload asked for.</summary>
internal class Automation : IFjordAutomationApi
{
    public void QueueReload(GameLocation location) => Console.WriteLine($"  automation reload queued for {location.Name}");
}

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
