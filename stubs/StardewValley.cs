// A stand-in for the game Stardew Valley, which can't be had here: only the members that FjordStorage
// calls, with the little behaviour its callers rely on. It is not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewValley.Menus;
using StardewValley.Mods;
using StardewValley.Network;

// Namespaces that the mod's usings name; a namespace reaches another assembly only through a type.
namespace Netcode { public class NetFields { } }
namespace StardewValley.GameData.Machines { public class MachineData { } }
namespace StardewValley.SpecialOrders { public class SpecialOrder { } }
namespace StardewValley.Inventories { public class Inventory { } }

namespace StardewValley.Mods
{
    /// <summary>The mod data of an item: text values by key.</summary>
    public class ModDataDictionary : Dictionary<string, string>
    {
        public string GetValueOrDefault(string key) => this.TryGetValue(key, out string value) ? value : null;
    }
}

namespace StardewValley.Network
{
    /// <summary>A lock held by at most one player; requests are granted at once here.</summary>
    public class NetMutex
    {
        private Farmer Owner;

        public bool IsLocked() => this.Owner != null;

        public bool IsLockHeld() => this.Owner != null && this.Owner == Game1.player;

        public void RequestLock(Action acquired = null, Action failed = null)
        {
            if (this.Owner != null && !this.IsLockHeld())
            {
                failed?.Invoke();
                return;
            }
            this.Owner = Game1.player;
            acquired?.Invoke();
        }

        public void ReleaseLock()
        {
            if (this.IsLockHeld())
                this.Owner = null;
        }
    }
}

namespace StardewValley.Menus
{
    /// <summary>A menu on screen.</summary>
    public abstract class IClickableMenu
    {
        public int xPositionOnScreen;
        public int yPositionOnScreen;
        public int width;
        public int height;

        public void exitThisMenu(bool playSound = true)
        {
            if (Game1.activeClickableMenu == this)
                Game1.activeClickableMenu = null;
        }
    }

    /// <summary>A message box.</summary>
    public class DialogueBox : IClickableMenu
    {
        public DialogueBox(string dialogue) { }
    }

    /// <summary>A menu over a list of items, such as the shipping bin.</summary>
    public class ItemGrabMenu : IClickableMenu
    {
        public object context;

        public ItemGrabMenu(IList<Item> inventory, object context = null)
        {
            this.context = context;
            this.xPositionOnScreen = 320;
            this.yPositionOnScreen = 120;
            this.width = 832;
            this.height = 576;
        }
    }
}

namespace StardewValley.Objects
{
    /// <summary>A chest placed in the world.</summary>
    public class Chest : Object
    {
        public Chest(string itemId, params string[] contextTags)
            : base("(BC)" + itemId, contextTags) { }
    }
}

namespace StardewValley
{
    /// <summary>An item, with its qualified id, mod data and context tags.</summary>
    public class Item
    {
        private readonly string[] ContextTags;
        public string QualifiedItemId { get; }
        public ModDataDictionary modData { get; } = new();

        public Item(string qualifiedItemId, params string[] contextTags)
        {
            this.QualifiedItemId = qualifiedItemId;
            this.ContextTags = contextTags;
        }

        public bool HasContextTag(string tag) => this.ContextTags.Contains(tag);
    }

    /// <summary>A placeable item.</summary>
    public class Object : Item
    {
        public Object(string qualifiedItemId, params string[] contextTags)
            : base(qualifiedItemId, contextTags) { }
    }

    /// <summary>The game's state, shared by every player on this machine.</summary>
    public static class Game1
    {
        public static Farmer player;
        public static IClickableMenu activeClickableMenu;
        public static ulong uniqueIDForThisGame;
        public static Stats stats = new();
        public static List<GameLocation> locations = new();
        /// <summary>The red messages shown, oldest first.</summary>
        public static List<string> hudMessages = new();
        public static SpriteFont smallFont;
        public static Color textColor = Color.Black;

        public static Farm getFarm() => Game1.locations.OfType<Farm>().First();

        public static void showRedMessage(string message) => Game1.hudMessages.Add(message);
    }

    public static class Utility
    {
        /// <summary>The renderer isn't rebuilt here: this draws nothing.</summary>
        public static void drawTextWithShadow(SpriteBatch b, string text, SpriteFont font, Vector2 position, Color color) { }
    }

    public class Stats
    {
        public uint DaysPlayed;
    }

    /// <summary>A player.</summary>
    public class Farmer
    {
        public FarmerTeam team = new();
        public GameLocation currentLocation;
    }

    /// <summary>What the players of one game share.</summary>
    public class FarmerTeam
    {
        public readonly Dictionary<string, NetMutex> globalInventoryMutexes = new();

        public NetMutex GetOrCreateGlobalInventoryMutex(string id)
        {
            if (!this.globalInventoryMutexes.TryGetValue(id, out NetMutex mutex))
                this.globalInventoryMutexes[id] = mutex = new NetMutex();
            return mutex;
        }
    }

    /// <summary>A place in the world.</summary>
    public class GameLocation
    {
        public string Name;
    }

    /// <summary>The farm, with its shipping bin.</summary>
    public class Farm : GameLocation
    {
        public Item lastItemShipped;
        public readonly List<Item> shippingBin = new();

        public IList<Item> getShippingBin(Farmer who) => this.shippingBin;
    }
}
