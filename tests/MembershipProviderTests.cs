/*
 * Tests DMMembershipProvider against the database, both through the Membership facade and
 * directly. The constructor makes a context current with admin signed in. Each test creates its
 * own users with names from NewName, so names do not clash with rows left by earlier tests or
 * runs, and counts are checked relative to a value taken first. CreateUser and NewName are also
 * used by RoleProviderTests.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Security;
using System.Xml;
using Xunit;

public class MembershipProviderTests
{
    public MembershipProviderTests()
    {
        // Runs before each test and gives a current context whose user is admin.
        AspNet.Get("Test.aspx", user: "admin");
    }

    static DMMembershipProvider Provider
    {
        // The configured default provider, cast so its own methods beyond MembershipProvider can
        // be called.
        get { return (DMMembershipProvider)Membership.Provider; }
    }

    public static string NewName(string prefix)
    {
        // The prefix plus the first 10 hex digits of a new GUID; for example, "c" gives an
        // 11-character name such as c3f9a01b2c4.
        return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
    }

    /// <summary>A user of the HybridUploader app, in the given roles, with the password "secret".</summary>
    public static MembershipUser CreateUser(string logon, string email = null, params string[] roles)
    {
        XmlDocument roleInformation = new XmlDocument();
        // One role element per role; with no roles the XML is just the roleInformation element
        // holding app HybridUploader.
        roleInformation.LoadXml("<roleInformation><app>HybridUploader</app>" + string.Concat(roles.Select(r => "<role>" + r + "</role>")) + "</roleInformation>");
        MembershipCreateStatus status;
        // The company is 9, which GetUser and ReturnCompanyID report back; the e-mail defaults to
        // the logon plus @Example.com.
        return Provider.CreateUser(roleInformation, "secret", logon, 9, "Ana", true, "Lima", email ?? logon + "@Example.com", "ana.png", out status);
    }

    [Fact]
    public void CreateUserStoresTheUserAndTellsATakenLogonOrEmail()
    {
        string logon = NewName("c");
        MembershipCreateStatus status = MembershipCreateStatus.Success;

        MembershipUser user = CreateUser(logon);

        Assert.Equal(logon, user.UserName);
        // The e-mail comes back lower-cased.
        Assert.Equal(logon.ToLower() + "@example.com", user.Email);
        Assert.Equal("DMMembershipProvider", user.ProviderName);
        // A taken logon throws SqlException, yet status is still set to DuplicateUserName, as the
        // next assertion shows.
        Assert.Throws<SqlException>(() => Provider.CreateUser(new XmlDocument(), "x", logon, 9, "A", true, "B", NewName("e") + "@example.com", "", out status));
        Assert.Equal(MembershipCreateStatus.DuplicateUserName, status);
        // The same holds for a taken e-mail under a fresh logon; this e-mail differs from the
        // stored one only in case.
        Assert.Throws<SqlException>(() => Provider.CreateUser(new XmlDocument(), "x", NewName("c"), 9, "A", true, "B", logon + "@example.com", "", out status));
        Assert.Equal(MembershipCreateStatus.DuplicateEmail, status);
    }

    [Fact]
    public void ValidateUserAcceptsOnlyTheRightPassword()
    {
        string logon = NewName("v");
        CreateUser(logon);

        Assert.True(Membership.ValidateUser(logon, "secret"));
        Assert.False(Membership.ValidateUser(logon, "wrong"));
    }

    [Fact]
    public void ChangePasswordReplacesThePassword()
    {
        string logon = NewName("p");
        CreateUser(logon);

        Assert.True(Provider.ChangePassword(logon, "secret", "better"));

        Assert.True(Provider.ValidateUser(logon, "better"));
        Assert.False(Provider.ValidateUser(logon, "secret"));
    }

    [Fact]
    public void GetUserByLogonGivesCompanyIdAndRoleInTheApp()
    {
        string role = NewName("r");
        Roles.CreateRole(role);
        string logon = NewName("g");
        // ProviderUserKey holds the user's id as an int.
        int userId = (int)CreateUser(logon, null, role).ProviderUserKey;

        UserInformation information = Provider.GetUser(logon);
        UserInformation unknown = Provider.GetUser(NewName("nobody"));

        Assert.Equal(9, information.UserCompany);
        Assert.Equal(userId, information.UserId);
        Assert.Equal(logon, information.UserName);
        // RoleId is the id of the user's role in the app, read straight from tbl_roles.
        Assert.Equal(RoleProviderTests.RoleId(role), information.RoleId);
        // An unknown logon yields an object with UserId set to int.MinValue rather than null.
        Assert.Equal(int.MinValue, unknown.UserId);
    }

    [Fact]
    public void GetUserGivesTheMembershipUserByLogonOrKeyAndNullWhenUnknown()
    {
        string logon = NewName("m");
        int userId = (int)CreateUser(logon).ProviderUserKey;

        MembershipUser byName = Membership.GetUser(logon, false);
        // The object overload given a logon string finds the user, and given the int id below it
        // finds the same user.
        MembershipUser byKey = Provider.GetUser((object)logon, false);

        Assert.Equal(userId, byName.ProviderUserKey);
        Assert.Equal(logon.ToLower() + "@example.com", byName.Email);
        Assert.Equal(userId, byKey.ProviderUserKey);
        Assert.Null(Membership.GetUser(NewName("nobody"), false));
        Assert.Equal(logon, Provider.GetUser((object)userId, false).UserName);
    }

    [Fact]
    public void GetAllUsersGivesEveryUserAndTheirCountAsUsersAmountDoes()
    {
        string logon = NewName("a");
        // Counts are compared before and after because the database keeps users from other tests;
        // this relies on test parallelisation being off.
        int before = Provider.UsersAmount();
        CreateUser(logon);
        int totalRecords;

        // The assertions below expect users.Count to equal totalRecords, so the collection holds
        // every user even with a page size of 10.
        MembershipUserCollection users = Membership.GetAllUsers(0, 10, out totalRecords);

        Assert.Equal(before + 1, Provider.UsersAmount());
        Assert.Equal(before + 1, totalRecords);
        Assert.Equal(totalRecords, users.Count);
        Assert.NotNull(users[logon]);
    }

    [Fact]
    public void ReturnCompanyIDGivesTheCompanyOfTheLogonAndPassword()
    {
        string logon = NewName("k");
        CreateUser(logon);

        Assert.Equal(9, Provider.ReturnCompanyID(logon, "secret"));
        // A wrong password is expected to surface as InvalidCastException rather than a returned
        // value.
        Assert.Throws<InvalidCastException>(() => Provider.ReturnCompanyID(logon, "wrong"));
    }

    [Fact]
    public void SelectUserGivesTheUserRecord()
    {
        string logon = NewName("s");
        int userId = (int)CreateUser(logon).ProviderUserKey;

        DataTable table = Provider.SelectUser(userId);

        // This assertion fixes both the column names and their order.
        Assert.Equal(new[] { "UserID", "UserLogon", "FirstName", "LastName", "UserEmail", "Active", "CompanyID", "SignatureFileName" },
            table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(typeof(bool), table.Columns["Active"].DataType);
        Assert.Equal(logon, Assert.Single(table.Rows.Cast<DataRow>())["UserLogon"]);
    }

    [Fact]
    public void UpdateUserStoresTheNewDetails()
    {
        string logon = NewName("u");
        int userId = (int)CreateUser(logon).ProviderUserKey;

        // The company changes from 9 to 10, which ReturnCompanyID shows below.
        Provider.UpdateUser(userId, logon, "Rita", "Sousa", "Rita." + logon + "@Example.com", true, 10, 1, "rita.png");

        Assert.Equal("rita." + logon.ToLower() + "@example.com", Provider.GetUser(logon, false).Email);
        Assert.Equal(10, Provider.ReturnCompanyID(logon, "secret"));
    }

    [Fact]
    public void DeleteUserRemovesTheUser()
    {
        string logon = NewName("d");
        int userId = (int)CreateUser(logon).ProviderUserKey;

        // DeleteUser is given the user's id as a string here, not the logon.
        Assert.True(Provider.DeleteUser(userId.ToString(), true));

        Assert.Null(Provider.GetUser(logon, false));
        Assert.False(Provider.ValidateUser(logon, "secret"));
    }

    [Fact]
    public void InitializeTakesTheNameApplicationNameAndADefaultDescription()
    {
        DMMembershipProvider provider = new DMMembershipProvider();

        // An empty name and description fall back to the provider's defaults, while
        // applicationName is taken as given.
        provider.Initialize("", new NameValueCollection { { "applicationName", "Reports" }, { "description", "" } });

        Assert.Equal("DMProvider", provider.Name);
        Assert.Equal("DM SQL Provider", provider.Description);
        Assert.Equal("Reports", provider.ApplicationName);
        // Initialising a separate instance leaves the configured provider's application name
        // unchanged.
        Assert.Equal("HybridUploader", Membership.Provider.ApplicationName);
    }
}
