using StardewModdingAPI;

namespace Pathoschild.Stardew.ChestsAnywhere.Framework
{
    /// <summary>The player-only mod settings.</summary>
    internal class ModConfig
    {
        /// <summary>The key which opens the shipping bin.</summary>
        public SButton ShippingBinKey { get; set; } = SButton.B;
    }
}
