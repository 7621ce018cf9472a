// Does the agent's part: reads the Bios log file given into the CPS stand-in, loads the plug-in and
// calls each of its collection methods with the ItemId given (none by default).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Google.Protobuf;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;

// One entry a line: type,id,UTC time,base64 of the raw buffer.
var cps = new CommonPlatformServicesStandIn
{
    Entries = [.. File.ReadAllLines(args[0]).Select(line => line.Split(',')).Select(fields => new BiosLogEntry
    {
        Type = Enum.Parse<BiosLogType>(fields[0]),
        Id = fields[1],
        Timestamp = DateTime.Parse(fields[2], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
        Buffer = Convert.FromBase64String(fields[3])
    })]
};
var agent = new Agent();
agent.PluginManager.Plugins.Add(cps);
var plugin = new BiosLogCollectorPlugin(agent);
Console.WriteLine(typeof(BiosLogCollectorPlugin).GetCustomAttribute<DtpPluginAttribute>().Name);

foreach (var method in typeof(BiosLogCollectorPlugin).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
    .Where(method => method.IsDefined(typeof(CollectionMethodAttribute))))
{
    Console.WriteLine(method.Name);
    try
    {
        var items = method.Invoke(plugin, BindingFlags.DoNotWrapExceptions, null, [new ItemId(args.ElementAtOrDefault(1)), CancellationToken.None], null);
        foreach (dynamic item in (IEnumerable)items)
        {
            Console.WriteLine($"  {item.ItemId} {item.CollectionTime:O} {JsonFormatter.Default.Format((IMessage)item.Data)}");
        }
    }
    catch (Exception exception)
    {
        Console.WriteLine($"  {exception.GetType().Name}: {exception.Message}");
    }
}
