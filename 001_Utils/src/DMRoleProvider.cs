using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Security;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Data.SqlClient;
using System.Data;
using ValdaNor.Utils.Database;
using System.Xml;
using System.Web;
using System.Data.Common;
using System.Web.Configuration;
using System.Web.Hosting;
using ValdaNor.Utils;

/// <summary>
/// Belbetro.Prod Role Provider
/// </summary>
public class DMRoleProvider : RoleProvider
{

    #region Members

    /// <summary>
    /// Object MSSQLHelper from CUM
    /// </summary>
    private MSSQLHelper cumHelper = new MSSQLHelper("CustomConnectionString");

    /// <summary>
    /// Contain the name of the provider
    /// </summary>
    private string _name;

    /// <summary>
    /// Application name
    /// </summary>
    private string _applicationName;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="DMRoleProvider"/> class.
    /// </summary>
    public DMRoleProvider()
    {
        NameValueCollection appSettings = WebConfigurationManager.AppSettings;
        // An empty or missing "applicationName" app setting falls back to the virtual path, for
        // example "/hr"; Initialize can override this value later.
        if (string.IsNullOrEmpty(appSettings["applicationName"]))
        {
            _applicationName = HostingEnvironment.ApplicationVirtualPath;
        }
        else
        {
            _applicationName = appSettings["applicationName"];
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the roles amount.
    /// </summary>
    /// <value>
    /// The roles amount.
    /// </value>
    public int RolesAmount
    {
        get
        {
            string q;
            int rolesAmount = 0;
            q = "SELECT COUNT(*) FROM tbl_roles";
            try
            {
                // This counts every row in tbl_roles, without filtering by ApplicationName.
                rolesAmount = cumHelper.ExecuteScalar<int>(q);
            }
            catch (SqlException ex)
            {
                throw ex;
            }
            return (rolesAmount);
        }
    }

    /// <summary>
    /// Gets or sets the name of the application to store and retrieve role information for.
    /// </summary>
    /// <returns>
    /// The name of the application to store and retrieve role information for.
    /// </returns>
    public override string ApplicationName
    {
        get
        { return _applicationName; }
        set
        { _applicationName = value; }
    }

    #endregion

    #region Methods
    /// <summary>
    /// Updates the role.
    /// </summary>
    /// <param name="idRole">The role ID.</param>
    /// <param name="newroleName">New name of the role.</param>
    public void UpdateRole(string idRole, string newroleName)
    {
        SqlParameter[] argsParam;
        string q;

        q = "UPDATE tbl_roles SET RoleName = @newroleName WHERE RoleID = @RoleID";

        argsParam = new SqlParameter[] { 
            new SqlParameter("@newroleName", SqlDbType.VarChar, 50),
            new SqlParameter("@RoleID", SqlDbType.Int)  
        };

        argsParam[0].Value = newroleName;
        // idRole is a string passed to an Int parameter, so it must hold an integer for the
        // conversion at execution to succeed.
        argsParam[1].Value = idRole;

        try
        {
            cumHelper.ExecuteNonQuery(q, CommandType.Text, argsParam);
        }
        catch (SqlException ex)
        {
            throw ex;
        }
    }
    /// <summary>
    /// Initializes the specified name.
    /// </summary>
    /// <param name="name">Simple name of the specified provider.</param>
    /// <param name="config">Collection of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
    public override void Initialize(string name, NameValueCollection config)
    {
        if (string.IsNullOrEmpty(name))
            name = "DMProvider";

        _name = name;

        // An empty description is replaced so the base provider always gets a readable
        // description.
        if (string.IsNullOrEmpty(config["description"]))
        {
            config.Remove("description");
            config.Add("description", "Custom SQL Role Provider");
        }

        // The config attribute takes precedence over the app setting read in the constructor.
        if (string.IsNullOrEmpty(config["applicationName"]))
        {
            _applicationName = HostingEnvironment.ApplicationVirtualPath;
        }
        else
        {
            _applicationName = config["applicationName"];
        }
        base.Initialize(name, config);
    }

    /// <summary>
    /// Adds users to role.
    /// </summary>
    /// <param name="usernames">The usernames.</param>
    /// <param name="roleNames">The role names.</param>
    public override void AddUsersToRoles(string[] usernames, string[] roleNames)
    {
        try
        {
            string sproc = "AssociateUsersRoles";
            XmlDataDocument xmlDoc = new XmlDataDocument();
            XmlDataDocument xmlDocDes = new XmlDataDocument();
            XmlElement root = xmlDoc.CreateElement("users");
            foreach (string username in usernames)
            {
                XmlElement node = xmlDoc.CreateElement("user");
                XmlElement name = xmlDoc.CreateElement("name");
                name.InnerText = username;
                node.AppendChild(name);
                root.AppendChild(node);
            }
            xmlDoc.AppendChild(root);
            // Role names are wrapped in "user" elements under a "roles" root, and the stored
            // procedure must read them in that shape.
            root = xmlDocDes.CreateElement("roles");
            foreach (string rolename in roleNames)
            {
                XmlElement node = xmlDocDes.CreateElement("user");
                XmlElement name = xmlDocDes.CreateElement("name");
                name.InnerText = rolename;
                node.AppendChild(name);
                root.AppendChild(node);
            }
            xmlDocDes.AppendChild(root);
            // Users go in @RoleName and roles in @Description, so the parameter names do not match
            // their contents; the stored procedure depends on this order.
            SqlParameter[] argsParam = new SqlParameter[] {
                new SqlParameter ("@RoleName", SqlDbType.Xml) { Value = xmlDoc.OuterXml },
                new SqlParameter ("@Description", SqlDbType.Xml) { Value = xmlDocDes.OuterXml }
            };
            //we execute the procedure
            cumHelper.ExecuteNonQuery(sproc, CommandType.StoredProcedure, argsParam);
        }
        catch (SqlException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Creates the role.
    /// </summary>
    /// <param name="roleName">Role name.</param>
    public override void CreateRole(string roleName)
    {
        try
        {
            string sproc = "iRole";
            SqlParameter[] argsParam = new SqlParameter[] { 
                    new SqlParameter("@RoleName", SqlDbType.VarChar, 50) { Value = roleName },
                    new SqlParameter("@Description", SqlDbType.VarChar, 50) { Value = roleName }
            };

            cumHelper.ExecuteNonQuery(sproc, CommandType.StoredProcedure, argsParam);
        }
        catch (SqlException e)
        {
            throw e;
        }
    }
    /// <summary>
    /// Deletes the role.
    /// </summary>
    /// <param name="roleName">Name of the role.</param>
    /// <param name="throwOnPopulatedRole">true if an exception should be thrown if any user is a member of the role; otherwise, false. </param>
    /// <returns>
    /// true if the role was successfully deleted; otherwise, false.
    /// </returns>
    public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
    {
        try
        {
            string sproc = "dRole";
            if (throwOnPopulatedRole && GetUsersInRole(roleName).Length > 0)
            {
                throw new ProviderException("Cannot delete a populated role.");
            }
            SqlParameter[] argsParam = { new SqlParameter("@RoleName", SqlDbType.VarChar, 50) { Value = roleName } };
            cumHelper.ExecuteNonQuery(sproc, CommandType.StoredProcedure, argsParam);
            // This returns true whenever the procedure does not throw.
            return (true);

        }
        catch (SqlException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Finds the users in role.
    /// </summary>
    /// <param name="roleName">The role name.</param>
    /// <param name="usernameToMatch">Text for searching</param>
    /// <returns></returns>
    public override string[] FindUsersInRole(string roleName, string usernameToMatch)
    {
        
        string sproc = "sGetUsersInRole";
        DbDataReader rs = null;
        List<string> temp = new List<string>();

        try
        {
            // The role name goes in @UserName, as in GetUsersInRole, and the logons are those that
            // contain usernameToMatch; a null userLogon value makes GetString throw.
            rs = cumHelper.ExecuteReader(sproc, CommandType.StoredProcedure,
                new SqlParameter("@UserName", SqlDbType.VarChar, 50) { Value = roleName },
                new SqlParameter("@UsernameToMatch", SqlDbType.VarChar, 100) { Value = usernameToMatch });

            while (rs.Read())
            {
                int index;

                index = rs.GetOrdinal("userLogon");
                temp.Add(rs.GetString(index));
            }
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            if (rs != null) rs.Close();
        }


        return temp.ToArray();
    }

    /// <summary>
    /// Gets the list of roles available.
    /// </summary>
    /// <returns>A string array containing the names of all the roles stored in the data source for the configured <see cref="P:System.Web.Security.RoleProvider.ApplicationName"/>.</returns>
    public override string[] GetAllRoles()
    {
        DbDataReader rs = null;
        List<string> roles;
        

        try
        {
            roles = new List<string>();
            string sproc = "sGetAllRoles";
            rs = cumHelper.ExecuteReader(sproc,CommandType.StoredProcedure);
            while (rs.Read())
            {


                    int roleNameIndex;

                    roleNameIndex = rs.GetOrdinal("RoleName");

                    if (!rs.IsDBNull(roleNameIndex))
                    {
                        roles.Add(rs.GetString(roleNameIndex));
                    }
            }
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            if (rs != null) rs.Close();
        }

        return roles.ToArray();
    }

    /// <summary>
    /// Gets the roles for user.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <returns></returns>
    public override string[] GetRolesForUser(string username)
    {
        DbDataReader rs = null;
        List<string> roles;
        UserInformation userInfo;
        string q;
        SqlParameter[] argsParam;

        try
        {
            roles = new List<string>();
            userInfo = new UserInformation();
            q = "[security].[sGetUser]";

            // @AppName comes from the "AppName" app setting, which is separate from the
            // "applicationName" setting used for ApplicationName.
            argsParam = new SqlParameter[] { new SqlParameter("@UserLogon", SqlDbType.NVarChar, 100) { Value = username }, 
                new SqlParameter("@AppName", SqlDbType.NVarChar, 20) { Value = WebConfigurationManager.AppSettings["AppName"] }
            };
            rs = cumHelper.ExecuteReader(q, CommandType.StoredProcedure, argsParam);
            // When no user row is found, UserId keeps the default from UserInformation and the
            // role query still runs with it.
            if (rs.Read())
            {
                userInfo.UserCompany = (int)rs["CompanyID"];
                userInfo.UserId = (int)rs["UserID"];
                userInfo.UserName = username;
            }
            rs.Close();
            q = "[security].[sRolesUser]";
            // argsParam is replaced inline by the single @UserID parameter for the role lookup.
            rs = cumHelper.ExecuteReader(q, CommandType.StoredProcedure, argsParam = new SqlParameter[] { new SqlParameter("@UserID", SqlDbType.Int) { Value = userInfo.UserId } });
            while (rs.Read())
            {
                int roleNameIndex;

                roleNameIndex = rs.GetOrdinal("RoleName");

                if (!rs.IsDBNull(roleNameIndex))
                {
                    roles.Add(rs.GetString(roleNameIndex));
                }
            }
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            if (rs != null) rs.Close();

        }

        return roles.ToArray();
    }

    /// <summary>
    /// Gets the users in role.
    /// </summary>
    /// <param name="roleName">Name of the role.</param>
    /// <returns></returns>
    public override string[] GetUsersInRole(string roleName)
    {
        DbDataReader rs = null;
        List<string> user;
        string q;

        try
        {
            user = new List<string>();
            q = "sGetUsersInRole";
            // The role name is passed in a parameter named @UserName; null UserLogon values are
            // skipped.
            rs = cumHelper.ExecuteReader(q, CommandType.StoredProcedure, new SqlParameter("@UserName", SqlDbType.VarChar, 50) { Value = roleName });
            while (rs.Read())
            {
                int UserNameIndex;

                UserNameIndex = rs.GetOrdinal("UserLogon");

                if (!rs.IsDBNull(UserNameIndex))
                {
                    user.Add(rs.GetString(UserNameIndex));
                }
            }
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            if (rs != null) rs.Close();
        }


        return user.ToArray();
    }

    /// <summary>
    /// Determines if a user is in a role.
    /// </summary>
    /// <param name="userName">Username.</param>
    /// <param name="roleName">Role name.</param>
    /// <returns>
    ///  <c>true</c> if user in role; otherwise, <c>false</c>.
    /// </returns>
    public override bool IsUserInRole(string userName, string roleName)
    {
        var isUserInRole = false;

        try
        {
            string sproc = "sCountRolesOfTheUser";
            SqlParameter[] argsParam;
            int isUser;

            argsParam = new SqlParameter[] { 
                                new SqlParameter("@UserID", SqlDbType.NVarChar, 50){ Value = userName },
                                new SqlParameter("@RoleName", SqlDbType.NVarChar, 50){ Value = roleName }
                };
            // Only an exact count of 1 means membership; any other count, including duplicates,
            // reads as false.
            isUser = cumHelper.ExecuteScalar<int>(sproc, CommandType.StoredProcedure, argsParam);
            isUserInRole = (isUser == 1) ? true : false;
        }
        catch (Exception e)
        {
            throw e;
        }

        return isUserInRole;
    }

    /// <summary>
    /// Removes the users from roles.
    /// </summary>
    /// <param name="usernames">The usernames.</param>
    /// <param name="roleNames">The role names.</param>
    public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
    {
        string sproc;
        // OKRoleNames starts with one slot so the first match fills it and later matches grow the
        // array by one; the same role name can appear more than once when several users hold it.
        string[] OKRoleNames = new string[1];
        bool first = true;


        // Every role name must exist before any user is checked; one unknown name throws a plain
        // Exception rather than a provider exception.
        foreach (string Rn in roleNames)
        {
            if (!RoleExists(Rn))
                throw (new System.Exception("Role name not found."));
        }


        foreach (string Us in usernames)
        {
            foreach (string Rn in roleNames)
            {
                if (IsUserInRole(Us, Rn))
                {
                    if (first)
                    {
                        OKRoleNames[0] = Rn;
                        first = false;
                    }
                    else
                    {
                        Array.Resize(ref OKRoleNames, OKRoleNames.Length + 1);
                        OKRoleNames[OKRoleNames.Length - 1] = Rn;
                    }
                }
            }
        }

        // Only roles found by IsUserInRole for at least one user reach the audit and delete loop;
        // when none match, OKRoleNames keeps its single null slot and the whole block is skipped.
        if (OKRoleNames[0] != null)
        {

            SqlConnection connect = null;
            SqlCommand command = null, command2 = null, command3 = null, command4 = null;
            SqlTransaction trans = null;
            int UTRID = -1;
            int roleID = -1;

            try
            {
                connect = new SqlConnection();
                connect.ConnectionString = WebConfigurationManager.ConnectionStrings["CustomConnectionString"].ConnectionString;
                connect.Open();
                String strCmd = "SELECT RoleID FROM tbl_roles WHERE roleName = @roleName";
                command2 = new SqlCommand(strCmd, connect);
                String str_cmd2 = "SELECT UTRID FROM tbl_usersInRoles WHERE UserID = @UserID and RoleID = @RoleID";
                command3 = new SqlCommand(str_cmd2, connect);
                sproc = "DELETE FROM tbl_usersInRoles WHERE UserID = @UserID AND RoleID = @RoleID";
                command = new SqlCommand(sproc, connect);
                SqlParameter prm1 = command2.Parameters.Add("@RoleName", SqlDbType.VarChar, 50);
                SqlParameter prm2 = command.Parameters.Add("@UserID", SqlDbType.Int);
                SqlParameter prm3 = command.Parameters.Add("@RoleID", SqlDbType.Int);
                command4 = new SqlCommand("ins_hist_usersInRoles", connect);
                command4.CommandType = CommandType.StoredProcedure;
                // All four commands share one transaction, so the history rows and the deletes
                // commit together or not at all.
                trans = connect.BeginTransaction();
                command.Transaction = trans;
                command2.Transaction = trans;
                command3.Transaction = trans;
                command4.Transaction = trans;
                for (int idx = 0; idx < usernames.Length; idx++)
                {
                    string uName = usernames[idx];
                    foreach (string rName in OKRoleNames)
                    {
                        prm1.Value = rName;
                        // The cast assumes the role name matches a row; when no row matches,
                        // ExecuteScalar returns null and the cast throws a NullReferenceException,
                        // which the SqlException handler below does not catch, so no rollback call
                        // is made here.
                        roleID = (int)command2.ExecuteScalar();
                        command3.Parameters.Clear();
                        command3.Parameters.AddWithValue("@UserID", uName);
                        command3.Parameters.AddWithValue("@RoleID", roleID);
                        // When no membership row exists (the user does not hold this role, or
                        // it was removed earlier in this loop) the pair is skipped; the history
                        // entry needs this UTRID, so it must be read before the row is deleted.
                        object membership = command3.ExecuteScalar();
                        if (membership == null)
                        {
                            continue;
                        }
                        UTRID = int.Parse(membership.ToString());
                        command4.Parameters.Clear();
                        command4.Parameters.AddWithValue("@UTRID", UTRID);
                        // The audit user comes from the current HTTP request, so this path needs a
                        // live HttpContext with an authenticated user.
                        command4.Parameters.AddWithValue("@UserHist", HttpContext.Current.User.Identity.Name);
                        // The date is sent as a short date string in the server's current culture,
                        // without a time part.
                        command4.Parameters.AddWithValue("@DateHist", DateTime.Today.ToShortDateString());
                        command4.Parameters.AddWithValue("@ActionHist", "Delete");
                        // The history entry is written before the delete so it still refers to an
                        // existing membership row.
                        command4.ExecuteNonQuery();
                        prm2.Value = uName;
                        prm3.Value = roleID;
                        command.ExecuteNonQuery();
                    }
                }
                trans.Commit();
            }
            catch (SqlException e)
            {
                try
                {
                    // Rollback failures are swallowed so the original SqlException is the one
                    // rethrown.
                    trans.Rollback();
                }
                catch
                {
                }
                throw e;
            }
            finally
            {
                // Only command and the connection are cleaned up here; closing the connection ends
                // any open transaction.
                if (command != null) command.Dispose();
                if (connect != null) connect.Close();
            }
        }

        try
        {
            // The stored procedure runs last, after the checks and the audited delete above, so
            // an unknown role throws before anything is removed and each removal is in the history.
            sproc = "DisAssociateUsersRoles";
            XmlDataDocument xmlDoc = new XmlDataDocument();
            XmlDataDocument xmlDocDes = new XmlDataDocument();
            XmlElement root = xmlDoc.CreateElement("users");
            foreach (string username in usernames)
            {
                XmlElement node = xmlDoc.CreateElement("user");
                XmlElement name = xmlDoc.CreateElement("name");
                name.InnerText = username;
                node.AppendChild(name);
                root.AppendChild(node);
            }
            xmlDoc.AppendChild(root);
            root = xmlDocDes.CreateElement("roles");
            foreach (string rolename in roleNames)
            {
                XmlElement node = xmlDocDes.CreateElement("user");
                XmlElement name = xmlDocDes.CreateElement("name");
                name.InnerText = rolename;
                node.AppendChild(name);
                root.AppendChild(node);
            }
            xmlDocDes.AppendChild(root);


            SqlParameter[] argsParam = new SqlParameter[] {
                new SqlParameter ("@RoleName", SqlDbType.Xml) { Value = xmlDoc.OuterXml },
                new SqlParameter ("@Description", SqlDbType.Xml) { Value = xmlDocDes.OuterXml }
            };
            //we execute the procedure
            cumHelper.ExecuteNonQuery(sproc, CommandType.StoredProcedure, argsParam);
        }
        catch (SqlException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Determines if a role exists.
    /// </summary>
    /// <param name="roleName">Name of the role.</param>
    /// <returns>
    ///   <c>true</c> if role exists; otherwise, <c>false</c>.
    /// </returns>
    public override bool RoleExists(string roleName)
    {
        try
        {
            string sproc = "sCountRole";
            SqlParameter[] argsParam;
            int isRoleExists;

            argsParam = new SqlParameter[] { new SqlParameter("@RoleName", SqlDbType.VarChar, 50) { Value = roleName } };
            isRoleExists = cumHelper.ExecuteScalar<int>(sproc, CommandType.StoredProcedure, argsParam);

            // Any count above zero counts as existing, so duplicate role rows still pass.
            return isRoleExists > 0;

        }
        catch (SqlException e)
        {
            throw e;
        }
    }

    #endregion

}
