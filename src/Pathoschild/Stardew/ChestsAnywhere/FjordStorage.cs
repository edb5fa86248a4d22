using Pathoschild.Stardew.ChestsAnywhere;
using StardewModdingAPI;
using StardewValley;
using StardewValley.GameData.Machines;
using StardewValley.Menus;
using StardewValley.Mods;
using StardewValley.Objects;
using DalroVel.Automation;
using DalroVel.Shared;
using Pathoschild.Stardew.Automate.Framework;
using Pathoschild.Stardew.ChestsAnywhere.Framework;
using Pathoschild.Stardew.ChestsAnywhere.Menus.Overlays;
using Pathoschild.Stardew.Common.Integrations.GenericModConfigMenu;
using StardewModdingAPI.Events;
using StardewModdingAPI.Utilities;
using SObject = StardewValley.Object;

namespace Pathoschild.Stardew.ChestsAnywhere;

/// <summary>The mod entry point.</summary>
internal class FjordStorage : Mod, IChestsAnywhereApi, IGenericModConfigMenuIntegrationFor<ModConfig>
{
    /*********
    ** Fields
    *********/
    /// <summary>The name of the player-only settings file.</summary>
    private const string ConfigFileName = "FjordStorage.json";

    /// <summary>The player-only mod settings.</summary>
    private ModConfig Config;

    /// <summary>The overlay on the open chest menu, if any.</summary>
    private readonly PerScreen<IStorageOverlay> Overlay = new();

    /// <summary>The automation mod's API, or null when that mod isn't installed.</summary>
    private IFjordAutomationApi Automation;


    /*********
    ** Public methods
    *********/
    /// <summary>The mod entry point, called after the mod is first loaded.</summary>
    /// <param name="helper">Provides simplified APIs for writing mods.</param>
    public override void Entry(IModHelper helper)
    {
        this.Config = PlayerConfigStore.Load<ModConfig>(helper, this.Monitor, FjordStorage.ConfigFileName);

        helper.Events.GameLoop.GameLaunched += this.OnGameLaunched;
        helper.Events.GameLoop.SaveLoaded += (_, _) => ShippingMenuLock.Initialize();
        helper.Events.GameLoop.UpdateTicked += (_, _) => ShippingMenuLock.Update();
        helper.Events.GameLoop.ReturnedToTitle += (_, _) => ShippingMenuLock.Reset();
        helper.Events.Input.ButtonPressed += this.OnButtonPressed;
        helper.Events.Display.MenuChanged += this.OnMenuChanged;
    }

    /// <summary>Get the API which other mods can access.</summary>
    public override object GetApi()
    {
        return this;
    }

    /// <summary>Get whether an overlay is open on this screen.</summary>
    public bool IsOverlayActive()
    {
        return this.Overlay.Value != null;
    }

    /// <summary>Get whether the open overlay's active part is other than the menu.</summary>
    public bool IsOverlayModal()
    {
        return this.Overlay.Value != null && this.Overlay.Value.ActiveElement != Element.Menu;
    }

    /// <summary>Register the config page and its key option.</summary>
    public void Register(GenericModConfigMenuIntegration<ModConfig> menu, IMonitor monitor)
    {
        menu
            .Register()
            .AddKeybinding(
                name: () => "Shipping bin key",
                tooltip: () => "The key which opens the shipping bin.",
                get: config => config.ShippingBinKey,
                set: (config, value) => config.ShippingBinKey = value
            );
    }


    /*********
    ** Private methods
    *********/
    /// <summary>Get the automation mod's API, and add the config page when Generic Mod Config Menu is installed.</summary>
    private void OnGameLaunched(object sender, GameLaunchedEventArgs e)
    {
        this.Automation = this.Helper.ModRegistry.GetApi<IFjordAutomationApi>("garnovex.FjordAutomation");
        var menu = new GenericModConfigMenuIntegration<ModConfig>(
            this.Helper.ModRegistry,
            this.Monitor,
            this.ModManifest,
            () => this.Config,
            () => this.Config = new ModConfig(),
            () => PlayerConfigStore.Save(this.Helper, this.Monitor, FjordStorage.ConfigFileName, this.Config)
        );
        if (menu.IsLoaded)
            this.Register(menu, this.Monitor);
    }

    /// <summary>Open the shipping bin behind its shared lock when the key is pressed.</summary>
    private void OnButtonPressed(object sender, ButtonPressedEventArgs e)
    {
        if (e.Button == this.Config.ShippingBinKey && Context.IsWorldReady && Game1.activeClickableMenu == null)
            ShippingMenuLock.Open(() => Game1.activeClickableMenu = new ItemGrabMenu(Game1.getFarm().getShippingBin(Game1.player)));
    }

    /// <summary>Keep the lock on a menu that replaces the shipping bin, and put the overlay on a supported chest's menu.</summary>
    private void OnMenuChanged(object sender, MenuChangedEventArgs e)
    {
        if (e.NewMenu != null && ShippingMenuLock.Owns(e.OldMenu))
            ShippingMenuLock.ReplaceMenu(e.NewMenu);

        this.Overlay.Value?.Dispose();
        this.Overlay.Value = null;
        if (e.NewMenu is ItemGrabMenu { context: Chest chest } menu && AutomateConstants.IsSupportedChest(chest))
        {
            this.Overlay.Value = new StorageOverlay(menu, new ManagedChest(chest, Game1.player.currentLocation), this.Helper.Events);
            this.Overlay.Value.OnAutomateOptionsChanged += changed => this.Automation?.QueueReload(changed.Location);
        }
    }
}

public interface IChestsAnywhereApi
{
    bool IsOverlayActive();
    bool IsOverlayModal();
}

/// <summary>
/// Takes a GameLocation, so reloads are requested per location rather than per chest.
/// </summary>
public interface IFjordAutomationApi
{
    void QueueReload(GameLocation location);
}
