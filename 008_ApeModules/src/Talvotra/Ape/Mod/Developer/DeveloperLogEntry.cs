/*
 * Collects request, response, timing, log and configuration data for one request as string-keyed
 * dictionaries, with a creation timestamp. It is binary-serializable through ISerializable, but
 * only Logs, ApeRequest and ServerVariables are written and read back. After deserialization the
 * other dictionaries are null, and TimeStamp holds the time of deserialization.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

using Talvotra.Ape;
using d;

namespace Talvotra.Ape.Mod.Developer
{
  [Serializable]
  [ApeLicenceRequired]
  public class DeveloperLogEntry : System.Runtime.Serialization.ISerializable
  {
    public Dictionary<string, string> ServerVariables { get; set; }
    public Dictionary<string, string> RequestHeaders { get; set; }
    public List<System.Web.HttpCookie> RequestCookies { get; set; }
    public Dictionary<string, string> ResponseHeaders { get; set; }
    public List<System.Web.HttpCookie> ResponseCookies { get; set; }
    public Dictionary<string, string> General { get; set; }
    public Dictionary<string, string> ApeEnviromentVariables { get; set; }
    public Dictionary<string, object> ApeRequest { get; set; }
    public Dictionary<string, DateTime> Timing { get; set; }
    public Dictionary<string, string> Logs { get; set; }
    public Dictionary<string, string> Raw { get; set; }
    public Dictionary<string, string> Config { get; set; }

    public long TimeStamp { get; set; }

    /// <summary>
    /// TimeStamp counts whole milliseconds of local time elapsed since a fixed reference date, so
    /// it is negative when the clock reads earlier than that date.
    /// </summary>
    public DeveloperLogEntry()
    {
      System.TimeSpan diff = DateTime.Now - new DateTime(2013, 1, 1);
      TimeStamp = (long)diff.TotalMilliseconds;
    }

    #region ISerializable возможность сериализовать без неподдерживаемых типов

    /// <summary>
    /// Chains to the parameterless constructor, so TimeStamp is recomputed rather than restored.
    /// SerializationInfo.GetValue throws if a name is missing from the stream, so every name read
    /// here must be present in all stored entries.
    /// </summary>
    public DeveloperLogEntry(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context) : this()
    {
        // описание берем отсюда http://www.codeproject.com/Articles/23369/Don-t-let-serialization-break-versioning

        // перечисленные поля можно добавлять. Однако НЕЛЬЗЯ удалять и модифицировать
        // те которые уже там есть.
        //
        // Если надо удалить - присваиваем null 
        Logs = (Dictionary<string, string>)(info.GetValue("Logs", typeof(Dictionary<string, string>)));
        
        ApeRequest = (Dictionary<string, object>)
                     (info.GetValue("ApeRequest", typeof(Dictionary<string, object>)));
        
        ServerVariables = (Dictionary<string, string>)
                          (info.GetValue("ServerVariables", typeof(Dictionary<string, string>)));

        // можно добавлять после ServerVariables и т.д.
    }

    /// <summary>
    /// An explicit implementation, reached only through the ISerializable interface. Names and
    /// types written here must match the reads in the deserializing constructor, and ApeRequest
    /// values, held as objects, must themselves be serializable.
    /// </summary>
    void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {

        // описание берем отсюда http://www.codeproject.com/Articles/23369/Don-t-let-serialization-break-versioning

        // перечисленные поля можно добавлять. Однако НЕЛЬЗЯ удалять и модифицировать
        // те которые уже там есть.

        info.AddValue("Logs", this.Logs,typeof(Dictionary<string, string>));
        info.AddValue("ApeRequest", this.ApeRequest, typeof(Dictionary<string, object>));
        info.AddValue("ServerVariables", this.ServerVariables, typeof(Dictionary<string, string>));
        // можно добавлять после ServerVariables и т.д.
    }
    #endregion //#region ISerializable
  }
}
