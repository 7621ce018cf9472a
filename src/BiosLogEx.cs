/*
 * Holds one retrieved BIOS log record; the collector plugin turns InstanceId into the item id and
 * returns CollectionTime with each item.
 */
namespace Torritix.TechHub.Plugins;

using System;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Google.Protobuf;

public class BiosLogEx
{
    public string InstanceId
    {
        get;
        set;
    }

    public DateTimeOffset CollectionTime
    {
        get;
        set;
    }

    /// <summary>
    /// Must be the log type of the collection that reads it, or the collector's cast throws
    /// InvalidCastException.
    /// </summary>
    public IMessage Data
    {
        get;
        set;
    }

    public byte[] RawBuffer
    {
        get;
        set;
    }

    public BiosLogEntry Entry
    {
        get;
        set;
    }

    public BiosLogEx()
    {
    }
}
