/// <summary>
/// Holds a user's id, company and role for one application, as filled from the database by the
/// provider's GetUser.
/// </summary>
public class UserInformation
{
    private int _userId;
    private int _userCompany;
    private string _userName;
    private int _roleId;

    /// <summary>
    /// Gets or sets the user id.
    /// </summary>
    /// <value>The user id.</value>
    public int UserId
    {
        get { return _userId; }
        set { _userId = value; }
    }
    /// <summary>
    /// Gets or sets the user company.
    /// </summary>
    /// <value>The user company.</value>
    public int UserCompany
    {
        get { return _userCompany; }
        set { _userCompany = value; }
    }
    /// <summary>
    /// Gets or sets the name of the user.
    /// </summary>
    /// <value>The name of the user.</value>
    public string UserName
    {
        get { return _userName; }
        set { _userName = value; }
    }
    /// <summary>
    /// Gets or sets the role id.
    /// </summary>
    /// <value>The role id.</value>
    public int RoleId
    {
        get { return _roleId; }
        set { _roleId = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UserInformation"/> class.
    /// </summary>
    public UserInformation()
    {
        // int.MinValue marks an id, company or role that was never loaded, so it can be told apart
        // from a real zero.
        UserId = int.MinValue;
        UserCompany = int.MinValue;
        // The name starts empty rather than null.
        UserName = string.Empty;
        RoleId = int.MinValue;
    }

}
