using System;
using System.Collections.Generic;
using System.IO;
using DalroVel.Automation;
using Microsoft.Xna.Framework;
using Pathoschild.Stardew.ChestsAnywhere;
using Pathoschild.Stardew.ChestsAnywhere.Framework;
using Pathoschild.Stardew.ChestsAnywhere.Menus.Overlays;
using Pathoschild.Stardew.Common.Integrations.GenericModConfigMenu;
using StardewModdingAPI;
using StardewValley;
using StardewValley.Menus;
using StardewValley.Network;
using StardewValley.Objects;
using Xunit;

namespace FjordStorage.Tests;

/// <summary>The mod as the stand-in loader starts it, on a host player's farm.</summary>
public class ModTests : IGenericModConfigMenuApi, IFjordAutomationApi
{
    private readonly List<GameLocation> Reloads = new();
    private readonly Chest Chest = new("130");
    private ItemGrabMenu ChestMenu;
    private readonly ModLoader Loader = new();
    private readonly Farm Farm = new();
    private Action Save;
    private Action<SButton> SetKey;

    /// <summary>
    /// GetOrCreate makes the property usable even before any lock was taken.
    /// </summary>
    private NetMutex Mutex => Game1.player.team.GetOrCreateGlobalInventoryMutex(ShippingMenuLock.MutexId);

    public ModTests()
    {
        // Runs first, since static lock state outlives each test instance.
        ShippingMenuLock.Reset();
        Constants.GamePath = Directory.CreateTempSubdirectory().FullName;
        Context.IsWorldReady = Context.IsMainPlayer = true;
        Game1.locations = new() { this.Farm };
        Game1.player = new Farmer { currentLocation = this.Farm };
        Game1.activeClickableMenu = null;
        Game1.hudMessages.Clear();
        // Registered before Start so the mod's API lookups find this class.
        this.Loader.Apis["spacechase0.GenericModConfigMenu"] = this;
        this.Loader.Apis["garnovex.FjordAutomation"] = this;
        this.Start(this.Loader);
    }

    [Fact]
    public void KeyOpensTheBinUnderTheLockUntilItCloses()
    {
        // K is not the default key (B), so nothing opens yet.
        this.Press(SButton.K);
        Assert.Null(Game1.activeClickableMenu);
        this.Press(SButton.B);
        Assert.IsType<ItemGrabMenu>(Game1.activeClickableMenu);
        Assert.True(this.Mutex.IsLockHeld());

        // The first tick records the bin as the last menu, so the next tick reports the change to
        // the dialogue box and the lease is expected to follow it.
        this.Loader.Tick();
        var nested = Game1.activeClickableMenu = new DialogueBox("nested");
        this.Loader.Tick();
        Assert.True(ShippingMenuLock.Owns(nested));

        // Closing leaves no menu; the tick reports that change and the lock is expected to be
        // free.
        nested.exitThisMenu();
        this.Loader.Tick();
        Assert.False(this.Mutex.IsLocked());
    }

    [Fact]
    public void LockHeldByAnotherPlayerRefuses()
    {
        // NetMutex records Game1.player as owner, so swapping players makes the lock belong to
        // another farmer on the same team: IsLocked is true, IsLockHeld false.
        Farmer host = Game1.player;
        Game1.player = new Farmer { team = host.team };
        this.Mutex.RequestLock();
        Game1.player = host;

        this.Press(SButton.B);
        Assert.Null(Game1.activeClickableMenu);
        Assert.Equal("Another player is using the shipping bin.", Assert.Single(Game1.hudMessages));
    }

    [Fact]
    public void FarmhandWaitsForTheHostsLock()
    {
        // A farmhand with its own new team is expected to get the synchronizing message and no
        // menu.
        Context.IsMainPlayer = false;
        Game1.player = new Farmer { currentLocation = this.Farm };
        this.Press(SButton.B);
        Assert.Null(Game1.activeClickableMenu);
        Assert.Equal("Shipping storage is synchronizing. Please try again.", Assert.Single(Game1.hudMessages));
    }

    [Fact]
    public void LeavingTheLocationClosesTheBinAndTitleResets()
    {
        this.Press(SButton.B);
        // Moving off the farm and ticking is expected to close the bin and free the lock.
        Game1.player.currentLocation = new GameLocation();
        this.Loader.Tick();
        Assert.Null(Game1.activeClickableMenu);
        Assert.False(this.Mutex.IsLocked());

        Game1.player.currentLocation = this.Farm;
        this.Press(SButton.B);
        // Returning to title while the bin is open is expected to reset the lease to IDLE.
        this.Loader.Events.ReturnedToTitle?.Invoke(null, new());
        Assert.Equal("IDLE", ShippingMenuLock.GetState());
    }

    [Fact]
    public void ConfigPageSavesTheKeyForTheNextStart()
    {
        // The content pack writes enums as strings, so the saved key appears as "K".
        this.SetKey(SButton.K);
        this.Save();
        Assert.Contains("\"K\"", File.ReadAllText(Path.Combine(Constants.GamePath, "ConfigFiles-v2", "FjordStorage.json")));

        // A second loader reads the same game folder, so K opening the bin shows the saved key was
        // read back.
        var next = new ModLoader();
        this.Start(next);
        next.Events.ButtonPressed?.Invoke(null, new(SButton.K));
        Assert.IsType<ItemGrabMenu>(Game1.activeClickableMenu);
    }

    [Fact]
    public void OverlayOnlyOnSupportedChestsUntilClosed()
    {
        var api = (IChestsAnywhereApi)this.Loader.Apis["garnovex.FjordStorage"];
        // Chest 275 is expected to get no overlay, while chest 130 gets a non-modal one.
        this.OpenChest(new Chest("275"));
        Assert.False(api.IsOverlayActive());
        this.OpenChest(this.Chest);
        Assert.True(api.IsOverlayActive());
        Assert.False(api.IsOverlayModal());

        // After closing and ticking, a click on the first line must leave modData empty.
        this.ChestMenu.exitThisMenu();
        this.Loader.Tick();
        this.Click(0);
        Assert.False(api.IsOverlayActive());
        Assert.Empty(this.Chest.modData);
    }

    [Fact]
    public void ClickFlipsAnOptionAndQueuesAReloadUnlessLocked()
    {
        this.OpenChest(this.Chest);
        this.Loader.Events.RenderedActiveMenu?.Invoke(null, new(null));
        this.Click(0);
        Assert.Equal("Disable", this.Chest.modData[NetworkRelayContract.StoreItemsKey]);
        Assert.Same(this.Farm, Assert.Single(this.Reloads));

        NetworkRelayContract.SetOutputControlLocked(this.Chest.modData, true);
        this.Click(1);
        Assert.True(NetworkRelayContract.IsOutputEnabled(this.Chest.modData));
        Assert.Single(this.Reloads);
    }

    [Fact]
    public void ItsChestsItemsRaiseOnStorageChanged()
    {
        int changes = 0;
        var overlay = new StorageOverlay(new ItemGrabMenu(new List<Item>(), this.Chest), new ManagedChest(this.Chest, this.Farm), this.Loader.Events);
        overlay.OnStorageChanged += () => changes++;
        // Another chest with the same id does not count, and nothing counts after Dispose, so only
        // one change is seen.
        this.Loader.Events.ChestInventoryChanged?.Invoke(null, new(new Chest("130")));
        this.Loader.Events.ChestInventoryChanged?.Invoke(null, new(this.Chest));
        overlay.Dispose();
        this.Loader.Events.ChestInventoryChanged?.Invoke(null, new(this.Chest));
        Assert.Equal(1, changes);
    }

    void IFjordAutomationApi.QueueReload(GameLocation location) => this.Reloads.Add(location);

    void IGenericModConfigMenuApi.Register(IManifest mod, Action reset, Action save, bool titleScreenOnly) => this.Save = save;

    void IGenericModConfigMenuApi.AddKeybind(IManifest mod, Func<SButton> getValue, Action<SButton> setValue, Func<string> name, Func<string> tooltip, string fieldId) => this.SetKey = setValue;

    private void Start(ModLoader loader)
    {
        loader.Load(AppContext.BaseDirectory);
        loader.Events.GameLaunched?.Invoke(null, new());
        loader.Events.SaveLoaded?.Invoke(null, new());
    }

    private void Press(SButton button) => this.Loader.Events.ButtonPressed?.Invoke(null, new(button));

    private void OpenChest(Chest chest)
    {
        Game1.activeClickableMenu = this.ChestMenu = new ItemGrabMenu(new List<Item>(), chest);
        this.Loader.Tick();
    }

    private void Click(int line) => this.Loader.Events.ButtonPressed?.Invoke(null, new(SButton.MouseLeft, new CursorPosition(
        new Vector2(this.ChestMenu.xPositionOnScreen + this.ChestMenu.width + 20, this.ChestMenu.yPositionOnScreen + line * 40 + 10))));
}
