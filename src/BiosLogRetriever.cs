/*
 * The four public getters differ only in the BiosLogType and the protobuf parser they pass to
 * GetData. GetData reads the whole CPS log on every call and keeps the entries of that type
 * stamped strictly after timeInfo. It then wraps each entry with its id, time, raw bytes, source
 * entry and parsed message.
 */
namespace Torritix.TechHub.Plugins;

using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using Torritix.TechHub.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>
/// Retrieves the Bios log entries from the CPS, each parsed as its datatype.
/// </summary>
public class BiosLogRetriever : IBiosLogRetriever
{
    private readonly Log _log;
    private readonly ICommonPlatformServices _cps;

    public BiosLogRetriever(Log log, ICommonPlatformServices cps)
    {
        _log = log;
        _cps = cps;
    }

    public List<BiosLogEx> GetPowerData(DateTime timeInfo) => GetData(BiosLogType.Power, PowerBiosLog.Parser, timeInfo);

    public List<BiosLogEx> GetProgressData(DateTime timeInfo) => GetData(BiosLogType.Progress, ProgressBiosLog.Parser, timeInfo);

    public List<BiosLogEx> GetThermalData(DateTime timeInfo) => GetData(BiosLogType.Thermal, ThermalBiosLog.Parser, timeInfo);

    public List<BiosLogEx> GetBiosLedData(DateTime timeInfo) => GetData(BiosLogType.BiosLed, BiosLedBiosLog.Parser, timeInfo);

    private List<BiosLogEx> GetData(BiosLogType type, MessageParser parser, DateTime timeInfo)
    {
        _log.Trace($"Retrieving the {type} Bios log entries recorded after {timeInfo:O}");
        // A null log gives null, not an empty list. An entry stamped exactly at timeInfo is left
        // out, and a buffer the parser cannot read throws out of the whole call.
        return _cps.GetBiosLog()?
            .Where(entry => entry.Type == type && entry.Timestamp > timeInfo)
            .Select(entry => new BiosLogEx
            {
                InstanceId = entry.Id,
                CollectionTime = entry.Timestamp,
                RawBuffer = entry.Buffer,
                Entry = entry,
                Data = parser.ParseFrom(entry.Buffer)
            })
            .ToList();
    }
}
