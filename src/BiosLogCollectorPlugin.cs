namespace Torritix.TechHub.Plugins;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Exceptions;

[DtpPlugin(Id, Name, Description)]
[PluginRequires(Id = "{e61d6670-ae2c-4219-b2e8-d7aca45a8efe}", Version = "1.0.0.0")]
public class BiosLogCollectorPlugin : BaseCollectorPlugin
{
    // Bios Log Collector Info
    private const string Id = "{41d4f258-af6a-46c4-ba13-3369a578ba28}";
    private const string Name = "Bios Log Collector Plugin";
    private const string LogId = "BIOSLOG";

    // Timestamp Stores
    private const string LastCollectingTimeKeyPostfix = "LastCollectingTime";
    /// <summary>
    /// Each datatype keeps its own stored time under its own key, so collecting one kind does not
    /// change the range returned for another.
    /// </summary>
    private const string PowerBiosLogKeyName = "PowerBiosLog" + LastCollectingTimeKeyPostfix;
    private const string ProgressBiosLogKeyName = "ProgressBiosLog" + LastCollectingTimeKeyPostfix;
    private const string ThermalBiosLogKeyName = "ThermalBiosLog" + LastCollectingTimeKeyPostfix;
    private const string BiosLedBiosLogKeyName = "BiosLedBiosLog" + LastCollectingTimeKeyPostfix;

    // Plugin Description
    private const string Description = "Collect Bios log data";

    private readonly Lazy<IBiosLogRetriever> _retriever;

    internal const string ErrorMessage = "Failure during the collection of Bios log data.";

    private readonly DateTimePersistentStore _dateTimePersistentStore;

    // Separate locks for each datatype, so collections of different datatypes do not block each other.
    private readonly object _powerLock;
    private readonly object _progressLock;
    private readonly object _thermalLock;
    private readonly object _biosLedLock;

    public BiosLogCollectorPlugin(IAgent agent) : base(LogId)
    {
        _agent = agent;
        _powerLock = new object();
        _progressLock = new object();
        _thermalLock = new object();
        _biosLedLock = new object();
        _log.Trace("BiosLogCollectorPlugin constructor");
        // The stored times persist across plugin instances, so a new instance continues from the
        // last saved collection.
        _dateTimePersistentStore = new DateTimePersistentStore(_log, new PersistentStore(_log));
        // The retriever is resolved on first use rather than in the constructor, so the plugin can
        // be created before its platform services dependency is ready.
        _retriever = new Lazy<IBiosLogRetriever>(() =>
        {
            // SingleOrDefault throws if more than one matching plugin is ready, and gives null if
            // none is.
            var cps = ((IPluginManagerExposer)_agent).PluginManager.FindPluginsByType<ICommonPlatformServices>(PluginResolution.AllReady).SingleOrDefault();
            if (cps == null)
            {
                // PublicationOnly does not cache an exception from the factory, so a later access
                // tries again once the CPS is ready.
                throw new UnavailablePluginDependencyException("CollectData is not ready - the CPS cannot be resolved.");
            }

            return new BiosLogRetriever(_log, cps);
        }, LazyThreadSafetyMode.PublicationOnly);
    }

    #region Collection Methods

     /// <summary>
     /// Collect Power Data
     /// </summary>
     /// <param name="itemId">Item ID - The instance ID of collection to collect.</param>
     /// <exception cref="UnsupportedItemIdException">If a specific ItemId is requested.</exception>
     [CollectionMethod]
    private List<CollectionDatatypeItem<PowerBiosLog>> CollectPowerData(ItemId itemId, CancellationToken cancellationToken)
    {
        // Each call returns every entry since the previous collection, so a single item cannot be
        // requested.
        if (itemId.IsSpecific)
        {
            throw new UnsupportedItemIdException($"Specifying a specific item identifier ({itemId}) is not supported for the PowerBiosLog datatype");
        }

        // The read-then-save sequence runs under this datatype's lock, so two collections of the
        // same kind cannot read the same stored time and return the same entries twice.
        lock(_powerLock)
        {
            var datatypeTimeKey = PowerBiosLogKeyName;
            var timeInfo = _dateTimePersistentStore.GetTimeInfo(datatypeTimeKey);
            // The time is taken before the read, so an entry recorded during the read comes with the
            // next collection.
            var collectionTime = DateTime.UtcNow;
            // The stored time from the previous collection is passed in, so only entries recorded
            // since then are returned.
            var biosLogList = _retriever.Value.GetPowerData(timeInfo);

            // A null result gives an empty list and leaves the stored time unchanged.
            if(biosLogList == null)
            {
                return [];
            }

            // The time is saved only after the retriever returns a list, so a failed or null read
            // leaves the old time and the next call covers the same range again.
            _dateTimePersistentStore.SetTimeInfo(datatypeTimeKey, collectionTime);
            // Each entry's Data is cast to this datatype, so the retriever must fill it with a
            // PowerBiosLog or the cast throws.
            return [.. biosLogList.Select(a => new CollectionDatatypeItem<PowerBiosLog>((PowerBiosLog)a.Data, new ItemId(a.InstanceId), a.CollectionTime))];
        }
    }

     /// <summary>
     /// Collect Progress BIOS Log Data
     /// </summary>
     /// <param name="itemId">Item ID - The instance ID of collection to collect.</param>
     /// <exception cref="UnsupportedItemIdException">If a specific ItemId is requested.</exception>
     [CollectionMethod]
    private List<CollectionDatatypeItem<ProgressBiosLog>> CollectProgressData(ItemId itemId, CancellationToken cancellationToken)
    {
        if (itemId.IsSpecific)
        {
            throw new UnsupportedItemIdException($"Specifying a specific item identifier ({itemId}) is not supported for the ProgressBiosLog datatype");
        }

        lock(_progressLock)
        {
            var datatypeTimeKey = ProgressBiosLogKeyName;
            var timeInfo = _dateTimePersistentStore.GetTimeInfo(datatypeTimeKey);
            var collectionTime = DateTime.UtcNow;
            var biosLogList = _retriever.Value.GetProgressData(timeInfo);

            if(biosLogList == null)
            {
                return [];
            }

            _dateTimePersistentStore.SetTimeInfo(datatypeTimeKey, collectionTime);
            return [.. biosLogList.Select(a => new CollectionDatatypeItem<ProgressBiosLog>((ProgressBiosLog)a.Data, new ItemId(a.InstanceId), a.CollectionTime))];
        }
    }

     /// <summary>
     /// Collect BIOS Thermal Log Data
     /// </summary>
     /// <param name="itemId">Item ID - The instance ID of collection to collect.</param>
     /// <exception cref="UnsupportedItemIdException">If a specific ItemId is requested.</exception>
     [CollectionMethod]
    private List<CollectionDatatypeItem<ThermalBiosLog>> CollectThermalData(ItemId itemId, CancellationToken cancellationToken)
    {
        if (itemId.IsSpecific)
        {
            throw new UnsupportedItemIdException($"Specifying a specific item identifier ({itemId}) is not supported for the ThermalBiosLog datatype");
        }

        lock(_thermalLock)
        {
            var datatypeTimeKey = ThermalBiosLogKeyName;
            var timeInfo = _dateTimePersistentStore.GetTimeInfo(datatypeTimeKey);
            var collectionTime = DateTime.UtcNow;
            var biosLogList = _retriever.Value.GetThermalData(timeInfo);

            if(biosLogList == null)
            {
                return [];
            }

            _dateTimePersistentStore.SetTimeInfo(datatypeTimeKey, collectionTime);
            return [.. biosLogList.Select(a => new CollectionDatatypeItem<ThermalBiosLog>((ThermalBiosLog)a.Data, new ItemId(a.InstanceId), a.CollectionTime))];
        }
    }

     /// <summary>
     /// Collect BIOS LED Log Data
     /// </summary>
     /// <param name="itemId">Item ID - The instance ID of collection to collect.</param>
     /// <exception cref="UnsupportedItemIdException">If a specific ItemId is requested.</exception>
     [CollectionMethod]
    private List<CollectionDatatypeItem<BiosLedBiosLog>> CollectBiosLedData(ItemId itemId, CancellationToken cancellationToken)
    {
        if (itemId.IsSpecific)
        {
            throw new UnsupportedItemIdException($"Specifying a specific item identifier ({itemId}) is not supported for the BiosLedBiosLog datatype");
        }

        lock(_biosLedLock)
        {
            var datatypeTimeKey = BiosLedBiosLogKeyName;
            var timeInfo = _dateTimePersistentStore.GetTimeInfo(datatypeTimeKey);
            var collectionTime = DateTime.UtcNow;
            var biosLogList = _retriever.Value.GetBiosLedData(timeInfo);

            if(biosLogList == null)
            {
                return [];
            }

            _dateTimePersistentStore.SetTimeInfo(datatypeTimeKey, collectionTime);
            return [.. biosLogList.Select(a => new CollectionDatatypeItem<BiosLedBiosLog>((BiosLedBiosLog)a.Data, new ItemId(a.InstanceId), a.CollectionTime))];
        }
    }
    #endregion
}
