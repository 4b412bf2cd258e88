// The host's part: fill the caches, load the plug-in, hand it one event per name given.
using System;
using SelraNia.Common.Core;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Plugins.Distribution;
using SelraNia.Plugins.Polling;
using SelraNia.Server.Data;

// The plug-in looks principals and documents up by id in these static caches, so they are filled
// before any event. User 1 gets three delegates: a web user, a system user and a group.
User user = new User { EntityID = 1 };
user.Delegates.Add(new User { EntityID = 2 });
user.Delegates.Add(new User { EntityID = 3, UserType = UserTypesEnum.SystemUser });
user.Delegates.Add(new Principal { EntityID = 4, PrincipalType = PrincipalTypeEnum.Group });
PrincipalCache.Principals[1] = user;
DocCache.Docs[100] = new Doc();

PollingPlugin plugin = new PollingPlugin();
plugin.LoadPlugin();
// Each argument must be the name of a DistributionEventTypeEnum member, such as DocumentAdded.
// Enum.Parse throws ArgumentException for any other text.
foreach (string name in args)
    plugin.Distribute(new DistributionEventArgs { PrincipalID = 1, EntityID = 100, EntityType = DistributionEntityTypeEnum.Document, EventType = Enum.Parse<DistributionEventTypeEnum>(name) });
foreach (PollingEntry entry in PollingCommands.Entries)
    Console.WriteLine(entry);
