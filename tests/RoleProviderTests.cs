/*
 * Tests DMRoleProvider against the same database as the membership tests, both through the Roles
 * facade and directly. Users come from MembershipProviderTests.CreateUser and roles get unique
 * names from NewName, so each test works on its own rows. RoleId reads a role's id straight from
 * tbl_roles, and the last test counts rows in tbl_hist_usersInRoles to check the removals that
 * were recorded. The constructor signs in admin, the name looked for in those history rows.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Security;
using ValdaNor.Utils.Database;
using Xunit;

public class RoleProviderTests
{
    public RoleProviderTests()
    {
        // The current user is admin, which the history count in the last test matches on UserHist.
        AspNet.Get("Test.aspx", user: "admin");
    }

    static DMRoleProvider Provider
    {
        get { return (DMRoleProvider)Roles.Provider; }
    }

    public static int RoleId(string roleName)
    {
        // Parameterised query on the CustomConnectionString connection; it returns the RoleID of
        // the row with that name.
        return new MSSQLHelper("CustomConnectionString").ExecuteScalar<int>("SELECT RoleID FROM tbl_roles WHERE RoleName = @RoleName", new SqlParameter("@RoleName", roleName));
    }

    static string NewUser(out string logon)
    {
        logon = MembershipProviderTests.NewName("ru");
        // Returns the new user's id as a string, the form given to AddUsersToRoles and
        // IsUserInRole here, while the logon comes out separately for the calls made by name.
        return MembershipProviderTests.CreateUser(logon).ProviderUserKey.ToString();
    }

    [Fact]
    public void CreateRoleAddsARoleThatExistsAndIsCounted()
    {
        string role = MembershipProviderTests.NewName("r");
        // The count is taken first, since the shared database holds roles from other tests.
        int before = Provider.RolesAmount;

        Roles.CreateRole(role);

        Assert.True(Roles.RoleExists(role));
        Assert.False(Roles.RoleExists(MembershipProviderTests.NewName("none")));
        Assert.Equal(before + 1, Provider.RolesAmount);
        Assert.Contains(role, Roles.GetAllRoles());
    }

    [Fact]
    public void UpdateRoleRenamesTheRole()
    {
        string role = MembershipProviderTests.NewName("r"), renamed = MembershipProviderTests.NewName("n");
        Roles.CreateRole(role);

        // UpdateRole takes the role's id as a string, followed by the new name.
        Provider.UpdateRole(RoleId(role).ToString(), renamed);

        Assert.False(Roles.RoleExists(role));
        Assert.True(Roles.RoleExists(renamed));
    }

    [Fact]
    public void DeleteRoleRemovesTheRole()
    {
        string role = MembershipProviderTests.NewName("r");
        Roles.CreateRole(role);

        Assert.True(Roles.DeleteRole(role, false));

        Assert.False(Roles.RoleExists(role));
        Assert.DoesNotContain(role, Roles.GetAllRoles());
    }

    [Fact]
    public void AddUsersToRolesPutsTheUsersInEveryRole()
    {
        string first = MembershipProviderTests.NewName("r"), second = MembershipProviderTests.NewName("r"), other = MembershipProviderTests.NewName("r");
        Roles.CreateRole(first);
        Roles.CreateRole(second);
        Roles.CreateRole(other);
        string anaLogon, rui;
        string ana = NewUser(out anaLogon);
        string ruiId = NewUser(out rui);

        // Users are passed as id strings and roles as names, and each user goes into each role,
        // making four pairs.
        Provider.AddUsersToRoles(new[] { ana, ruiId }, new[] { first, second });

        Assert.True(Provider.IsUserInRole(ana, first));
        Assert.True(Provider.IsUserInRole(ruiId, second));
        Assert.False(Provider.IsUserInRole(ana, other));
        // GetRolesForUser takes the logon, and the expected names are sorted.
        Assert.Equal(new[] { first, second }.OrderBy(r => r), Provider.GetRolesForUser(anaLogon));
        Assert.Equal(new[] { anaLogon, rui }.OrderBy(u => u), Provider.GetUsersInRole(first));
        Assert.Empty(Provider.GetUsersInRole(other));
        // rui.Substring(2) drops the "ru" prefix, so the search text is part of the logon and
        // still matches only that user.
        Assert.Equal(new[] { rui }, Provider.FindUsersInRole(second, rui.Substring(2)));
        Assert.Empty(Provider.FindUsersInRole(other, rui));
    }

    [Fact]
    public void RemoveUsersFromRolesRemovesEveryGivenUserAndRefusesAnUnknownRole()
    {
        string kept = MembershipProviderTests.NewName("r"), removed = MembershipProviderTests.NewName("r"), ruisOwn = MembershipProviderTests.NewName("r");
        Roles.CreateRole(kept);
        Roles.CreateRole(removed);
        Roles.CreateRole(ruisOwn);
        string anaLogon, rui;
        string ana = NewUser(out anaLogon);
        string ruiId = NewUser(out rui);
        Roles.AddUsersToRoles(new[] { ana, ruiId }, new[] { kept, removed });
        Roles.AddUsersToRoles(new[] { ruiId }, new[] { ruisOwn });
        // The unknown role makes the whole call fail with a plain Exception, and the next
        // assertion shows that ana was not taken out of removed either.
        Exception unknown = Assert.Throws<Exception>(() => Roles.RemoveUsersFromRoles(new[] { ana }, new[] { removed, MembershipProviderTests.NewName("none") }));
        Assert.Equal("Role name not found.", unknown.Message);
        Assert.True(Provider.IsUserInRole(ana, removed));

        // Two users by two roles, but only three memberships exist, since ana was never in
        // ruisOwn.
        Roles.RemoveUsersFromRoles(new[] { ana, ruiId }, new[] { removed, ruisOwn });

        Assert.Equal(new[] { kept }, Provider.GetRolesForUser(anaLogon));
        Assert.Equal(new[] { kept }, Provider.GetRolesForUser(rui));
        Assert.Empty(Provider.GetUsersInRole(removed));
        // Three Delete rows by admin: ana from removed, and rui from removed and from ruisOwn; the
        // failed call above recorded none.
        Assert.Equal(3, new MSSQLHelper("CustomConnectionString").ExecuteScalar<int>(
            "SELECT CAST(COUNT(*) AS int) FROM tbl_hist_usersInRoles WHERE ActionHist = 'Delete' AND UserHist = 'admin' AND UserID IN (@Ana, @Rui)",
            new SqlParameter("@Ana", int.Parse(ana)), new SqlParameter("@Rui", int.Parse(ruiId))));
    }
}
