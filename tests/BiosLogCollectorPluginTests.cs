/*
 * Drives BiosLogCollectorPlugin as the agent would: Load registers a CPS with a fresh Agent, and
 * Collect invokes a marked non-public method by reflection and returns its items. The tests cover
 * filtering by type and by time across collections, a specific item id, a missing CPS and a null
 * log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Google.Protobuf;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;
using Xunit;

// One class, so the agent's store, shared by every plug-in instance, is used by one test at a time.
public class BiosLogCollectorPluginTests
{
    /// <summary>
    /// Every entry shares these bytes, and the tests expect each of the four datatypes to parse
    /// them and serialize back to the same bytes.
    /// </summary>
    private static readonly byte[] Buffer = new PowerBiosLog { Code = 7, Message = "Battery low" }.ToByteArray();

    // Creates the plug-in as the agent does, with the given CPS ready.
    private static BiosLogCollectorPlugin Load(ICommonPlatformServices cps)
    {
        var agent = new Agent();
        agent.PluginManager.Plugins.Add(cps);
        return new BiosLogCollectorPlugin(agent);
    }

    // Calls a [CollectionMethod] method by reflection, as the agent does.
    private static List<dynamic> Collect(BiosLogCollectorPlugin plugin, string method, string itemId = null)
    {
        var collection = typeof(BiosLogCollectorPlugin).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
        // A misspelt name makes GetMethod return null and fails here, and an unmarked method fails
        // the assertion.
        Assert.NotNull(collection.GetCustomAttribute<Torritix.TechHub.Common.Attributes.CollectionMethodAttribute>());
        // DoNotWrapExceptions lets the plug-in's own exception reach Assert.Throws rather than a
        // TargetInvocationException.
        var items = collection.Invoke(plugin, BindingFlags.DoNotWrapExceptions, null, [new ItemId(itemId), CancellationToken.None], null);
        return ((IEnumerable)items).Cast<dynamic>().ToList();
    }

    // A CPS whose Bios records an entry while its log is read, after the log was taken.
    private class RecordingCps(List<BiosLogEntry> entries, BiosLogEntry recordedDuringRead) : ICommonPlatformServices
    {
        public List<BiosLogEntry> GetBiosLog()
        {
            // The copy is taken before the append, so only later reads see the new entry. Contains
            // compares references, so the entry is added once.
            List<BiosLogEntry> log = [.. entries];
            if (!entries.Contains(recordedDuringRead))
            {
                Thread.Sleep(1);
                // If the kept time were read from the clock after the read, it would lie past this
                // stamp, and the second collection would lose the entry.
                recordedDuringRead.Timestamp = DateTime.UtcNow;
                entries.Add(recordedDuringRead);
            }

            return log;
        }
    }

    private static BiosLogEntry Entry(BiosLogType type, string id, DateTime timestamp) =>
        new() { Type = type, Id = id, Timestamp = timestamp, Buffer = Buffer };

    [Theory]
    [InlineData("CollectPowerData", BiosLogType.Power, typeof(PowerBiosLog))]
    [InlineData("CollectProgressData", BiosLogType.Progress, typeof(ProgressBiosLog))]
    [InlineData("CollectThermalData", BiosLogType.Thermal, typeof(ThermalBiosLog))]
    [InlineData("CollectBiosLedData", BiosLogType.BiosLed, typeof(BiosLedBiosLog))]
    public void CollectsTheEntriesOfItsTypeSinceThePreviousCollection(string method, BiosLogType type, Type datatype)
    {
        var recorded = DateTime.UtcNow;
        // Picks another of the four types: Thermal (2) gives BiosLed (3), and BiosLed (3) wraps to
        // Power (0).
        var other = (BiosLogType)(((int)type + 1) % 4);
        var cps = new RecordingCps([Entry(type, "1", recorded), Entry(other, "2", recorded)], Entry(type, "3", default));

        var item = Assert.Single(Collect(Load(cps), method));
        Assert.Equal("1", item.ItemId.ToString());
        Assert.Equal(new DateTimeOffset(recorded), item.CollectionTime);
        Assert.IsType(datatype, item.Data);
        Assert.Equal(Buffer, ((IMessage)item.Data).ToByteArray());

        // A new instance sees only entry 3, because the kept time sits in the shared store and
        // entry 1 is not later than it.
        Assert.Equal("3", Assert.Single(Collect(Load(cps), method)).ItemId.ToString());
    }

    [Fact]
    public void ASpecificItemIdIsNotSupported()
    {
        var cps = new CommonPlatformServicesStandIn { Entries = [] };
        Assert.Throws<UnsupportedItemIdException>(() => Collect(Load(cps), "CollectPowerData", "1"));
    }

    [Fact]
    public void UntilACpsIsReadyEveryCollectionThrows()
    {
        var agent = new Agent();
        var plugin = new BiosLogCollectorPlugin(agent);
        // The repeated call and the final call expect the CPS to be looked up at every collection,
        // with no failure remembered.
        Assert.Throws<UnavailablePluginDependencyException>(() => Collect(plugin, "CollectThermalData"));
        Assert.Throws<UnavailablePluginDependencyException>(() => Collect(plugin, "CollectThermalData"));

        agent.PluginManager.Plugins.Add(new CommonPlatformServicesStandIn { Entries = [] });
        Assert.Empty(Collect(plugin, "CollectThermalData"));
    }

    [Fact]
    public void WithoutALogTheStoredTimeStays()
    {
        var recorded = DateTime.UtcNow;
        var cps = new CommonPlatformServicesStandIn();
        var plugin = Load(cps);
        // A null log must give no items and leave the kept time as it was, or entry 1, stamped
        // before this call, would be dropped next.
        Assert.Empty(Collect(plugin, "CollectProgressData"));

        cps.Entries = [Entry(BiosLogType.Progress, "1", recorded)];
        Assert.Equal("1", Assert.Single(Collect(plugin, "CollectProgressData")).ItemId.ToString());
    }
}
