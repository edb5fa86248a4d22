/*
 * Reads and writes relay device settings and a chest's automate flags as strings in an item's
 * mod-data dictionary. The store and take flags are kept by absence: enabling removes the key and
 * disabling writes "Disable". Lock flags work the other way round and are written as "true" only
 * while locked. The five device keys are written together by ConfigureDevice and removed together
 * by ClearDevice, and IsConfigured accepts them only with the current schema number and a nonzero
 * owner. Role, channel and direction are stored by enum name and fall back to Sender, Red and Down
 * when missing or unreadable.
 */
using System;
using System.Globalization;
using StardewValley;
using StardewValley.Mods;

namespace DalroVel.Automation;

public static class NetworkRelayContract
{
    public const int SchemaVersion = 3;
    public const string RelayItemId = "garnovex.FjordAutomation_Relay";
    /// <summary>
    /// The "(BC)" and "(O)" prefixes follow the game's qualified item ID form, so IsDevice compares
    /// against this full string.
    /// </summary>
    public const string RelayQualifiedItemId = "(BC)" + RelayItemId;
    public const string RelayRecipeName = "Fjord Relay";
    public const string PathwayFloorId = "garnovex.FjordAutomation_PathwayFloor";
    public const string PathwayItemId = "garnovex.FjordAutomation_Pathway";
    public const string PathwayQualifiedItemId = "(O)" + PathwayItemId;
    public const string PathwayRecipeName = "Fjord Pathway";
    public const string StoreItemsKey = "garnovex.FjordAutomation/StoreItems";
    public const string TakeItemsKey = "garnovex.FjordAutomation/TakeItems";
    public const string InputControlLockedKey = "garnovex.FjordAutomation/InputControlLocked";
    public const string OutputControlLockedKey = "garnovex.FjordAutomation/OutputControlLocked";

    /// <summary>
    /// Every device key shares this prefix, and ClearDevice removes exactly these five keys.
    /// </summary>
    private const string DevicePrefix = "garnovex.FjordAutomation/RelayDevice";
    public const string DeviceSchemaKey = DevicePrefix + "/Schema";
    public const string DeviceRoleKey = DevicePrefix + "/Role";
    public const string DeviceChannelKey = DevicePrefix + "/Channel";
    public const string DeviceDirectionKey = DevicePrefix + "/Direction";
    public const string DeviceOwnerKey = DevicePrefix + "/OwnerId";

    /// <summary>
    /// This is an exact, case-sensitive comparison, so null or an unqualified ID gives false.
    /// </summary>
    public static bool IsDevice(string? qualifiedItemId)
        => qualifiedItemId == RelayQualifiedItemId;

    public static RelayDeviceRole ReadRole(ModDataDictionary data)
        => ReadEnum(data, DeviceRoleKey, RelayDeviceRole.Sender);

    /// <summary>
    /// Only "Disable", in any letter case, turns input off; a missing key or any other text counts
    /// as enabled.
    /// </summary>
    public static bool IsInputEnabled(ModDataDictionary data)
        => !string.Equals(data.GetValueOrDefault(StoreItemsKey), "Disable", StringComparison.OrdinalIgnoreCase);

    public static bool IsOutputEnabled(ModDataDictionary data)
        => !string.Equals(data.GetValueOrDefault(TakeItemsKey), "Disable", StringComparison.OrdinalIgnoreCase);

    public static void SetChestInputEnabled(ModDataDictionary data, bool enabled)
        => WriteEnabled(data, StoreItemsKey, enabled);

    public static void SetChestOutputEnabled(ModDataDictionary data, bool enabled)
        => WriteEnabled(data, TakeItemsKey, enabled);

    /// <summary>
    /// Only "true", in any letter case, locks the control; a missing key means unlocked.
    /// </summary>
    public static bool IsInputControlLocked(ModDataDictionary data)
        => string.Equals(data.GetValueOrDefault(InputControlLockedKey), "true", StringComparison.OrdinalIgnoreCase);

    public static bool IsOutputControlLocked(ModDataDictionary data)
        => string.Equals(data.GetValueOrDefault(OutputControlLockedKey), "true", StringComparison.OrdinalIgnoreCase);

    public static void SetInputControlLocked(ModDataDictionary data, bool locked)
        => WriteLocked(data, InputControlLockedKey, locked);

    public static void SetOutputControlLocked(ModDataDictionary data, bool locked)
        => WriteLocked(data, OutputControlLockedKey, locked);

    public static RelayChannel ReadChannel(ModDataDictionary data)
        => ReadEnum(data, DeviceChannelKey, RelayChannel.Red);

    public static RelayDirection ReadDirection(ModDataDictionary data)
        => ReadEnum(data, DeviceDirectionKey, RelayDirection.Down);

    /// <summary>
    /// A missing or unparseable owner reads as 0, and IsConfigured treats 0 as unconfigured.
    /// </summary>
    public static long ReadOwnerId(ModDataDictionary data)
        => long.TryParse(data.GetValueOrDefault(DeviceOwnerKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out long id)
            ? id
            : 0L;

    /// <summary>
    /// For example, a stored schema of "2" fails this check, so the device reads as unconfigured
    /// even though its role, channel and owner keys remain.
    /// </summary>
    public static bool IsConfigured(ModDataDictionary data)
        => int.TryParse(data.GetValueOrDefault(DeviceSchemaKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out int schema)
        && schema == SchemaVersion
        && ReadOwnerId(data) != 0;

    public static void ConfigureDevice(
        ModDataDictionary data,
        RelayDeviceRole role,
        RelayChannel channel,
        RelayDirection direction,
        long ownerId)
    {
        // An owner of 0 could never pass IsConfigured, so the stale keys are removed instead of
        // being stored.
        if (ownerId == 0)
        {
            ClearDevice(data);
            return;
        }

        data[DeviceSchemaKey] = SchemaVersion.ToString(CultureInfo.InvariantCulture);
        // Enums are saved by member name so that ReadEnum can parse them back ignoring case.
        data[DeviceRoleKey] = role.ToString();
        data[DeviceChannelKey] = channel.ToString();
        data[DeviceDirectionKey] = direction.ToString();
        data[DeviceOwnerKey] = ownerId.ToString(CultureInfo.InvariantCulture);
    }

    public static void ClearDevice(ModDataDictionary data)
    {
        data.Remove(DeviceSchemaKey);
        data.Remove(DeviceRoleKey);
        data.Remove(DeviceChannelKey);
        data.Remove(DeviceDirectionKey);
        data.Remove(DeviceOwnerKey);
    }

    /// <summary>
    /// A missing key or text that fails to parse yields the given fallback instead of throwing.
    /// </summary>
    private static TEnum ReadEnum<TEnum>(ModDataDictionary data, string key, TEnum fallback)
        where TEnum : struct, Enum
        => data.TryGetValue(key, out string? text) && Enum.TryParse(text, ignoreCase: true, out TEnum value)
            ? value
            : fallback;

    /// <summary>
    /// The enabled default is stored as no key at all.
    /// </summary>
    private static void WriteEnabled(ModDataDictionary data, string key, bool enabled)
    {
        if (enabled)
            data.Remove(key);
        else
            data[key] = "Disable";
    }

    /// <summary>
    /// The unlocked default is stored as no key, the mirror of WriteEnabled.
    /// </summary>
    private static void WriteLocked(ModDataDictionary data, string key, bool locked)
    {
        if (locked)
            data[key] = "true";
        else
            data.Remove(key);
    }
}
