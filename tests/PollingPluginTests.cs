/*
 * xUnit tests that send events to PollingPlugin through Distribute and check the entries left in
 * the static PollingCommands list. xUnit builds a new instance for each test, so the constructor
 * resets the shared statics and registers user 1 with delegates 2 (web user), 3 (system user) and
 * 4 (group), plus document 10. The tests cover which principals get entries, hiding from
 * delegates, the AddUpdatesToWebUsers setting, and the errors logged for bad input. Because the
 * state is static, the tests depend on xUnit running one class's tests one after another.
 */
using System;
using System.IO;
using System.Linq;
using SelraNia.Common.Config;
using SelraNia.Common.Core;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Plugins.Distribution;
using SelraNia.Plugins.Polling;
using SelraNia.Server.Data;
using Xunit;
using static SelraNia.Common.Types.DocRightsEnum;
using static SelraNia.Plugins.Distribution.DistributionEventTypeEnum;

public class PollingPluginTests
{
    PollingPlugin plugin = new();
    /// <summary>
    /// Console.Error is redirected here, so a test can tell whether the plug-in logged anything.
    /// </summary>
    StringWriter errors = new();
    User user = new() { EntityID = 1 };
    Doc doc = new();

    public PollingPluginTests()
    {
        PollingCommands.Entries.Clear();
        // Clearing the settings stops a test's AddUpdatesToWebUsers value from carrying over. Each
        // setting then falls back to its default.
        GlobalSettings.ServerSettings["SelraNia.Server"].Clear();
        Console.SetError(errors);
        user.Delegates.Add(new User { EntityID = 2 });
        user.Delegates.Add(new User { EntityID = 3, UserType = UserTypesEnum.SystemUser });
        user.Delegates.Add(new Principal { EntityID = 4, PrincipalType = PrincipalTypeEnum.Group });
        // Writing by key replaces the previous test's user and document, so their delegates,
        // rights and flags start fresh.
        PrincipalCache.Principals[1] = user;
        DocCache.Docs[10] = doc;
        plugin.LoadPlugin();
    }

    string Raise(DistributionEventTypeEnum eventType, DistributionEntityTypeEnum entityType = DistributionEntityTypeEnum.Document, long docID = 10, long userID = 1)
    {
        plugin.Distribute(new DistributionEventArgs { PrincipalID = userID, EntityID = docID, EntityType = entityType, EventType = eventType });
        // The result lists every entry as principal:eventPrincipal:eventType. For example,
        // "2:1:DocumentAdded" is delegate 2 queued for user 1's event.
        return string.Join(" ", PollingCommands.Entries.Select(e => $"{e.PrincipalID}:{e.EventPrincipalID}:{e.EventType}"));
    }

    [Fact]
    public void QueuesUserAndWebUserDelegates() => Assert.Equal("1:1:DocumentAdded 2:1:DocumentAdded", Raise(DocumentAdded));

    [Fact]
    public void IgnoresNonDocumentEvents() => Assert.Equal("", Raise(DocumentAdded, DistributionEntityTypeEnum.Folder));

    /// <summary>
    /// Row two expects delegate 2 to receive DocumentArchived in place of DocumentUncompleted. Rows
    /// three and four show that DistributeReader hides the event from the delegate, while Author
    /// does not.
    /// </summary>
    [Theory]
    [InlineData(Author, true, false, DocumentAdded, "1:1:DocumentAdded")]
    [InlineData(Distributor, false, true, DocumentUncompleted, "1:1:DocumentUncompleted 2:1:DocumentArchived")]
    [InlineData(DistributeReader, false, true, DocumentChanged, "1:1:DocumentChanged")]
    [InlineData(Author, false, true, DocumentChanged, "1:1:DocumentChanged 2:1:DocumentChanged")]
    public void HidesFromDelegatesByOwnRight(DocRightsEnum right, bool hide, bool hideRecipients, DistributionEventTypeEnum eventType, string queued)
    {
        doc.Rights[1] = new DocRight { AccessRight = right };
        doc.HideFromDelegates = hide;
        doc.HideFromRecipientsDelegates = hideRecipients;
        Assert.Equal(queued, Raise(eventType));
        // Error output is expected only for the DistributeReader row.
        Assert.Equal(right == DistributeReader, errors.ToString() != "");
    }

    /// <summary>
    /// With the setting off, a desktop or virtual user produces no entries at all, not even for
    /// user 1.
    /// </summary>
    [Theory]
    [InlineData(ClientType.Web, false, "1:1:DocumentAdded 2:1:DocumentAdded")]
    [InlineData(ClientType.Desktop, false, "")]
    [InlineData(ClientType.Web, true, "")]
    public void AddUpdatesToWebUsersOff(ClientType client, bool isVirtual, string queued)
    {
        GlobalSettings.ServerSettings["SelraNia.Server"]["AddUpdatesToWebUsers"] = "false";
        user.UserClient = client;
        user.IsVirtual = isVirtual;
        Assert.Equal(queued, Raise(DocumentAdded));
    }

    /// <summary>
    /// Assert.Throws needs exactly ArgumentException; a subclass such as ArgumentNullException
    /// would fail the test.
    /// </summary>
    [Fact]
    public void NullEventThrows() => Assert.Throws<ArgumentException>(() => plugin.Distribute(null));

    /// <summary>
    /// Id 99 is never cached, so the lookup throws. The test expects the plug-in to log the ids and
    /// queue nothing.
    /// </summary>
    [Theory]
    [InlineData(99, 1)]
    [InlineData(10, 99)]
    public void UnknownDocumentOrUserIsLogged(long docID, long userID)
    {
        Assert.Equal("", Raise(DocumentAdded, docID: docID, userID: userID));
        Assert.Contains($"principal {userID} for document {docID}", errors.ToString());
    }
}
