using System;
using Netcode;
using StardewModdingAPI;
using StardewModdingAPI.Utilities;
using StardewValley;
using StardewValley.Menus;
using StardewValley.Network;

namespace Pathoschild.Stardew.ChestsAnywhere.Framework
{
    /// <summary>Coordinates the shipping bin global mutex across local and farmhand player instances.</summary>
    internal static class ShippingMenuLock
    {
        /*********
        ** Public methods
        *********/
        /// <summary>Create the shared mutex if the current player is the host.</summary>
        public static void Initialize()
        {
            if (Context.IsWorldReady && Context.IsMainPlayer)
                Game1.player.team.GetOrCreateGlobalInventoryMutex(ShippingMenuLock.MutexId);
        }

        /// <summary>Close the owned menu if its request is no longer valid, and update the local lease.</summary>
        public static void Update()
        {
            // A null lifetime means no pending request, so it counts as valid; only an explicit
            // false from the captured check invalidates the lease.
            bool lifetimeValid = ShippingMenuLock.Lifetime.Value?.Invoke() != false;
            // The menu is closed before the lease update so the lease sees the exit on this same
            // tick.
            if (!lifetimeValid && ShippingMenuLock.Lease.Value.Owns(Game1.activeClickableMenu))
                Game1.activeClickableMenu.exitThisMenu(playSound: true);
            ShippingMenuLock.Lease.Value.Update(Game1.activeClickableMenu, lifetimeValid);
        }

        /// <summary>Clear this player instance's local lease without writing network lock requests during unload.</summary>
        public static void Reset()
        {
            // The lease is replaced rather than reused so callbacks from the cancelled request
            // can't touch the new one.
            ShippingMenuLock.Lease.Value.Cancel();
            ShippingMenuLock.Lease.Value = new();
            ShippingMenuLock.Lifetime.Value = null;
        }

        /// <summary>Track a nested clickable menu opened from the owned shipping container.</summary>
        public static void ReplaceMenu(IClickableMenu menu)
        {
            ShippingMenuLock.Lease.Value.ReplaceMenu(menu);
        }

        /// <summary>Whether the specified menu is still backed by the acquired mutex.</summary>
        public static bool Owns(IClickableMenu menu)
        {
            return ShippingMenuLock.Lease.Value.Owns(menu);
        }

        /// <summary>Get the current continuity state for diagnostics.</summary>
        public static string GetState()
        {
            return ShippingMenuLock.Lease.Value.State;
        }

        /// <summary>Open the shipping container only after acquiring the shared mutex.</summary>
        public static void Open(Func<IClickableMenu> openMenu)
        {
            ShippingMenuLock.Initialize();
            // Farmhands only see the mutex once the host has created and synced it, so a missing
            // entry means not yet available rather than an error.
            if (!Game1.player.team.globalInventoryMutexes.TryGetValue(ShippingMenuLock.MutexId, out NetMutex mutex))
            {
                Game1.activeClickableMenu = null;
                Game1.showRedMessage("Shipping storage is synchronizing. Please try again.");
                return;
            }
            // This checks for an existing lock before anything is shown or captured, so a busy bin
            // never opens the waiting dialog.
            if (mutex.IsLocked())
            {
                Game1.activeClickableMenu = null;
                Game1.showRedMessage("Another player is using the shipping bin.");
                return;
            }

            Farmer farmer = Game1.player;
            GameLocation location = farmer.currentLocation;
            // Screen, save, day, player and location are captured so a lock granted later is
            // ignored if any of them changed in the meantime.
            int screen = Context.ScreenId;
            ulong save = Game1.uniqueIDForThisGame;
            uint day = Game1.stats.DaysPlayed;
            IClickableMenu waiting = new DialogueBox("Opening shipping storage...");
            // The waiting dialog doubles as a marker: the request stays valid only while this
            // exact instance is the active menu.
            Game1.activeClickableMenu = waiting;
            Func<bool> current = () => Context.IsWorldReady
                && screen == Context.ScreenId
                && save == Game1.uniqueIDForThisGame
                && day == Game1.stats.DaysPlayed
                && Game1.player == farmer
                && farmer.currentLocation == location;
            ShippingMenuLock.Lifetime.Value = current;
            bool acquired = ShippingMenuLock.Lease.Value.TryAcquire(
                waitingMenu: waiting,
                openMenu: () =>
                {
                    Farm farm = Game1.getFarm();
                    // A last shipped item that is no longer in this farmer's bin is cleared before
                    // the menu opens, so the bin never shows an item it doesn't hold.
                    if (farm.lastItemShipped != null && !farm.getShippingBin(farmer).Contains(farm.lastItemShipped))
                        farm.lastItemShipped = null;
                    return openMenu();
                },
                request: (acquired, failed) => mutex.RequestLock(acquired, () =>
                {
                    failed();
                    // The failure message is shown only if this request is still the one on
                    // screen, so a stale denial can't close a menu the player opened since.
                    if (current() && Game1.activeClickableMenu == waiting)
                    {
                        Game1.activeClickableMenu = null;
                        Game1.showRedMessage("Another player is using the shipping bin.");
                    }
                }),
                isCurrent: () => current() && Game1.activeClickableMenu == waiting,
                isHeld: mutex.IsLockHeld,
                release: mutex.ReleaseLock
            );
            // Clears the waiting dialog when the lease refuses to start a request.
            if (!acquired)
                Game1.activeClickableMenu = null;
        }


        /*********
        ** Fields
        *********/
        /// <summary>The global mutex ID for the shipping bin.</summary>
        internal const string MutexId = "garnovex.FjordStorage/ShippingBin";

        /// <summary>The local menu lease associated with each split-screen player.</summary>
        private static readonly PerScreen<ExclusiveMenuLease<IClickableMenu>> Lease = new(() => new());

        /// <summary>Whether the current world and participant still own a pending request.</summary>
        private static readonly PerScreen<Func<bool>> Lifetime = new();
    }
}
