using System;
using Microsoft.Xna.Framework;
using StardewValley;
using StardewValley.Menus;
using Pathoschild.Stardew.ChestsAnywhere.Framework;
using Pathoschild.Stardew.Common;
using StardewValley.Objects;
using StardewValley.SpecialOrders;
using StardewValley.Inventories;
using System.Runtime.CompilerServices;
using DalroVel.Automation;

namespace Pathoschild.Stardew.ChestsAnywhere.Menus.Overlays
{
    /// <summary>A part of the storage overlay.</summary>
    internal enum Element
    {
        /// <summary>The overlay itself (i.e. its item-matcher fields).</summary>
        Menu
    }

    /// <summary>An overlay which renders storage info.</summary>
    internal interface IStorageOverlay
    {
        /*********
        ** Accessors
        *********/
        /// <summary>The part of the overlay being interacted with.</summary>
        Element ActiveElement { get; }


        /*********
        ** Public methods
        *********/
        /// <summary>Raised when the items in storage have significantly changed (e.g. an item was added or removed), since the overlay may need to update itself.</summary>
        event Action OnStorageChanged;

        /// <summary>Raised when the user changes the automate options.</summary>
        event Action<ManagedChest> OnAutomateOptionsChanged;

        /// <summary>
        /// Declared directly instead of through IDisposable, so a using statement cannot dispose an
        /// overlay. Callers must call this explicitly once the overlay is no longer needed.
        /// </summary>
        void Dispose ();
    }
}
