using Pathoschild.Stardew.ChestsAnywhere;
using StardewModdingAPI;
using StardewValley;
using StardewValley.GameData.Machines;
using StardewValley.Menus;
using StardewValley.Mods;
using StardewValley.Objects;
using DalroVel.Automation;
using DalroVel.Shared;
using Pathoschild.Stardew.ChestsAnywhere.Framework;
using Pathoschild.Stardew.Common.Integrations.GenericModConfigMenu;
using StardewModdingAPI.Events;
using SObject = StardewValley.Object;

namespace Pathoschild.Stardew.ChestsAnywhere;

/// <summary>The mod entry point.</summary>
internal class FjordStorage : Mod, IGenericModConfigMenuIntegrationFor<ModConfig>
{
    /*********
    ** Fields
    *********/
    /// <summary>The name of the player-only settings file.</summary>
    private const string ConfigFileName = "FjordStorage.json";

    /// <summary>The player-only mod settings.</summary>
    private ModConfig Config;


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
    /// <summary>Add the config page when Generic Mod Config Menu is installed.</summary>
    private void OnGameLaunched(object sender, GameLaunchedEventArgs e)
    {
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

    /// <summary>Keep the lock on a menu that replaces the shipping bin.</summary>
    private void OnMenuChanged(object sender, MenuChangedEventArgs e)
    {
        if (e.NewMenu != null && ShippingMenuLock.Owns(e.OldMenu))
            ShippingMenuLock.ReplaceMenu(e.NewMenu);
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
