using StardewValley;
using StardewValley.Objects;

namespace Pathoschild.Stardew.ChestsAnywhere.Framework
{
    /// <summary>A chest and the location which holds it.</summary>
    internal class ManagedChest
    {
        /*********
        ** Accessors
        *********/
        /// <summary>The storage container.</summary>
        public Chest Container { get; }

        /// <summary>The location which contains the container.</summary>
        public GameLocation Location { get; }


        /*********
        ** Public methods
        *********/
        /// <summary>Construct an instance.</summary>
        /// <param name="container">The storage container.</param>
        /// <param name="location">The location which contains the container.</param>
        public ManagedChest(Chest container, GameLocation location)
        {
            this.Container = container;
            this.Location = location;
        }
    }
}
