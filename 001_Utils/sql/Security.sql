-- The Security database: the apps, users and roles behind DMMembershipProvider and
-- DMRoleProvider, in PostgreSQL's dialect (it runs behind stubs/SqlServer, which turns each
-- procedure call into a call of the function of the same name, with named parameters).
-- Result columns are quoted so that they keep the names the providers read.

CREATE SCHEMA IF NOT EXISTS security;

CREATE TABLE tbl_apps (
    AppID serial PRIMARY KEY,
    AppName varchar(50) NOT NULL UNIQUE
);

CREATE TABLE tbl_users (
    UserID serial PRIMARY KEY,
    UserLogon varchar(100) NOT NULL UNIQUE,
    UserPass varchar(100) NOT NULL,
    UserEmail varchar(100) NOT NULL UNIQUE,
    FirstName varchar(20),
    LastName varchar(20),
    CompanyID int NOT NULL,
    Active boolean NOT NULL DEFAULT true,
    SignatureFileName varchar(255)
);

-- The apps a user may use.
CREATE TABLE tbl_usersApps (
    UserID int NOT NULL REFERENCES tbl_users ON DELETE CASCADE,
    AppID int NOT NULL REFERENCES tbl_apps ON DELETE CASCADE,
    PRIMARY KEY (UserID, AppID)
);

CREATE TABLE tbl_roles (
    RoleID serial PRIMARY KEY,
    RoleName varchar(50) NOT NULL UNIQUE,
    Description varchar(50)
);

CREATE TABLE tbl_usersInRoles (
    UTRID serial PRIMARY KEY,
    UserID int NOT NULL REFERENCES tbl_users ON DELETE CASCADE,
    RoleID int NOT NULL REFERENCES tbl_roles ON DELETE CASCADE,
    UNIQUE (UserID, RoleID)
);

CREATE TABLE tbl_hist_users (
    HistID serial PRIMARY KEY,
    UserID int NOT NULL,
    UserHist varchar(100),
    DateHist timestamp NOT NULL DEFAULT now(),
    ActionHist varchar(20) NOT NULL
);

CREATE TABLE tbl_hist_usersInRoles (
    HistID serial PRIMARY KEY,
    UTRID int NOT NULL,
    UserID int NOT NULL,
    RoleID int NOT NULL,
    UserHist varchar(100),
    DateHist date NOT NULL,
    ActionHist varchar(20) NOT NULL
);

-- ChangePassword's short date strings are month first.
DO $$ BEGIN EXECUTE format('ALTER DATABASE %I SET DateStyle = ''ISO, MDY''', current_database()); END $$;

-- 1 when the logon and password belong to an active user of the app, else 0.
CREATE FUNCTION security.CanAccess(UserLogon varchar, UserPass varchar, AppName varchar) RETURNS smallint
LANGUAGE sql AS $$
    SELECT CASE WHEN EXISTS (
        SELECT 1 FROM tbl_users u
        JOIN tbl_usersApps ua ON ua.UserID = u.UserID
        JOIN tbl_apps a ON a.AppID = ua.AppID
        WHERE u.UserLogon = CanAccess.UserLogon AND u.UserPass = CanAccess.UserPass
          AND a.AppName = CanAccess.AppName AND u.Active) THEN 1 ELSE 0 END::smallint
$$;

-- The company, id and first role of a logon in an app; no row when the user has no role there.
CREATE FUNCTION security.sGetUser(UserLogon varchar, AppName varchar)
RETURNS TABLE ("CompanyID" int, "UserID" int, "RoleID" int)
LANGUAGE sql AS $$
    SELECT u.CompanyID, u.UserID, min(ur.RoleID)
    FROM tbl_users u
    JOIN tbl_usersApps ua ON ua.UserID = u.UserID
    JOIN tbl_apps a ON a.AppID = ua.AppID
    JOIN tbl_usersInRoles ur ON ur.UserID = u.UserID
    WHERE u.UserLogon = sGetUser.UserLogon AND a.AppName = sGetUser.AppName
    GROUP BY u.CompanyID, u.UserID
$$;

CREATE FUNCTION security.sRolesUser(UserID int) RETURNS TABLE ("RoleName" varchar)
LANGUAGE sql AS $$
    SELECT r.RoleName FROM tbl_roles r JOIN tbl_usersInRoles ur ON ur.RoleID = r.RoleID
    WHERE ur.UserID = sRolesUser.UserID ORDER BY r.RoleName
$$;

CREATE FUNCTION sGetUser(UserLogon varchar) RETURNS TABLE ("UserLogon" varchar, "UserID" int, "UserEmail" varchar)
LANGUAGE sql AS $$
    SELECT u.UserLogon, u.UserID, u.UserEmail FROM tbl_users u WHERE u.UserLogon = sGetUser.UserLogon
$$;

-- Without parameters every user; with a logon and password that user. The company id comes first.
CREATE FUNCTION sGetUserCompany(UserLogon varchar DEFAULT NULL, UserPass varchar DEFAULT NULL)
RETURNS TABLE ("CompanyID" int, "UserLogon" varchar, "UserID" int, "UserEmail" varchar)
LANGUAGE sql AS $$
    SELECT u.CompanyID, u.UserLogon, u.UserID, u.UserEmail FROM tbl_users u
    WHERE sGetUserCompany.UserLogon IS NULL
       OR (u.UserLogon = sGetUserCompany.UserLogon AND u.UserPass = sGetUserCompany.UserPass)
    ORDER BY u.UserID
$$;

-- Nothing changes when the old password does not match.
CREATE FUNCTION UpdateUserPassword(UserLogon varchar, oldPassword varchar, newPassword varchar) RETURNS void
LANGUAGE sql AS $$
    UPDATE tbl_users u SET UserPass = UpdateUserPassword.newPassword
    WHERE u.UserLogon = UpdateUserPassword.UserLogon AND u.UserPass = UpdateUserPassword.oldPassword
$$;

-- roleInfo: <roleInformation><app>app name</app><role>role name</role>...</roleInformation>
CREATE FUNCTION iUser(roleInfo xml, UserPass varchar, UserLogon varchar, DefaultDivision int, FirstName varchar,
                      LogicalActive boolean, LastName varchar, UserEmail varchar, SignatureFileName varchar) RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    newID int;
BEGIN
    IF EXISTS (SELECT 1 FROM tbl_users u WHERE u.UserLogon = iUser.UserLogon) THEN
        RAISE EXCEPTION 'The logon % is taken.', iUser.UserLogon USING ERRCODE = '50001';
    END IF;
    IF EXISTS (SELECT 1 FROM tbl_users u WHERE u.UserEmail = iUser.UserEmail) THEN
        RAISE EXCEPTION 'The e-mail % is taken.', iUser.UserEmail USING ERRCODE = '50002';
    END IF;
    INSERT INTO tbl_users (UserLogon, UserPass, UserEmail, FirstName, LastName, CompanyID, Active, SignatureFileName)
    VALUES (iUser.UserLogon, iUser.UserPass, iUser.UserEmail, iUser.FirstName, iUser.LastName,
            iUser.DefaultDivision, iUser.LogicalActive, iUser.SignatureFileName)
    RETURNING tbl_users.UserID INTO newID;
    INSERT INTO tbl_usersApps (UserID, AppID)
    SELECT newID, a.AppID FROM tbl_apps a
    WHERE a.AppName IN (SELECT unnest(xpath('/roleInformation/app/text()', roleInfo))::text);
    INSERT INTO tbl_usersInRoles (UserID, RoleID)
    SELECT newID, r.RoleID FROM tbl_roles r
    WHERE r.RoleName IN (SELECT unnest(xpath('/roleInformation/role/text()', roleInfo))::text);
END
$$;

-- With no id, no row: the columns alone.
CREATE FUNCTION sel_user(UserID int DEFAULT NULL)
RETURNS TABLE ("UserID" int, "UserLogon" varchar, "FirstName" varchar, "LastName" varchar, "UserEmail" varchar,
               "Active" boolean, "CompanyID" int, "SignatureFileName" varchar)
LANGUAGE sql AS $$
    SELECT u.UserID, u.UserLogon, u.FirstName, u.LastName, u.UserEmail, u.Active, u.CompanyID, u.SignatureFileName
    FROM tbl_users u WHERE u.UserID = sel_user.UserID
$$;

CREATE FUNCTION upd_user(UserID int, FirstName varchar, LastName varchar, UserEmail varchar, Active boolean,
                         UserCompanyID int, AppId int, UserHist varchar, SignatureFileName varchar) RETURNS void
LANGUAGE sql AS $$
    UPDATE tbl_users u SET FirstName = upd_user.FirstName, LastName = upd_user.LastName, UserEmail = upd_user.UserEmail,
        Active = upd_user.Active, CompanyID = upd_user.UserCompanyID, SignatureFileName = upd_user.SignatureFileName
    WHERE u.UserID = upd_user.UserID;
    INSERT INTO tbl_usersApps (UserID, AppID)
    SELECT upd_user.UserID, upd_user.AppId WHERE EXISTS (SELECT 1 FROM tbl_users u WHERE u.UserID = upd_user.UserID)
    ON CONFLICT DO NOTHING;
    INSERT INTO tbl_hist_users (UserID, UserHist, ActionHist) VALUES (upd_user.UserID, upd_user.UserHist, 'Update');
$$;

CREATE FUNCTION del_user(UserID int, UserHist varchar) RETURNS void
LANGUAGE sql AS $$
    DELETE FROM tbl_users u WHERE u.UserID = del_user.UserID;
    INSERT INTO tbl_hist_users (UserID, UserHist, ActionHist) VALUES (del_user.UserID, del_user.UserHist, 'Delete');
$$;

CREATE FUNCTION CountUsers() RETURNS int
LANGUAGE sql AS $$ SELECT count(*)::int FROM tbl_users $$;

-- AddUsersToRoles' documents: the users' ids in <users><user><name>, the role names in
-- <roles><user><name>.
CREATE FUNCTION AssociateUsersRoles(RoleName xml, Description xml) RETURNS void
LANGUAGE sql AS $$
    INSERT INTO tbl_usersInRoles (UserID, RoleID)
    SELECT u.UserID, r.RoleID FROM tbl_users u, tbl_roles r
    WHERE u.UserID::text IN (SELECT unnest(xpath('/users/user/name/text()', AssociateUsersRoles.RoleName))::text)
      AND r.RoleName IN (SELECT unnest(xpath('/roles/user/name/text()', AssociateUsersRoles.Description))::text)
    ON CONFLICT DO NOTHING
$$;

-- RemoveUsersFromRoles' documents, laid out as AssociateUsersRoles' are.
CREATE FUNCTION DisAssociateUsersRoles(RoleName xml, Description xml) RETURNS void
LANGUAGE sql AS $$
    DELETE FROM tbl_usersInRoles ur USING tbl_users u, tbl_roles r
    WHERE ur.UserID = u.UserID AND ur.RoleID = r.RoleID
      AND u.UserID::text IN (SELECT unnest(xpath('/users/user/name/text()', DisAssociateUsersRoles.RoleName))::text)
      AND r.RoleName IN (SELECT unnest(xpath('/roles/user/name/text()', DisAssociateUsersRoles.Description))::text)
$$;

CREATE FUNCTION iRole(RoleName varchar, Description varchar) RETURNS void
LANGUAGE sql AS $$ INSERT INTO tbl_roles (RoleName, Description) VALUES (iRole.RoleName, iRole.Description) $$;

CREATE FUNCTION dRole(RoleName varchar) RETURNS void
LANGUAGE sql AS $$ DELETE FROM tbl_roles r WHERE r.RoleName = dRole.RoleName $$;

-- The logons of the users in a role (its name comes as UserName), or in any role without it; with
-- UsernameToMatch, only the logons that contain it.
CREATE FUNCTION sGetUsersInRole(UserName varchar DEFAULT NULL, UsernameToMatch varchar DEFAULT NULL)
RETURNS TABLE ("UserLogon" varchar)
LANGUAGE sql AS $$
    SELECT DISTINCT u.UserLogon FROM tbl_users u
    JOIN tbl_usersInRoles ur ON ur.UserID = u.UserID
    JOIN tbl_roles r ON r.RoleID = ur.RoleID
    WHERE (sGetUsersInRole.UserName IS NULL OR r.RoleName = sGetUsersInRole.UserName)
      AND (sGetUsersInRole.UsernameToMatch IS NULL OR u.UserLogon LIKE '%' || sGetUsersInRole.UsernameToMatch || '%')
    ORDER BY u.UserLogon
$$;

CREATE FUNCTION sGetAllRoles() RETURNS TABLE ("RoleName" varchar)
LANGUAGE sql AS $$ SELECT r.RoleName FROM tbl_roles r ORDER BY r.RoleName $$;

CREATE FUNCTION sCountRolesOfTheUser(UserID int, RoleName varchar) RETURNS int
LANGUAGE sql AS $$
    SELECT count(*)::int FROM tbl_usersInRoles ur JOIN tbl_roles r ON r.RoleID = ur.RoleID
    WHERE ur.UserID = sCountRolesOfTheUser.UserID AND r.RoleName = sCountRolesOfTheUser.RoleName
$$;

CREATE FUNCTION sCountRole(RoleName varchar) RETURNS int
LANGUAGE sql AS $$ SELECT count(*)::int FROM tbl_roles r WHERE r.RoleName = sCountRole.RoleName $$;

CREATE FUNCTION ins_hist_usersInRoles(UTRID int, UserHist varchar, DateHist date, ActionHist varchar) RETURNS void
LANGUAGE sql AS $$
    INSERT INTO tbl_hist_usersInRoles (UTRID, UserID, RoleID, UserHist, DateHist, ActionHist)
    SELECT ur.UTRID, ur.UserID, ur.RoleID, ins_hist_usersInRoles.UserHist, ins_hist_usersInRoles.DateHist,
           ins_hist_usersInRoles.ActionHist
    FROM tbl_usersInRoles ur WHERE ur.UTRID = ins_hist_usersInRoles.UTRID
$$;

INSERT INTO tbl_apps (AppName) VALUES ('HybridUploader');
