/*
 * Holds the chest item IDs and context tags that mark storage usable by automation.
 * IsSupportedChest accepts a chest whose qualified ID matches one of the default IDs with the
 * big-craftable prefix, or one that carries the storage tag.
 */
namespace Pathoschild.Stardew.Automate.Framework
{
    internal static class AutomateConstants
    {
        /// <summary>
        /// Returns a new array on each call, so callers may modify it. The same IDs are hardcoded
        /// with a (BC) prefix in IsSupportedChest, so the two lists must be edited together.
        /// </summary>
        public static string[] GetDefaultChestItemIds()
        {
            return new[]
            {
                "130", // chest
                "216", // fridge
                "232",
                "256",
                "BigChest",
                "BigStoneChest"
            };
        }

        public static bool IsSupportedChest(StardewValley.Objects.Chest chest)
        {
            string qualifiedItemId = chest.QualifiedItemId;
            return qualifiedItemId == "(BC)130" ||
                   qualifiedItemId == "(BC)216" ||
                   qualifiedItemId == "(BC)232" ||
                   qualifiedItemId == "(BC)256" ||
                   qualifiedItemId == "(BC)BigChest" ||
                   qualifiedItemId == "(BC)BigStoneChest" ||
                   chest.HasContextTag(StorageTag);
        }

        public static string[] GetTakeOnlyChestItemIds()
        {
            return new[]
            {
                "275"
            };
        }

        public const string StorageTag = "fjord_automation_storage";
        public const string StorageTakeOnlyTag = "fjord_automation_storage_take";
    }
}
