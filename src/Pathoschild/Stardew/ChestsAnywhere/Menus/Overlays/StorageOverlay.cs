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
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley.Mods;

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

    /// <summary>An overlay beside a chest's menu which shows and flips the chest's automate options.</summary>
    internal class StorageOverlay : IStorageOverlay
    {
        /*********
        ** Fields
        *********/
        /// <summary>The chest's menu.</summary>
        private readonly ItemGrabMenu Menu;

        /// <summary>The chest whose options are shown.</summary>
        private readonly ManagedChest Chest;

        /// <summary>The game's events.</summary>
        private readonly IModEvents Events;


        /*********
        ** Accessors
        *********/
        /// <inheritdoc />
        public Element ActiveElement => Element.Menu;


        /*********
        ** Public methods
        *********/
        /// <inheritdoc />
        public event Action OnStorageChanged;

        /// <inheritdoc />
        public event Action<ManagedChest> OnAutomateOptionsChanged;

        /// <summary>Construct an instance and hook the events it needs.</summary>
        /// <param name="menu">The chest's menu.</param>
        /// <param name="chest">The chest whose options are shown.</param>
        /// <param name="events">The game's events.</param>
        public StorageOverlay(ItemGrabMenu menu, ManagedChest chest, IModEvents events)
        {
            this.Menu = menu;
            this.Chest = chest;
            this.Events = events;
            events.Display.RenderedActiveMenu += this.OnRenderedActiveMenu;
            events.Input.ButtonPressed += this.OnButtonPressed;
            events.World.ChestInventoryChanged += this.OnChestInventoryChanged;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.Events.Display.RenderedActiveMenu -= this.OnRenderedActiveMenu;
            this.Events.Input.ButtonPressed -= this.OnButtonPressed;
            this.Events.World.ChestInventoryChanged -= this.OnChestInventoryChanged;
        }


        /*********
        ** Private methods
        *********/
        /// <summary>Draw each automate option with its state beside the menu.</summary>
        private void OnRenderedActiveMenu(object sender, RenderedActiveMenuEventArgs e)
        {
            var options = this.GetOptions();
            for (int i = 0; i < options.Length; i++)
            {
                string state = (options[i].Enabled ? "on" : "off") + (options[i].Locked ? " (locked)" : "");
                Rectangle bounds = this.GetBounds(i);
                Utility.drawTextWithShadow(e.SpriteBatch, $"{options[i].Label}: {state}", Game1.smallFont, new Vector2(bounds.X, bounds.Y), Game1.textColor);
            }
        }

        /// <summary>Flip the clicked option unless its control is locked.</summary>
        private void OnButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            if (e.Button != SButton.MouseLeft)
                return;

            var options = this.GetOptions();
            for (int i = 0; i < options.Length; i++)
            {
                if (options[i].Locked || !this.GetBounds(i).Contains(e.Cursor.ScreenPixels))
                    continue;
                options[i].SetEnabled(this.Chest.Container.modData, !options[i].Enabled);
                this.OnAutomateOptionsChanged?.Invoke(this.Chest);
            }
        }

        /// <summary>Notify listeners when the chest's items change.</summary>
        private void OnChestInventoryChanged(object sender, ChestInventoryChangedEventArgs e)
        {
            if (e.Chest == this.Chest.Container)
                this.OnStorageChanged?.Invoke();
        }

        /// <summary>Get the chest's automate options in display order.</summary>
        private (string Label, bool Enabled, bool Locked, Action<ModDataDictionary, bool> SetEnabled)[] GetOptions()
        {
            ModDataDictionary data = this.Chest.Container.modData;
            return new (string, bool, bool, Action<ModDataDictionary, bool>)[]
            {
                ("Store items", NetworkRelayContract.IsInputEnabled(data), NetworkRelayContract.IsInputControlLocked(data), NetworkRelayContract.SetChestInputEnabled),
                ("Take items", NetworkRelayContract.IsOutputEnabled(data), NetworkRelayContract.IsOutputControlLocked(data), NetworkRelayContract.SetChestOutputEnabled)
            };
        }

        /// <summary>Get an option's screen area: one 40-pixel line each, from 16 pixels right of the menu's top-right corner.</summary>
        private Rectangle GetBounds(int index)
        {
            return new Rectangle(this.Menu.xPositionOnScreen + this.Menu.width + 16, this.Menu.yPositionOnScreen + index * 40, 240, 40);
        }
    }
}
