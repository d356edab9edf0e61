using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Compilation;
using System.Xml;
using ValdaNor.Utils.Database;

/// <summary>
/// Membership provider that reads and writes users through database procedures and functions
/// reached via MSSQLHelper; members a standard membership store offers but this one lacks throw
/// instead of returning defaults.
/// </summary>
public class DMMembershipProvider : MembershipProvider
{
    private string _name;
	private string _pApplicationName;

    /// <summary>
    /// Gets or sets the name of the currently running application.
    /// </summary>
    /// <returns>
    /// The name of the application using the custom membership provider.
    /// </returns>
    public override string ApplicationName
    {
        get { return _pApplicationName; }
        set { _pApplicationName = value; }
    }

    /// <summary>
    /// Every database call in this provider goes through this one helper, built from the
    /// "CustomConnectionString" entry when the provider is created.
    /// </summary>
    MSSQLHelper cumHelper = new MSSQLHelper("CustomConnectionString");

    public DMMembershipProvider()
    {
        // The constructor runs before Initialize, so ApplicationName first comes from appSettings
        // and is then replaced by the provider's own configuration attribute in Initialize.
        NameValueCollection webConfig = WebConfigurationManager.AppSettings;
        
        //If an application name is not specified
        //then take the virtual path of the app.
        if (string.IsNullOrEmpty(webConfig["applicationName"]))
        {
            // An empty or missing setting falls back to the application's virtual path, for
            // example "/" at the site root.
            ApplicationName = HostingEnvironment.ApplicationVirtualPath;
        }
        else
        {
            ApplicationName = webConfig["applicationName"];
        }

    }

    /// <summary>
    /// Initializes the provider.
    /// </summary>
    /// <param name="name">The friendly name of the provider.</param>
    /// <param name="config">A collection of the name/value pairs
    /// representing the provider-specific attributes specified in the configuration.</param>
    /// <exception cref="T:System.ArgumentNullException">
    /// The name of the provider is null.
    /// </exception>
    /// <exception cref="T:System.ArgumentException">
    /// The name of the provider has a length of zero.
    /// </exception>
    /// <exception cref="T:System.InvalidOperationException">
    /// An attempt is made to call <see cref="M:System.Configuration.Provider.ProviderBase.Initialize(System.String,System.Collections.Specialized.NameValueCollection)"></see> on a provider after the provider
    /// has already been initialized.
    /// </exception>
    public override void Initialize(string name, NameValueCollection config)
    {
        // A null or empty name gets a default, so base.Initialize never sees a missing name and
        // its ArgumentNullException and ArgumentException cases cannot arise from here.
        if (String.IsNullOrEmpty(name))
            name = "DMProvider";

        // The name is kept so every MembershipUser this provider builds carries it as its provider
        // name.
        _name = name;

        if (String.IsNullOrEmpty(config["description"]))
        {
            // Remove before Add, because a NameValueCollection Add on an existing key appends a
            // second value instead of replacing the empty one.
            config.Remove("description");
            config.Add("description", "DM SQL Provider");
        }

        // The provider attribute wins over the appSettings value read in the constructor, and an
        // empty attribute resets the name to the virtual path.
        if (String.IsNullOrEmpty(config["applicationName"]))
        {
            ApplicationName = HostingEnvironment.ApplicationVirtualPath;
        }
        else
        {
            ApplicationName = config["applicationName"];
        }

        // Gets the default configuration & name
        base.Initialize(name, config);

    }

    /// <summary>
    /// Deletes a user from the membership data source.
    /// </summary>
    /// <param name="deleteAllRelatedData">true to delete data related to the user from the database; false to leave data related to the user in the database.</param>
    /// <param name="UserID">The id of the user to delete.</param>
    /// <returns>
    /// true if the user was successfully deleted; otherwise, false.
    /// </returns>
    public override bool DeleteUser(string UserID, bool deleteAllRelatedData)
    {

        // deleteAllRelatedData is not passed on; the procedure alone decides what is removed along
        // with the user.
        try
        {
            // Define Storedprocedure
            string SPNAME = "del_user";
            // Define Arguments

            SqlParameter[] arg = new SqlParameter[2]{

            new SqlParameter("@UserID",SqlDbType.Int)
            ,new SqlParameter("@UserHist",SqlDbType.NVarChar,100)
            	
            };

            // Define Values

            arg[0].Value = UserID;
            // The signed-in caller's name is recorded as the one who made the change, so this
            // needs a current HTTP request; outside one, HttpContext.Current is null and the call
            // throws.
            arg[1].Value = HttpContext.Current.User.Identity.Name;

            //Execute SP
            cumHelper.ExecuteNonQuery(SPNAME, CommandType.StoredProcedure, arg);
        }
        catch (SqlException ex)
        {
            // Any SqlException reaches the caller, so the method returns true whenever the
            // procedure ran without error, whether or not a row was deleted.
            throw ex;
        }

        // No row count is checked, so deleting an id that does not exist still reports true.
        return true;
    }

    /// <summary>
    /// Processes a request to update the password for a membership user.
    /// </summary>
    /// <param name="oldPassword">The current password for the specified user.</param>
    /// <param name="newPassword">The new password for the specified user.</param>
    /// <param name="username">The user to update the password for.</param>
    /// <returns>
    /// true if the password was updated successfully; otherwise, false.
    /// </returns>
    public override bool ChangePassword(string username, string oldPassword, string newPassword)
    {

        // Define Storedprocedure
        string SPNAME = "UpdateUserPassword";
        // Define Parameters

        SqlParameter[] arg = new SqlParameter[3]{

            new SqlParameter("@UserLogon",SqlDbType.VarChar,100)
            ,new SqlParameter("@oldPassword",SqlDbType.VarChar,100)
            ,new SqlParameter("@newPassword",SqlDbType.VarChar,100)
        };

        // Define Values

       arg[0].Value = username;
       // The old password goes to the procedure with the new one, so checking it is left to the
       // database.
       arg[1].Value = oldPassword;
       arg[2].Value = newPassword;

        try
        {
            // Execute SP

            cumHelper.ExecuteNonQuery(SPNAME, CommandType.StoredProcedure, arg);

        }
        catch (SqlException ex)
        {
            
            // A failed procedure surfaces as an exception rather than false, so callers see false
            // never and must catch errors instead.
            throw ex;
        }
        // True only means the call ran; whether the old password matched is decided in the
        // database and is not reported here.
        return true;
    }

    //
    // MembershipProvider.ValidateUser
    //

    /// <summary>
    /// Verifies that the specified user name and password exist in the data source.
    /// </summary>
    /// <param name="password">The password for the specified user.</param>
    /// <param name="username">The name of the user to validate.</param>
    /// <returns>
    /// true if the specified username and password are valid; otherwise, false.
    /// </returns>
    public override bool ValidateUser(string username, string password)
    {
        // The database checks access per application, using the "AppName" appSettings key rather
        // than ApplicationName; a missing key is sent as a null parameter.
        string FormAppName = WebConfigurationManager.AppSettings["AppName"];

        try
        {
            // A scalar function call sent as plain text, so the parameter names in the string must
            // match the SqlParameter names below.
            string SPNAME = "SELECT [security].CanAccess(@UserLogon, @UserPass, @AppName)";

            // Define Parameters

            SqlParameter[] arg = new SqlParameter[3]{

            new SqlParameter("@UserLogon",SqlDbType.VarChar,50)
            ,new SqlParameter("@UserPass",SqlDbType.VarChar,50)
            ,new SqlParameter("@AppName",SqlDbType.VarChar,50)

            };

            // Define Values

            arg[0].Value = username;
            arg[1].Value = password;
            arg[2].Value = FormAppName;

            // The function result is read as a short; a result of another type or a null makes the
            // generic conversion in the helper fail rather than return false.
            short access = cumHelper.ExecuteScalar<short>(SPNAME, CommandType.Text, arg);

            // Any positive value grants access; zero and negatives deny it.
            if (access > 0)
            {
                return true;
            }

            return false;
        }
        catch (SqlException ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Returns the company id of the user whose logon and password are given; the procedure
    /// receives the password as well as the logon.
    /// </summary>
    public int ReturnCompanyID(string username, string password)
    {
        try
        {
            // Define Storedprocedure
            string sqlquery = "sGetUserCompany";
            SqlParameter[] arg = new SqlParameter[2]{

                new SqlParameter("@UserLogon",SqlDbType.VarChar,100),
                new SqlParameter("@UserPass",SqlDbType.VarChar,100)
                };

            // Define Values

            arg[0].Value = username;
            arg[1].Value = password;

            // The scalar is converted to int, so the procedure must return an int-compatible first
            // column.
            return cumHelper.ExecuteScalar<int>(sqlquery, CommandType.StoredProcedure, arg);


        }
        catch (SqlException ex)
        {
            throw ex;
        }

    }

    //
    // MembershipProvider.GetAllUsers
    //

    /// <summary>
    /// Gets a collection of all the users in the data source in pages of data.
    /// </summary>
    /// <param name="pageIndex">The index of the page of results to return. <paramref name="pageIndex"></paramref> is zero-based.</param>
    /// <param name="pageSize">The size of the page of results to return.</param>
    /// <param name="totalRecords">The total number of matched users.</param>
    /// <returns>
    /// A <see cref="T:System.Web.Security.MembershipUserCollection"></see> collection that contains a page of <paramref name="pageSize"></paramref><see cref="T:System.Web.Security.MembershipUser"></see> objects beginning at the page specified by <paramref name="pageIndex"></paramref>.
    /// </returns>

    public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
    {

        MembershipUserCollection users = new MembershipUserCollection();

        // The same procedure as ReturnCompanyID, called here with no parameters to list users.
        string sqlQry = "sGetUserCompany";
        System.Data.Common.DbDataReader dr = null;
        // pageIndex and pageSize are ignored: every row is returned and totalRecords is the number
        // of rows read.
        totalRecords = 0;

        try
        {
            dr = cumHelper.ExecuteReader(sqlQry, System.Data.CommandType.StoredProcedure);

            while (dr.Read())
            {
                // Counting while reading makes totalRecords always equal the size of the returned
                // collection.
                totalRecords++;

                // Password question and comment are empty, every user is approved and not locked
                // out, and all five dates are the time of the read rather than stored values.
                MembershipUser info = new MembershipUser(_name
                , dr["UserLogon"].ToString()
                , dr["UserID"]
                , dr["UserEmail"].ToString()
                , ""
                , ""
                , true
                , false
                , DateTime.Now
                , DateTime.Now
                , DateTime.Now
                , DateTime.Now
                , DateTime.Now);

                users.Add(info);
            }

            // The reader is closed again in finally; closing a closed reader twice does no harm.
            dr.Close();


        }
        catch (SqlException ex)
        {
            throw ex;
        }
        finally
        {
            // The finally block also closes the reader when Read or MembershipUser construction
            // throws, so the connection is released on failure.
            if (dr != null) dr.Close();
        }
        return users;
    }

    /// <summary>
    /// Gets the company, id and role of a user for the configured application.
    /// </summary>
    /// <param name="username">The name of the user to get information for.</param>
    /// <returns>
    /// A <see cref="UserInformation"/> object populated with the specified user's information from the data source.
    /// </returns>
    public UserInformation GetUser(string username)
    {
        // The defaults stay in place when no row is found, so callers tell "user not found" by
        // UserId still being int.MinValue.
        UserInformation currentuserinfo = new UserInformation();
        string SPNAME = "[security].[sGetUser]";

        SqlParameter[] arg = new SqlParameter[2]{  
            new SqlParameter("@UserLogon",SqlDbType.NVarChar,100)
            ,new SqlParameter("@AppName",SqlDbType.NVarChar,20)
        
        };

        arg[0].Value = username;
        // The procedure filters by the "AppName" appSettings key, which the parameter limits to 20
        // characters.
        arg[1].Value = WebConfigurationManager.AppSettings["AppName"];

        // The finally block closes the reader even when a cast below throws.
        System.Data.Common.DbDataReader dr = cumHelper.ExecuteReader(SPNAME, CommandType.StoredProcedure, arg);

        try
        {
            if (dr.Read())
            {
                // Direct casts need the three columns to be non-null ints; a DBNull or another numeric
                // type throws InvalidCastException.
                currentuserinfo.UserCompany = (int)dr["CompanyID"];
                currentuserinfo.UserId = (int)dr["UserID"];
                // The name given by the caller is stored, not one read from the database.
                currentuserinfo.UserName = username;
                currentuserinfo.RoleId = (int)dr["RoleID"];
            }
        }
        finally
        {
            dr.Close();
        }

        return currentuserinfo;
    }

    /// <summary>
    /// Gets information from the data source for a user. Provides an option to update the last-activity date/time stamp for the user.
    /// </summary>
    /// <param name="userIsOnline">true to update the last-activity date/time stamp for the user; false to return user information without updating the last-activity date/time stamp for the user.</param>
    /// <param name="username">The name of the user to get information for.</param>
    /// <returns>
    /// A <see cref="T:System.Web.Security.MembershipUser"></see> object populated with the specified user's information from the data source.
    /// </returns>
    public override MembershipUser GetUser(string username, bool userIsOnline)
    {

       MembershipUser user=null;
       try
       {
            // A different procedure from the schema-qualified "[security].[sGetUser]" used by the
            // other GetUser overload.
            string SPNAME = "sGetUser";

            // The logon parameter holds 20 characters here while other calls allow 100, so longer
            // logons are cut to fit.
            SqlParameter[] arg = new SqlParameter[1]{

            new SqlParameter("@UserLogon",SqlDbType.NVarChar,20)
		
            };

           // Define Values

           arg[0].Value = username;
            System.Data.Common.DbDataReader dr = cumHelper.ExecuteReader(SPNAME, CommandType.StoredProcedure, arg);

            // Only the first row is used; when none is found, null is returned, as a membership
            // provider does for an unknown user.
            if (dr.Read())
            {
                // userIsOnline is ignored and no last-activity date is updated; every date is the
                // time of the read.
                user = new MembershipUser(_name
                      , dr["UserLogon"].ToString()
                      , dr["UserID"]
                      , dr["UserEmail"].ToString()
                      , ""
                      , ""
                      , true
                      , false
                      , DateTime.Now
                      , DateTime.Now
                      , DateTime.Now
                      , DateTime.Now
                      , DateTime.Now);



            }

            // The reader is only closed on success; an exception before this line leaves it open.
            dr.Close();

       }
       catch (Exception ex)
       {
           throw ex;
       }

        // Null means the logon was not found.
        return user;
    }

    /// <summary>
    /// Lets an authenticated and authorized user add new membership users.
    /// </summary>
    /// <param name="roleInformation">The role information for the new user.</param>
    /// <param name="userPass">The password for the new user.</param>
    /// <param name="userLogon">The user name for the new user.</param>
    /// <param name="defaultDivision">The default division of the new user.</param>
    /// <param name="firstName">The first name of the new user.</param>
    /// <param name="logicalActive">Whether or not the new user is active.</param>
    /// <param name="lastName">The last name of the new user.</param>
    /// <param name="userEmail">The e-mail address for the new user.</param>
    /// <param name="signatureFileName">The signature file name of the new user.</param>
    /// <param name="retorno">A <see cref="T:System.Web.Security.MembershipCreateStatus"></see> enumeration value indicating whether the user was created successfully.</param>
    /// <returns>
    /// A <see cref="T:System.Web.Security.MembershipUser"></see> object populated with the information for the newly created user.
    /// </returns>

    public MembershipUser CreateUser(
        XmlDocument roleInformation
        , string userPass
        , string userLogon
        , int defaultDivision
        , string firstName
        , bool logicalActive
        , string lastName
        , string userEmail
        , string signatureFileName
        ,out MembershipCreateStatus retorno)
    {
        try
        {

            // Adds the user and their role information from the XML document in one procedure
            // call.
            string SPNAME = "iUser";

            SqlParameter[] arg = new SqlParameter[9]{

                new SqlParameter("@roleInfo",SqlDbType.Xml)
                ,new SqlParameter("@UserPass",SqlDbType.NVarChar,100)
                ,new SqlParameter("@UserLogon",SqlDbType.NVarChar,100)
                ,new SqlParameter("@DefaultDivision",SqlDbType.Int)
                ,new SqlParameter("@FirstName",SqlDbType.NVarChar,20)
                ,new SqlParameter("@LogicalActive",SqlDbType.Bit)
                ,new SqlParameter("@LastName",SqlDbType.NVarChar,20)
                ,new SqlParameter("@UserEmail",SqlDbType.NVarChar,100)
                ,new SqlParameter("@SignatureFileName",SqlDbType.NVarChar,255)

                };
            // Define Values

            arg[0].Value = roleInformation.OuterXml;
            arg[1].Value = userPass;
            arg[2].Value = userLogon;
            arg[3].Value = defaultDivision;
            arg[4].Value = firstName;
            arg[5].Value = logicalActive;
            arg[6].Value = lastName;
            // The e-mail is lowercased before storage, as in UpdateUser, so addresses differing
            // only by case are stored the same; a null e-mail throws NullReferenceException here
            // before any database call.
            arg[7].Value = userEmail.ToLower();
            arg[8].Value = signatureFileName;

            // Execute SP

            cumHelper.ExecuteNonQuery(SPNAME, CommandType.StoredProcedure, arg);


            retorno = MembershipCreateStatus.Success;


            // The new user is read back through the configured default membership provider, not
            // necessarily this instance.
            return Membership.GetUser(userLogon);

        }
        catch (SqlException ex)
        {
            // The procedure raises error 50001 for a taken logon and 50002 for a taken e-mail; any
            // other database error is a provider error.
            switch (ex.Number)
            {
                case 50001:
                    retorno = MembershipCreateStatus.DuplicateUserName;
                    break;

                case 50002:
                    retorno = MembershipCreateStatus.DuplicateEmail;
                    break;

                default:
                    retorno = MembershipCreateStatus.ProviderError;
                    break;

            }

            // The status is set and the exception is still thrown, so callers must catch it to
            // read retorno.
            throw ex;
        }

    } 
    
    /// <summary>
    /// Returns the procedure's first result set: the user's record, with its column layout.
    /// </summary>
    public DataTable SelectUser(int UserID)
    {

        DataTable UserTable = new DataTable();

        try
        {

            // Define Storedprocedure
            string SPNAME = "sel_user";
            SqlParameter[] arg = new SqlParameter[1]
                {
                    new SqlParameter("@UserID",SqlDbType.Int)
                };
            arg[0].Value = UserID;
            // If the procedure returns no result set, Tables[0] throws.
            UserTable = cumHelper.ExecuteDataset(SPNAME, CommandType.StoredProcedure, arg).Tables[0].Copy();

        }
        catch (Exception ex)
        {

            throw ex;

        }

        return UserTable;

    }
 
    /// <summary>
    /// Updates a user's details, company and application; userLogon is taken but not sent to the
    /// procedure.
    /// </summary>
    public void UpdateUser(
        int UserID
        , string userLogon
        , string firstName
        , string lastName
        , string userEmail
        , bool active
        , int userCompanyID
        , int AppId
        , string signatureFileName)
    {

        try
        {
            // Define Storedprocedure

            string SPNAME = "upd_user";

            // Define Arguments

            SqlParameter[] arg = new SqlParameter[9]{

            new SqlParameter("@UserID",SqlDbType.Int)
            ,new SqlParameter("@FirstName",SqlDbType.NVarChar,20)
            ,new SqlParameter("@LastName",SqlDbType.NVarChar,20)
            ,new SqlParameter("@UserEmail",SqlDbType.NVarChar,100)
            ,new SqlParameter("@Active",SqlDbType.Bit)
            ,new SqlParameter("@UserCompanyID",SqlDbType.Int)
            ,new SqlParameter("@AppId",SqlDbType.Int)
            ,new SqlParameter("@UserHist",SqlDbType.NVarChar,100)
            ,new SqlParameter("@SignatureFileName",SqlDbType.NVarChar, 255)
            	
            };

            // Define Values

            arg[0].Value = UserID;
            arg[1].Value = firstName;
            arg[2].Value = lastName;
            // The e-mail is lowercased as in CreateUser, and a null e-mail throws before any
            // database call.
            arg[3].Value = userEmail.ToLower();
            arg[4].Value = active;
            arg[5].Value = userCompanyID;
            arg[6].Value = AppId;
            // Like DeleteUser, needs a current HTTP request, because the signed-in caller's name
            // is recorded as the one making the change.
            arg[7].Value = HttpContext.Current.User.Identity.Name;
            arg[8].Value = signatureFileName;

            //Execute SP

            cumHelper.ExecuteNonQuery(SPNAME, CommandType.StoredProcedure, arg);

        }
        catch (SqlException ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Returns the number of users; -1 only remains if no value is assigned, which cannot happen
    /// without an exception.
    /// </summary>
    public int UsersAmount()
    {
        int cUsers=-1;
        try
        {
            // Define Storedprocedure

            string SqlQry = "CountUsers";

            // Execute SP

            cUsers = cumHelper.ExecuteScalar<int>(SqlQry,CommandType.Text);

        }
        catch (SqlException ex)
        {
            throw ex;
        }
        return cUsers;
    }

    #region NOTSUPPORTED

    /// <summary>
    /// Gets a value indicating whether the membership provider is configured to allow users to reset their passwords.
    /// </summary>
    /// <returns>true if the membership provider supports password reset; otherwise, false. The default is true.</returns>
    public override bool EnablePasswordReset
    {
        // Every member in this region throws when called, so code that reads these settings fails
        // instead of getting a default.
        get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// Gets a value indicating whether the membership provider is configured to allow users to retrieve their passwords.
    /// </summary>
    /// <returns>true if the membership provider is configured to support password retrieval; otherwise, false. The default is false.</returns>
    public override bool EnablePasswordRetrieval
    {
        get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// Adds a new membership user to the data source.
    /// </summary>
    /// <param name="passwordQuestion">The password question for the new user.</param>
    /// <param name="email">The e-mail address for the new user.</param>
    /// <param name="password">The password for the new user.</param>
    /// <param name="username">The user name for the new user.</param>
    /// <param name="passwordAnswer">The password answer for the new user.</param>
    /// <param name="providerUserKey">The provider user key for the new user. The value is provider specific.</param>
    /// <param name="isApproved">Whether or not the new user is approved to be validated.</param>
    /// <param name="status">A <see cref="T:System.Web.Security.MembershipCreateStatus"/> enumeration value indicating whether the user was created successfully.</param>
    /// <returns>
    /// A <see cref="T:System.Web.Security.MembershipUser"/> object populated with the information for the newly created user.
    /// </returns>
    public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Updates information about a user in the data source.
    /// </summary>
    /// <param name="user">A <see cref="T:System.Web.Security.MembershipUser"/> object that represents the user to update and the updated information for the user.</param>
    /// <exception cref="T:System.Configuration.Provider.ProviderException">
    /// The <paramref name="email"/> parameter does not represent a valid e-mail address (based on a regular expression check).-or-The user is locked out and cannot be updated.-or-The user does not have an entry in the data source.
    /// </exception>
    /// <exception cref="T:System.ArgumentException">
    /// The length of the <paramref name="email"/> parameter is greater than the value of the <see cref="P:System.Web.Security.MembershipProvider.MaxUsernameLength"/> property.-or-The length of the <paramref name="email"/> parameter is greater than the value of the <see cref="P:System.Web.Security.MembershipProvider.MaxUsernameLength"/> property.-or-The <paramref name="email"/> parameter is an empty string (""), and the <see cref="P:System.Web.Security.MembershipProvider.RequiresUniqueEmail"/> property is true.
    /// </exception>
    /// <exception cref="T:System.ArgumentNullException">
    /// The <paramref name="email"/> parameter is null.
    /// </exception>
    public override void UpdateUser(MembershipUser user)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Gets a collection of membership users for whom the e-mail address contains the specified e-mail address to match.
    /// </summary>
    /// <param name="emailToMatch">The e-mail address to search for.</param>
    /// <param name="pageIndex">The index of the page of results to return. <paramref name="pageIndex"/> is zero-based.</param>
    /// <param name="pageSize">The size of the page of results to return.</param>
    /// <param name="totalRecords">The total number of matched users.</param>
    /// <returns>
    /// A <see cref="T:System.Web.Security.MembershipUserCollection"/> collection that contains a page of <paramref name="pageSize"/><see cref="T:System.Web.Security.MembershipUser"/> objects beginning at the page specified by <paramref name="pageIndex"/>, or an empty <see cref="T:System.Web.Security.MembershipUserCollection"/> if no matches are found.
    /// </returns>
    /// <exception cref="T:System.NotSupportedException">
    /// The data source does not support retrieval of users by e-mail address.
    /// </exception>
    public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Gets a collection of membership users where the user name contains the specified user name to match.
    /// </summary>
    /// <param name="usernameToMatch">The user name to search for.</param>
    /// <param name="pageIndex">The index of the page of results to return. <paramref name="pageIndex"/> is zero-based.</param>
    /// <param name="pageSize">The size of the page of results to return.</param>
    /// <param name="totalRecords">The total number of matched users.</param>
    /// <returns>
    /// A <see cref="T:System.Web.Security.MembershipUserCollection"/> collection that contains a page of <paramref name="pageSize"/><see cref="T:System.Web.Security.MembershipUser"/> objects beginning at the page specified by <paramref name="pageIndex"/>, or an empty <see cref="T:System.Web.Security.MembershipUserCollection"/> if no matches are found.
    /// </returns>
    public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Gets the number of users currently accessing the application.
    /// </summary>
    /// <returns>
    /// The number of users currently accessing the application.
    /// </returns>
    public override int GetNumberOfUsersOnline()
    {
        throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Gets the password for the specified user name from the data source.
    /// </summary>
    /// <param name="username">The user to retrieve the password for.</param>
    /// <param name="answer">The password answer for the user.</param>
    /// <returns>
    /// The password for the specified user name.
    /// </returns>
    public override string GetPassword(string username, string answer)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Gets information from the data source for a user. Provides an option to update the last-activity date/time stamp for the user.
    /// </summary>
    /// <param name="providerUserKey">The unique identifier for the membership user to get information for.</param>
    /// <param name="userIsOnline">true to update the last-activity date/time stamp for the user; false to return user information without updating the last-activity date/time stamp for the user.</param>
    /// <returns>
    /// A <see cref="T:System.Web.Security.MembershipUser"/> object populated with the specified user's information from the data source.
    /// </returns>
    public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
    {
        // String keys are looked up as logons and int keys, the user ids this provider sets, by
        // their record's logon; any other key type gives null.
        if (providerUserKey is string)
        {
            return GetUser((string)providerUserKey, userIsOnline);
        }
        if (providerUserKey is int)
        {
            DataTable user = SelectUser((int)providerUserKey);
            return user.Rows.Count > 0 ? GetUser(user.Rows[0]["UserLogon"].ToString(), userIsOnline) : null;
        }
        return null;
    }

    /// <summary>
    /// Gets the user name associated with the specified e-mail address.
    /// </summary>
    /// <param name="email">The e-mail address to search for.</param>
    /// <returns>
    /// The user name associated with the specified e-mail address. If no match is found, return null.
    /// </returns>
    public override string GetUserNameByEmail(string email)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Gets the number of invalid password or password-answer attempts allowed before the membership user is locked out.
    /// </summary>
    /// <returns>
    /// The number of invalid password or password-answer attempts allowed before the membership user is locked out.
    /// </returns>
    public override int MaxInvalidPasswordAttempts
    {
        get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// Gets the minimum number of special characters that must be present in a valid password.
    /// </summary>
    /// <returns>
    /// The minimum number of special characters that must be present in a valid password.
    /// </returns>
    public override int MinRequiredNonAlphanumericCharacters
    {
        get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// Gets the minimum length required for a password.
    /// </summary>
    /// <returns>
    /// The minimum length required for a password.
    /// </returns>
    public override int MinRequiredPasswordLength
    {
        get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// Gets the number of minutes in which a maximum number of invalid password or password-answer attempts are allowed before the membership user is locked out.
    /// </summary>
    /// <returns>
    /// The number of minutes in which a maximum number of invalid password or password-answer attempts are allowed before the membership user is locked out.
    /// </returns>
    public override int PasswordAttemptWindow
    {
        get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// Gets a value indicating the format for storing passwords in the membership data store.
    /// </summary>
    /// <returns>
    /// One of the <see cref="T:System.Web.Security.MembershipPasswordFormat"/> values indicating the format for storing passwords in the data store.
    /// </returns>
    public override MembershipPasswordFormat PasswordFormat
    {
        get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// Gets the regular expression used to evaluate a password.
    /// </summary>
    /// <returns>
    /// A regular expression used to evaluate a password.
    /// </returns>
    public override string PasswordStrengthRegularExpression
    {
        get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// Gets a value indicating whether the membership provider is configured to require the user to answer a password question for password reset and retrieval.
    /// </summary>
    /// <returns>true if a password answer is required for password reset and retrieval; otherwise, false. The default is true.</returns>
    public override bool RequiresQuestionAndAnswer
    {
        get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// Gets a value indicating whether the membership provider is configured to require a unique e-mail address for each user name.
    /// </summary>
    /// <returns>true if the membership provider requires a unique e-mail address; otherwise, false. The default is true.</returns>
    public override bool RequiresUniqueEmail
    {
        get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// Resets a user's password to a new, automatically generated password.
    /// </summary>
    /// <param name="answer">The password answer for the specified user.</param>
    /// <param name="username">The user to reset the password for.</param>
    /// <returns>
    /// The new password for the specified user.
    /// </returns>
    public override string ResetPassword(string username, string answer)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Clears a lock so that the membership user can be validated.
    /// </summary>
    /// <param name="userName">The membership user whose lock status you want to clear.</param>
    /// <returns>
    /// true if the membership user was successfully unlocked; otherwise, false.
    /// </returns>
    public override bool UnlockUser(string userName)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Processes a request to update the password answer and question for a membership user.
    /// </summary>
    /// <param name="newPasswordAnswer">The new password answer for the specified user.</param>
    /// <param name="newPasswordQuestion">The new password question for the specified user.</param>
    /// <param name="password">The password for the specified user.</param>
    /// <param name="username">The user to change the password question and answer for.</param>
    /// <returns>
    /// true if the password question and answer are updated successfully; otherwise, false.
    /// </returns>
    public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    #endregion


}
