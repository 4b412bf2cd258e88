// Stand-in for the document server that hosts the plug-in and its shared libraries: no registry
// serves them. Plain in-memory versions of only what the plug-in calls.
using System;
using System.Collections.Generic;
using SelraNia.Plugins.Distribution;

namespace SelraNia.Common
{
    public class Settings : Dictionary<string, string>
    {
        public bool AsBool(string name, bool defaultValue) => TryGetValue(name, out string value) ? bool.Parse(value) : defaultValue;
    }
}

namespace SelraNia.Common.Config
{
    public static class GlobalSettings
    {
        public static readonly Dictionary<string, Settings> ServerSettings = new() { ["SelraNia.Server"] = new Settings() };
    }
}

namespace SelraNia.Common.Types
{
    public enum DocRightsEnum { Author, Distributor, DistributeReader }
    public enum PrincipalTypeEnum { Group, User }
    public enum UserTypesEnum { WebUser, SystemUser }
    public enum ClientType { Web, Desktop }
}

namespace SelraNia.Common.Entities
{
    using SelraNia.Common.Types;

    public class DocRight
    {
        public DocRightsEnum AccessRight { get; set; }
    }

    public class Doc
    {
        public bool HideFromDelegates { get; set; }
        public bool HideFromRecipientsDelegates { get; set; }
        public Dictionary<long, DocRight> Rights { get; } = new();
        public DocRight GetAccessRight(long principalID) => Rights.GetValueOrDefault(principalID);
    }

    public class Principal
    {
        public long EntityID { get; set; }
        public PrincipalTypeEnum PrincipalType { get; set; }
        public List<Principal> Delegates { get; } = new();
    }

    public class User : Principal
    {
        public User() { PrincipalType = PrincipalTypeEnum.User; }
        public UserTypesEnum UserType { get; set; }
        public ClientType UserClient { get; set; }
        public bool IsVirtual { get; set; }
    }
}

namespace SelraNia.Common.Core
{
    using SelraNia.Common.Entities;

    public static class DocCache
    {
        public static readonly Dictionary<long, Doc> Docs = new();
        public static Doc GetDoc(long id) => Docs[id];
    }

    public static class PrincipalCache
    {
        public static readonly Dictionary<long, Principal> Principals = new();
        public static Principal GetPrincipal(long id) => Principals[id];
    }
}

namespace SelraNia.Common.Logging
{
    public enum DebugFlags { PollerQueue }

    public static class ServerDebug
    {
        public static void Log(DebugFlags flag, string message) => Console.WriteLine($"[{flag}] {message}");
    }

    public class Log
    {
        public static Log GetLog() => new Log();
        public void Error(string message, Exception e) => Console.Error.WriteLine($"{message} {e.Message}");
    }
}

namespace SelraNia.Server.Logic
{
    public static class PollingLogic
    {
        public static string FormatQueueLogMessage(bool add, long principalID, long eventPrincipalID, long entityID, DistributionEntityTypeEnum entityType, DistributionEventTypeEnum eventType) =>
            $"{(add ? "Queue" : "Dequeue")} {eventType} of {entityType} {entityID} for principal {principalID} (event of {eventPrincipalID})";
    }
}

namespace SelraNia.Server.Data
{
    public record PollingEntry(long PrincipalID, long EventPrincipalID, long EntityID, DistributionEntityTypeEnum EntityType, DistributionEventTypeEnum EventType);

    public static class PollingCommands
    {
        public static readonly List<PollingEntry> Entries = new();
        public static void AddEntry(long principalID, long eventPrincipalID, long entityID, DistributionEntityTypeEnum entityType, DistributionEventTypeEnum eventType) =>
            Entries.Add(new PollingEntry(principalID, eventPrincipalID, entityID, entityType, eventType));
    }
}

namespace SelraNia.Plugins.Distribution
{
    public enum DistributionEntityTypeEnum { Document, Folder }
    public enum DistributionEventTypeEnum { Unknown, DocumentAdded, DocumentChanged, DocumentArchived, DocumentCompleted, DocumentUnarchived, DocumentUncompleted }

    public class DistributionEventArgs
    {
        public long PrincipalID { get; set; }
        public long EntityID { get; set; }
        public DistributionEntityTypeEnum EntityType { get; set; }
        public DistributionEventTypeEnum EventType { get; set; }
    }

    public abstract class DistributionPlugin
    {
        protected virtual void Load() { }
        protected abstract void SaveEvent(DistributionEventArgs args);

        public void LoadPlugin()
        {
            Load();
            Console.WriteLine($"Loaded {GetType().FullName}");
        }

        public void Distribute(DistributionEventArgs args) => SaveEvent(args);
    }
}
