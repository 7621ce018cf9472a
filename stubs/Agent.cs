// Stand-in for the Torritix TechHub agent's framework: the agent, its plug-in manager, log, attributes,
// base class, persistent store, item identifiers, collection items and exceptions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.Client.Framework.Common
{
    public enum PluginResolution { AllReady }
}

namespace Torritix.Client.Framework.Interfaces
{
    public interface IAgent { }

    public interface IPluginManagerExposer
    {
        PluginManager PluginManager { get; }
    }

    public class PluginManager
    {
        public List<object> Plugins { get; } = [];

        // Every plug-in added counts as ready.
        public IEnumerable<T> FindPluginsByType<T>(PluginResolution resolution) => Plugins.OfType<T>();
    }

    public class Agent : IAgent, IPluginManagerExposer
    {
        public PluginManager PluginManager { get; } = new();
    }
}

namespace Torritix.TechHub.Common
{
    public class Log(string logId)
    {
        public void Trace(string message) => Console.Error.WriteLine($"[{logId}] {message}");
    }
}

namespace Torritix.TechHub.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DtpPluginAttribute(string id, string name, string description) : Attribute
    {
        public string Name => name;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
        public string Version { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CollectionMethodAttribute : Attribute { }
}

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    public abstract class BaseCollectorPlugin(string logId)
    {
        protected Log _log = new(logId);
        protected IAgent _agent;
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers
{
    // The agent's store: values live for the life of the process and are shared by every instance.
    public class PersistentStore(Log log)
    {
        private static readonly ConcurrentDictionary<string, string> Values = new();

        public string Get(string key) => Values.GetValueOrDefault(key);

        public void Set(string key, string value) => Values[key] = value;
    }
}

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    public class DateTimePersistentStore(Log log, PersistentStore store)
    {
        public DateTime GetTimeInfo(string key) =>
            store.Get(key) is string value ? DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : DateTime.MinValue;

        public void SetTimeInfo(string key, DateTime timeInfo) => store.Set(key, timeInfo.ToString("O", CultureInfo.InvariantCulture));
    }
}

namespace Torritix.TechHub.Sdk.Common.Identifiers
{
    public class ItemId(string id)
    {
        public bool IsSpecific => !string.IsNullOrEmpty(id);

        public override string ToString() => id;
    }
}

namespace Torritix.TechHub.Datatypes
{
    public class CollectionDatatypeItem<T>(T data, ItemId itemId, DateTimeOffset collectionTime)
    {
        public T Data => data;
        public ItemId ItemId => itemId;
        public DateTimeOffset CollectionTime => collectionTime;
    }
}

namespace Torritix.TechHub.Exceptions
{
    public class UnavailablePluginDependencyException(string message) : Exception(message);
}

namespace Torritix.TechHub.Sdk.Exceptions
{
    public class UnsupportedItemIdException(string message) : Exception(message);
}
