/*
 * Lets a mod's entry class add its own options to a config menu integration.
 */
using Pathoschild.Stardew.Common;
using StardewModdingAPI;

namespace Pathoschild.Stardew.Common.Integrations.GenericModConfigMenu;

internal interface IGenericModConfigMenuIntegrationFor<TConfig>
    where TConfig : class, new()
{
    void Register(GenericModConfigMenuIntegration<TConfig> menu, IMonitor monitor);
}
