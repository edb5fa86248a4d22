using System;
using System.IO;
using Pathoschild.Stardew.ChestsAnywhere.Framework;
using Pathoschild.Stardew.Common.Integrations.GenericModConfigMenu;
using StardewModdingAPI;
using StardewValley;
using StardewValley.Menus;
using StardewValley.Network;
using Xunit;

namespace FjordStorage.Tests;

/// <summary>The mod as the stand-in loader starts it, on a host player's farm.</summary>
public class ModTests : IGenericModConfigMenuApi
{
    private readonly ModLoader Loader = new();
    private readonly Farm Farm = new();
    private Action Save;
    private Action<SButton> SetKey;

    private NetMutex Mutex => Game1.player.team.GetOrCreateGlobalInventoryMutex(ShippingMenuLock.MutexId);

    public ModTests()
    {
        ShippingMenuLock.Reset();
        Constants.GamePath = Directory.CreateTempSubdirectory().FullName;
        Context.IsWorldReady = Context.IsMainPlayer = true;
        Game1.locations = new() { this.Farm };
        Game1.player = new Farmer { currentLocation = this.Farm };
        Game1.activeClickableMenu = null;
        Game1.hudMessages.Clear();
        this.Loader.Apis["spacechase0.GenericModConfigMenu"] = this;
        this.Start(this.Loader);
    }

    [Fact]
    public void KeyOpensTheBinUnderTheLockUntilItCloses()
    {
        this.Press(SButton.K);
        Assert.Null(Game1.activeClickableMenu);
        this.Press(SButton.B);
        Assert.IsType<ItemGrabMenu>(Game1.activeClickableMenu);
        Assert.True(this.Mutex.IsLockHeld());

        this.Loader.Tick();
        var nested = Game1.activeClickableMenu = new DialogueBox("nested");
        this.Loader.Tick();
        Assert.True(ShippingMenuLock.Owns(nested));

        nested.exitThisMenu();
        this.Loader.Tick();
        Assert.False(this.Mutex.IsLocked());
    }

    [Fact]
    public void LockHeldByAnotherPlayerRefuses()
    {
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
        Game1.player.currentLocation = new GameLocation();
        this.Loader.Tick();
        Assert.Null(Game1.activeClickableMenu);
        Assert.False(this.Mutex.IsLocked());

        Game1.player.currentLocation = this.Farm;
        this.Press(SButton.B);
        this.Loader.Events.ReturnedToTitle?.Invoke(null, new());
        Assert.Equal("IDLE", ShippingMenuLock.GetState());
    }

    [Fact]
    public void ConfigPageSavesTheKeyForTheNextStart()
    {
        this.SetKey(SButton.K);
        this.Save();
        Assert.Contains("\"K\"", File.ReadAllText(Path.Combine(Constants.GamePath, "ConfigFiles-v2", "FjordStorage.json")));

        var next = new ModLoader();
        this.Start(next);
        next.Events.ButtonPressed?.Invoke(null, new(SButton.K));
        Assert.IsType<ItemGrabMenu>(Game1.activeClickableMenu);
    }

    public void Register(IManifest mod, Action reset, Action save, bool titleScreenOnly = false) => this.Save = save;

    public void AddKeybind(IManifest mod, Func<SButton> getValue, Action<SButton> setValue, Func<string> name, Func<string> tooltip = null, string fieldId = null) => this.SetKey = setValue;

    private void Start(ModLoader loader)
    {
        loader.Load(AppContext.BaseDirectory);
        loader.Events.GameLaunched?.Invoke(null, new());
        loader.Events.SaveLoaded?.Invoke(null, new());
    }

    private void Press(SButton button) => this.Loader.Events.ButtonPressed?.Invoke(null, new(button));
}
