/*
 * Tests for the mod-data keys that set up relay devices and chest automation options, and for
 * which chests automation accepts. Device settings read back until an owner of zero removes them,
 * leaving other keys alone. A stored schema that doesn't match means unconfigured, and unknown
 * names read as fallbacks. Options are off only for "DISABLE" and locks hold only for "true", in
 * any case, and setting an option back to its default removes its key.
 */
using DalroVel.Automation;
using Pathoschild.Stardew.Automate.Framework;
using StardewValley.Mods;
using StardewValley.Objects;
using Xunit;
using static DalroVel.Automation.NetworkRelayContract;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FjordStorage.Tests;

/// <summary>The relay device settings, the chest automation options and the chests automation may use.</summary>
public class RelayContractTests
{
    [Fact]
    public void ConfiguredDeviceReadsBackUntilOwnerZeroClearsIt()
    {
        var data = new ModDataDictionary { ["other"] = "kept" };
        ConfigureDevice(data, RelayDeviceRole.Receiver, RelayChannel.Blue, RelayDirection.Left, 42);
        Assert.True(IsConfigured(data));
        Assert.Equal(RelayDeviceRole.Receiver, ReadRole(data));
        Assert.Equal(RelayChannel.Blue, ReadChannel(data));
        Assert.Equal(RelayDirection.Left, ReadDirection(data));
        Assert.Equal(42, ReadOwnerId(data));

        ConfigureDevice(data, RelayDeviceRole.Receiver, RelayChannel.Blue, RelayDirection.Left, 0);
        // Owner zero removes every device key and keeps unrelated entries.
        Assert.Equal("kept", Assert.Single(data).Value);
        Assert.False(IsConfigured(data));
        Assert.True(IsDevice(RelayQualifiedItemId));
        Assert.False(IsDevice(RelayItemId));
    }

    [Fact]
    public void OtherSchemaReadsUnconfiguredAndUnknownNamesFallBack()
    {
        var data = new ModDataDictionary();
        ConfigureDevice(data, RelayDeviceRole.Receiver, RelayChannel.Blue, RelayDirection.Left, 42);
        // A schema one below the current version makes the device read as unconfigured, though its
        // values still parse.
        data[DeviceSchemaKey] = (SchemaVersion - 1).ToString();
        data[DeviceRoleKey] = "Mirror";
        data[DeviceChannelKey] = "green";
        data[DeviceDirectionKey] = "Sideways";
        Assert.False(IsConfigured(data));
        Assert.Equal(RelayDeviceRole.Sender, ReadRole(data));
        // Channel names match in any case.
        Assert.Equal(RelayChannel.Green, ReadChannel(data));
        Assert.Equal(RelayDirection.Down, ReadDirection(data));
    }

    [Fact]
    public void OnlyDisableTurnsOptionsOffAndOnlyTrueLocks()
    {
        var data = new ModDataDictionary { [StoreItemsKey] = "DISABLE", [TakeItemsKey] = "off" };
        // "DISABLE" matches in any case, but "off" leaves output on.
        Assert.False(IsInputEnabled(data));
        Assert.True(IsOutputEnabled(data));
        SetChestOutputEnabled(data, false);
        Assert.False(IsOutputEnabled(data));
        SetChestInputEnabled(data, true);
        SetChestOutputEnabled(data, true);
        // Turning both options back on removes their keys, leaving the data empty.
        Assert.Empty(data);

        data[InputControlLockedKey] = "TRUE";
        data[OutputControlLockedKey] = "yes";
        Assert.True(IsInputControlLocked(data));
        // "yes" doesn't count as locked.
        Assert.False(IsOutputControlLocked(data));
        SetInputControlLocked(data, false);
        SetOutputControlLocked(data, true);
        // Unlocking removes the input key, so only the output lock, stored as "true", is left.
        Assert.Equal("true", Assert.Single(data).Value);
    }

    [Fact]
    public void AutomationTakesBuiltInAndTaggedChestsOnly()
    {
        Assert.All(AutomateConstants.GetDefaultChestItemIds(), id => Assert.True(AutomateConstants.IsSupportedChest(new Chest(id))));
        Assert.True(AutomateConstants.IsSupportedChest(new Chest("Crate", AutomateConstants.StorageTag)));
        // A chest with the take-only tag isn't accepted.
        Assert.False(AutomateConstants.IsSupportedChest(new Chest("275", AutomateConstants.StorageTakeOnlyTag)));
    }
}
