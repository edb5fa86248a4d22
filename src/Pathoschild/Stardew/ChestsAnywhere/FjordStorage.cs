using Pathoschild.Stardew.ChestsAnywhere;
using StardewModdingAPI;
using StardewValley;
using StardewValley.GameData.Machines;
using StardewValley.Menus;
using StardewValley.Mods;
using StardewValley.Objects;
using DalroVel.Automation;
using SObject = StardewValley.Object;

namespace Pathoschild.Stardew.ChestsAnywhere;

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
