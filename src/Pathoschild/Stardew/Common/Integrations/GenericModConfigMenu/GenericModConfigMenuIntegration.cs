using System;
using StardewModdingAPI;

namespace Pathoschild.Stardew.Common.Integrations.GenericModConfigMenu;

/// <summary>Registers a mod's config page with Generic Mod Config Menu.</summary>
/// <typeparam name="TConfig">The config model.</typeparam>
internal class GenericModConfigMenuIntegration<TConfig>
    where TConfig : class, new()
{
    /*********
    ** Fields
    *********/
    /// <summary>The Generic Mod Config Menu API, or null when that mod isn't installed.</summary>
    private readonly IGenericModConfigMenuApi ModApi;

    /// <summary>The manifest of the mod whose config page this is.</summary>
    private readonly IManifest ConsumerManifest;

    /// <summary>Get the current config.</summary>
    private readonly Func<TConfig> GetConfig;

    /// <summary>Reset the config to its defaults.</summary>
    private readonly Action Reset;

    /// <summary>Save the config.</summary>
    private readonly Action Save;


    /*********
    ** Accessors
    *********/
    /// <summary>Whether Generic Mod Config Menu is installed.</summary>
    public bool IsLoaded => this.ModApi != null;


    /*********
    ** Public methods
    *********/
    /// <summary>Construct an instance.</summary>
    public GenericModConfigMenuIntegration(IModRegistry modRegistry, IMonitor monitor, IManifest consumerManifest, Func<TConfig> getConfig, Action reset, Action save)
    {
        this.ModApi = modRegistry.GetApi<IGenericModConfigMenuApi>("spacechase0.GenericModConfigMenu");
        this.ConsumerManifest = consumerManifest;
        this.GetConfig = getConfig;
        this.Reset = reset;
        this.Save = save;
    }

    /// <summary>Register the mod with its reset and save actions.</summary>
    public GenericModConfigMenuIntegration<TConfig> Register()
    {
        this.ModApi.Register(this.ConsumerManifest, this.Reset, this.Save);
        return this;
    }

    /// <summary>Add a key option which reads and writes the current config.</summary>
    public GenericModConfigMenuIntegration<TConfig> AddKeybinding(Func<string> name, Func<string> tooltip, Func<TConfig, SButton> get, Action<TConfig, SButton> set)
    {
        this.ModApi.AddKeybind(this.ConsumerManifest, () => get(this.GetConfig()), value => set(this.GetConfig(), value), name, tooltip);
        return this;
    }
}
