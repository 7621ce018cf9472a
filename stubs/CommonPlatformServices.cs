// Stand-in for the agent's Common Platform Services plug-in (CPS) and, through its Entries, the Bios.
using System;
using System.Collections.Generic;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces
{
    public enum BiosLogType { Power, Progress, Thermal, BiosLed }

    public class BiosLogEntry
    {
        public BiosLogType Type { get; set; }
        public string Id { get; set; }
        public DateTime Timestamp { get; set; }
        public byte[] Buffer { get; set; }
    }

    public interface ICommonPlatformServices
    {
        List<BiosLogEntry> GetBiosLog();
    }

    public class CommonPlatformServicesStandIn : ICommonPlatformServices
    {
        // The Bios's log; null where the Bios gives none.
        public List<BiosLogEntry> Entries { get; set; }

        public List<BiosLogEntry> GetBiosLog() => Entries;
    }
}
