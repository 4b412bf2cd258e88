/*
 * Turns document distribution events into polling queue entries for web users. SaveEvent ignores
 * non-document events, queues an entry for the acting principal, then queues entries for each of
 * that principal's delegates. When the document hides itself from delegates for the principal's
 * access right, the event type is remapped first, and that can suppress the delegate entries.
 * AddEntry filters recipients and writes each entry, and failures are logged rather than rethrown.
 */
using SelraNia.Common;
using SelraNia.Common.Config;
using SelraNia.Common.Core;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Logic;
using SelraNia.Server.Data;
using System;
using SelraNia.Plugins.Distribution;
using SelraNia.Plugins.Polling.Properties;

namespace SelraNia.Plugins.Polling
{
    /// <summary>
    /// Distribution plugin that implements <see cref="PollingLogic"/> event queueing.
    /// </summary>
    public class PollingPlugin : DistributionPlugin
    {
        /// <summary>
        /// Overrides the <see cref="DistributionPlugin.Load"/> method.
        /// </summary>
        protected override void Load()
        {
            base.Load();
        }

        /// <summary>
        /// Overrides the <see cref="DistributionPlugin.SaveEvent"/> method.
        /// </summary>
        protected override void SaveEvent(DistributionEventArgs args)
        {
            // A null argument is rejected outside the try block, so it reaches the caller instead
            // of being caught and logged.
            if (args == null)
                throw new ArgumentException(Resources.ErrorArgumentNull, "args");

            try
            {
                // poller only handles event about documents
                if (args.EntityType != DistributionEntityTypeEnum.Document)
                    return;

                Doc doc = DocCache.GetDoc(args.EntityID);
                Principal principal = PrincipalCache.GetPrincipal(args.PrincipalID);

                // The principal is both recipient and event source, and AddEntry drops it unless
                // it is a web user.
                AddEntry(principal, principal, args.EntityID, args.EntityType, args.EventType);

                // process delegates
                DistributionEventTypeEnum eventType = args.EventType;
                // Hiding applies to an author when HideFromDelegates is set, or to a distributor
                // or distribute-reader when HideFromRecipientsDelegates is set.
                DocRight docRight = doc.GetAccessRight(principal.EntityID);
                if (docRight != null &&
                        ((docRight.AccessRight == DocRightsEnum.Author && doc.HideFromDelegates) ||
                        ((docRight.AccessRight == DocRightsEnum.Distributor || docRight.AccessRight == DocRightsEnum.DistributeReader) && doc.HideFromRecipientsDelegates)))
                {
                    // For example, DocumentCompleted becomes DocumentArchived, and DocumentAdded
                    // becomes Unknown. Any other type throws, and the catch logs it after the
                    // principal's own entry has already been queued.
                    switch (args.EventType)
                    {
                        case DistributionEventTypeEnum.Unknown:
                        case DistributionEventTypeEnum.DocumentAdded:
                            eventType = DistributionEventTypeEnum.Unknown;
                            break;
                        case DistributionEventTypeEnum.DocumentArchived:
                        case DistributionEventTypeEnum.DocumentCompleted:
                        case DistributionEventTypeEnum.DocumentUnarchived:
                        case DistributionEventTypeEnum.DocumentUncompleted:
                            eventType = DistributionEventTypeEnum.DocumentArchived;
                            break;
                        default:
                            throw new NotImplementedException(String.Format("'{0}' isn't implemented.", args.EventType));
                    }
                }

                // Unknown means delegates get no entry, whether it was remapped or was the
                // original event type.
                if (eventType != DistributionEventTypeEnum.Unknown)
                {
                    // Each delegate entry keeps the original principal as the event principal.
                    foreach (Principal delegat in principal.Delegates)
                        AddEntry(delegat, principal, args.EntityID, args.EntityType, eventType);
                }
            }
            catch (Exception e)
            {
                // Lookup or processing failures are logged with the principal and entity IDs and
                // are not rethrown.
                Log.GetLog().Error(String.Format(Resources.FailureSavingDistributionEvent, args.PrincipalID, args.EntityID), e);
            }
        }

        private void AddEntry(Principal recipient, Principal eventPrincipal, long entityID, DistributionEntityTypeEnum entityType, DistributionEventTypeEnum eventType)
        {
            if (recipient.PrincipalType == PrincipalTypeEnum.Group)
                return;

            // Any principal that is not a group is cast to User here.
            User user = (User)recipient;
            if (user.UserType != UserTypesEnum.WebUser)
                return;

            // The setting defaults to true. When it is false, only events caused by a non-virtual
            // web-client user are queued.
            if (!GlobalSettings.ServerSettings["SelraNia.Server"].AsBool("AddUpdatesToWebUsers", true))
            {
                User eventUser = eventPrincipal as User;
                if (eventUser.UserClient != ClientType.Web || eventUser.IsVirtual)
                    return;
            }

            string message = PollingLogic.FormatQueueLogMessage(true, recipient.EntityID, eventPrincipal.EntityID, entityID, entityType, eventType);
            ServerDebug.Log(DebugFlags.PollerQueue, message);

            try
            {
                // A failure is logged for this entry alone, so the delegate loop goes on with the
                // remaining recipients.
                PollingCommands.AddEntry(recipient.EntityID, eventPrincipal.EntityID, entityID, entityType, eventType);
            }
            catch (Exception e)
            {
                Log.GetLog().Error(String.Format(Resources.FailureSavingPollingEntry, entityID), e);
            }
        }
    }
}
