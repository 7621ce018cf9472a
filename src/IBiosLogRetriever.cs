namespace Torritix.TechHub.Plugins;

using System;
using System.Collections.Generic;

/// <summary>
/// Retrieves the Bios log entries of one datatype recorded after the given time, or null where no
/// log is given.
/// </summary>
public interface IBiosLogRetriever
{
    List<BiosLogEx> GetPowerData(DateTime timeInfo);

    List<BiosLogEx> GetProgressData(DateTime timeInfo);

    List<BiosLogEx> GetThermalData(DateTime timeInfo);

    List<BiosLogEx> GetBiosLedData(DateTime timeInfo);
}
