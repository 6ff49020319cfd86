using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using CYBEZA.Common;
using CYBEZA.Logging;
using CYBEZA.Exceptions;
using CYBEZA.Security;

namespace CYBEZA.Data
{
    /// <summary>
    /// Static data-access helpers for the CIMS tables. Each call creates its own DbHelper and
    /// builds parameterised SQL. User ids, group ids and structure names are passed through
    /// Normalize().ToUpperInvariant() and matched against UPPER(RTRIM(column)), so those lookups
    /// ignore case and trailing spaces in the stored value. A null id or name throws before any
    /// query runs.
    /// </summary>
    public class DataCollection
    {
        /// <summary>
        /// Retrieves all system configuration options from CIMSConfig and CIMSConfigOptions tables
        /// </summary>
        /// <returns>Returns data from two tables: Config and ConfigOptions</returns>
        public static DataSet GetConfigurationDataset()
        {
            DataSet data = new DataSet();

            try
            {
                DbHelper helper = new DbHelper();
                DataTable configTable = helper.GetDataTable(
                    "SELECT * FROM CIMSConfig");
                configTable.TableName = "Config";
                data.Tables.Add(configTable);

                DataTable configOptionsTable = helper.GetDataTable(
                    "SELECT * FROM CIMSConfigOptions");
                configOptionsTable.TableName = "ConfigOptions";
                data.Tables.Add(configOptionsTable);
            }
            catch (Exception x)
            {
                // A RegistryAccessException is logged and swallowed. The caller then gets whatever
                // tables were added before the failure: none, or only Config. Every other
                // exception is rethrown with `throw;`, which keeps the original stack trace.
                TALDAVELLoggerFactory.Logger.Trace(TraceType.CATCH, Level.ERROR, typeof(DataCollection), "GetConfigurationDataset", x.ToString());

                if (!(x is RegistryAccessException))
                {
                    throw;
                }
            }

            return data;
        }


        /// <summary>
        /// Returns a list of clients (Account codes) for the systems and user id specified.
        /// Record set has fields: AccountCode, AccountName
        /// </summary>
        /// <param name="userId">Currently logged in user id</param>
        /// <returns>List of clients (Account codes) for the selected user</returns>
        public static DataTable GetClientListForUser(string userId)
        {
            // 128 leaves the length filter open for any account code of up to 128 characters.
            return GetClientListForUser(userId, 128);
        }

        /// <summary>
        /// Returns a list of clients (Account codes) for the systems, user id and account length specified.
        /// Record set has fields: AccountCode, AccountName
        /// </summary>
        /// <param name="userId">Currently logged in user id</param>
        /// <param name="accountLength">Returned accounts will have length less than or equal to this</param>
        /// <returns>List of clients (Account codes) for the selected user limited to given length</returns>
        public static DataTable GetClientListForUser(string userId, int accountLength)
        {
            // The first join matches a client when its account code starts with a group's trimmed
            // account code. For example, the group code "12" matches the clients "12", "1234" and
            // "12-9". When the group code is NULL, LEN and SUBSTRING yield NULL on both sides,
            // both sides coalesce to 'ALL RECORDS', and that group matches every client. Both
            // sides are cast to CHAR(127), so they are padded alike before comparison. A client
            // reached through several matching groups is returned once per match.
            string sql = @"
SELECT CIMSClient.AccountCode, CIMSClient.AccountName
FROM CIMSClient
INNER JOIN CIMSUserGroupAccountCode
ON COALESCE(CAST(SUBSTRING(CIMSUserGroupAccountCode.AccountCode, 1, LEN(RTRIM(CIMSUserGroupAccountCode.AccountCode))) AS CHAR(127)), 'ALL RECORDS') =
COALESCE(CAST(SUBSTRING(CIMSClient.AccountCode, 1, LEN(RTRIM(CIMSUserGroupAccountCode.AccountCode))) AS CHAR(127)), 'ALL RECORDS' )
INNER JOIN CIMSUserToUserGroup
ON CIMSUserToUserGroup.GroupID = CIMSUserGroupAccountCode.GroupID
WHERE UPPER(RTRIM(CIMSUserToUserGroup.UserID)) = @userId
AND LEN(RTRIM(CIMSClient.AccountCode)) <= @accountLength
ORDER BY CIMSClient.AccountCode
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@userId", DbType.String, userId.Normalize().ToUpperInvariant() ));
            parameters.Add(helper.CreateParameter("@accountLength", DbType.Int32, accountLength ));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Returns a list of account level descriptions to describe the account codes for the current system.
        /// Record set has fields: AccountLevel, AccountName, AccountLevelDesc, AccountLength, AccountDelim
        /// </summary>
        /// <param name="userId">Currently logged in user id</param>
        /// <returns>Account descriptions for the selected user</returns>
        public static DataTable DefaultAcctStructureForUser(string userId)
        {
            string sql = @"
SELECT CIMSConfigAccountLevel.*
FROM CIMSUser
INNER JOIN CIMSUserToUserGroup
ON CIMSUser.UserID = CIMSUserToUserGroup.UserID
INNER JOIN CIMSUserGroupAccountStructure
ON CIMSUserToUserGroup.GroupID = CIMSUserGroupAccountStructure.GroupID
INNER JOIN CIMSConfigAccountLevel
ON CIMSConfigAccountLevel.AccountStructureName = CIMSUserGroupAccountStructure.AccountStructureName
WHERE UPPER(RTRIM(CIMSUser.UserID)) = @userId
AND CIMSUserGroupAccountStructure.GroupDefault = 1 
ORDER BY CIMSConfigAccountLevel.AccountLevel
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@userId", DbType.String, userId.Normalize().ToUpperInvariant() ));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Returns a list of account level descriptions to describe the account codes for the current system and account length specified.
        /// Record set has fields: AccountLevel, AccountName, AccountLevelDesc, AccountLength, AccountDelim
        /// </summary>
        /// <param name="userId">Currently logged in user id</param>
        /// <param name="accountLength">Returned descriptions will have length greater than this</param>
        /// <returns>Account descriptions for the selected user</returns>
        public static DataTable DefaultAcctStructureForUser(string userId, int accountLength)
        {
            // Only structures marked GroupDefault = 1 are considered. A user in several groups
            // with default structures gets each structure's levels repeated.
            string sql = @"
SELECT CIMSConfigAccountLevel.*
FROM CIMSUser
INNER JOIN CIMSUserToUserGroup
ON CIMSUser.UserID = CIMSUserToUserGroup.UserID
INNER JOIN CIMSUserGroupAccountStructure
ON CIMSUserToUserGroup.GroupID = CIMSUserGroupAccountStructure.GroupID
INNER JOIN CIMSConfigAccountLevel
ON CIMSConfigAccountLevel.AccountStructureName = CIMSUserGroupAccountStructure.AccountStructureName
WHERE UPPER(RTRIM(CIMSUser.UserID)) = @userId
AND CIMSConfigAccountLevel.AccountLength > @accountLength
AND CIMSUserGroupAccountStructure.GroupDefault = 1 
ORDER BY CIMSConfigAccountLevel.AccountLevel
";
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@userId", DbType.String, userId.Normalize().ToUpperInvariant() ));
            parameters.Add(helper.CreateParameter("@accountLength", DbType.Int32, accountLength));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Returns a list of account level descriptions to describe the account codes for the name specified.
        /// Record set has fields: AccountLevel, AccountName, AccountLevelDesc, AccountLength, AccountDelim
        /// </summary>
        /// <param name="accountStructureName">Name of an account structure from the CIMSConfigAccountLevel table</param>
        /// <param name="userId">Currently logged in user id</param>
        /// <param name="accountLength">Returned descriptions will have length greater than this</param>
        /// <returns>Account descriptions for the selected user</returns>
        public static DataTable SelectAccountCodeStructure(string accountStructureName, string userId, int accountLength)
        {
            // Group and structure names are compared upper-cased in the joins as well, so stored
            // case does not matter for these matches.
            string sql = @"
SELECT CIMSConfigAccountLevel.*
FROM CIMSUser
INNER JOIN CIMSUserToUserGroup
ON CIMSUser.UserID = CIMSUserToUserGroup.UserID
INNER JOIN CIMSUserGroupAccountStructure
ON UPPER(CIMSUserToUserGroup.GroupID) = UPPER(CIMSUserGroupAccountStructure.GroupID)
INNER JOIN CIMSConfigAccountLevel
ON UPPER(CIMSConfigAccountLevel.AccountStructureName) = UPPER(CIMSUserGroupAccountStructure.AccountStructureName)
WHERE UPPER(RTRIM(CIMSUser.UserID)) = @userId
AND UPPER(RTRIM(CIMSUserGroupAccountStructure.AccountStructureName)) = @accountStructureName
AND CIMSConfigAccountLevel.AccountLength > @accountLength 
ORDER BY CIMSConfigAccountLevel.AccountLevel
";
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>(); 
            parameters.Add(helper.CreateParameter("@userId", DbType.String, userId.Normalize().ToUpperInvariant() ));
            parameters.Add(helper.CreateParameter("@accountStructureName", DbType.String, accountStructureName.Normalize().ToUpperInvariant() ));
            parameters.Add(helper.CreateParameter("@accountLength", DbType.Int32, accountLength));

            return helper.GetDataTable(sql, parameters );
        }

        /// <summary>
        /// Returns a list of account level descriptions to describe the account codes for the name specified.
        /// Record set has fields: AccountLevel, AccountName, AccountLevelDesc, AccountLength, AccountDelim
        /// </summary>
        /// <param name="accountStructureName">Name of an account structure from the CIMSConfigAccountLevel table</param>
        /// <param name="userId">Currently logged in user id</param>
        /// <returns>Account descriptions for the selected user</returns>
        public static DataTable SelectAccountCodeStructure(string accountStructureName, string userId)
        {
            string sql = @"
SELECT CIMSConfigAccountLevel.*
FROM CIMSUser
INNER JOIN CIMSUserToUserGroup
ON CIMSUser.UserID = CIMSUserToUserGroup.UserID
INNER JOIN CIMSUserGroupAccountStructure
ON UPPER(CIMSUserToUserGroup.GroupID) = UPPER(CIMSUserGroupAccountStructure.GroupID)
INNER JOIN CIMSConfigAccountLevel
ON UPPER(CIMSConfigAccountLevel.AccountStructureName) = UPPER(CIMSUserGroupAccountStructure.AccountStructureName)
WHERE UPPER(RTRIM(CIMSUser.UserID)) = @userId
AND UPPER(RTRIM(CIMSUserGroupAccountStructure.AccountStructureName)) = @accountStructureName 
ORDER BY CIMSConfigAccountLevel.AccountLevel
";
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@userId", DbType.String, userId.Normalize().ToUpperInvariant() ));
            parameters.Add(helper.CreateParameter("@accountStructureName", DbType.String, accountStructureName.Normalize().ToUpperInvariant() ));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get a list of all account level structures to which the current user has access.
        /// Record set has fields: AccountStructureName
        /// </summary>
        /// <param name="userId">Currently logged in user id</param>
        /// <returns>List of account level structures to which the current user has access</returns>
        public static DataTable GetAccountCodeStructures(string userId)
        {
            // There is no DISTINCT. A structure granted through several of the user's groups is
            // listed once per group.
            string sql = @"
SELECT  RTRIM(CIMSUserGroupAccountStructure.AccountStructureName) as AccountStructureName
FROM CIMSUser 
INNER JOIN CIMSUserToUserGroup 
    ON CIMSUser.UserID = CIMSUserToUserGroup.UserID 
INNER JOIN CIMSUserGroup 
    ON CIMSUserToUserGroup.GroupID = CIMSUserGroup.GroupID
INNER JOIN CIMSUserGroupAccountStructure
    ON CIMSUserToUserGroup.GroupID = CIMSUserGroupAccountStructure.GroupID
WHERE UPPER(RTRIM(CIMSUser.UserID)) = @userId";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@userId", DbType.String, userId.Normalize().ToUpperInvariant() ));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get a list of all users with groups and account structures.
        /// Record set has fields of CIMSUser, CIMSUserGroup and CIMSUserGroupAccountStructure.
        /// </summary>
        /// <param name="domainUserName">Login for current user</param>
        /// <returns>List of users</returns>
        public static DataTable GetUserDataTable(string domainUserName)
        {
            // Matches on DomainUserName and returns one row per group that has a default account
            // structure.
            string sql = @"
SELECT * 
FROM CIMSUser 
INNER JOIN CIMSUserToUserGroup 
    ON CIMSUser.UserID = CIMSUserToUserGroup.UserID 
INNER JOIN CIMSUserGroup 
    ON CIMSUserToUserGroup.GroupID = CIMSUserGroup.GroupID
INNER JOIN CIMSUserGroupAccountStructure
    ON CIMSUserToUserGroup.GroupID = CIMSUserGroupAccountStructure.GroupID
WHERE CIMSUserGroupAccountStructure.GroupDefault = 1
AND UPPER(RTRIM(CIMSUser.DomainUserName)) = @domainUserName";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@domainUserName", DbType.String, domainUserName.Normalize().ToUpperInvariant() ));

            return helper.GetDataTable(sql, parameters);
        }

        public static DataTable GetLDAPUserDataTable(string userId, string password)
        {
            // Matches on LDAPUserID and returns one row per group that has a default account
            // structure.
            string sql = @"
SELECT * 
FROM CIMSUser 
INNER JOIN CIMSUserToUserGroup 
    ON CIMSUser.UserID = CIMSUserToUserGroup.UserID 
INNER JOIN CIMSUserGroup 
    ON CIMSUserToUserGroup.GroupID = CIMSUserGroup.GroupID
INNER JOIN CIMSUserGroupAccountStructure
    ON CIMSUserToUserGroup.GroupID = CIMSUserGroupAccountStructure.GroupID
WHERE CIMSUserGroupAccountStructure.GroupDefault = 1
AND UPPER(RTRIM(CIMSUser.LDAPUserID)) = @userId";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@userId", DbType.String, userId.Normalize().ToUpperInvariant()));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get a list of all users with groups and account structures.
        /// Record set has fields of CIMSUser, CIMSUserGroup and CIMSUserGroupAccountStructure.
        /// </summary>
        /// <param name="userId">Login for current user</param>
        /// <returns>List of users</returns>
        public static DataTable GetUserDataTable(string userId, string password)
        {
            // Same join as the lookup by domain name, keyed on UserID. The rows are then kept or
            // cleared by the password check below.
            string sql = @"
SELECT * 
FROM CIMSUser 
INNER JOIN CIMSUserToUserGroup 
    ON CIMSUser.UserID = CIMSUserToUserGroup.UserID 
INNER JOIN CIMSUserGroup 
    ON CIMSUserToUserGroup.GroupID = CIMSUserGroup.GroupID
INNER JOIN CIMSUserGroupAccountStructure
    ON CIMSUserToUserGroup.GroupID = CIMSUserGroupAccountStructure.GroupID
WHERE CIMSUserGroupAccountStructure.GroupDefault = 1
AND UPPER(RTRIM(CIMSUser.UserID)) = @userId";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add( helper.CreateParameter( "@userId", DbType.String, userId.Normalize().ToUpperInvariant() ) );

            DataTable userTable = helper.GetDataTable(sql, parameters);
            // Validate password; a user in several groups with a default account structure has a
            // row for each, all with the same password.
            if (userTable.Rows.Count > 0)
            {
                // Only the first row is checked. Clearing the rows makes the table empty, and the
                // caller then sees the same result as for an unknown user id.
                DataRow row = userTable.Rows[0];
                // When the table has no PASSWORDHASH column, only the legacy Password column is
                // compared (the else branch below).
                if (userTable.Columns.Contains("PASSWORDHASH"))
                {
                    // A null PASSWORDHASH marks a user whose password is still stored in the
                    // Password column. A legacy match returns the rows at once. A mismatch falls
                    // through to the SHA-1 comparison below, which then compares against DBNull.
                    if (row.IsNull("PASSWORDHASH"))
                    {
                        // we assume this is an old-style PJW hash
                        int passwordHash = Hash.HashPJW(password);
                        if (passwordHash.Equals(Convert.ToInt32(row["Password"])))
                        {
                            // we have a match on the old password and will let them in
                            // we won't set the SHA hash at this time as login is in a view that does not have write access to the database.
                            // let the second login set the SHA hash
                            return userTable;
                        }
                    }

                    // Reached for any user with a non-null PASSWORDHASH, and for a failed legacy
                    // match. SetUserPassword zeroes Password whenever it writes PASSWORDHASH, so
                    // from then on only the SHA-1 value is checked.
                    if (!Hash.SHA1(password).Equals(row["PASSWORDHASH"]))
                    {
                        userTable.Rows.Clear();
                    }
                }
                else if (!Hash.HashPJW(password).Equals(row["Password"]))
                {
                    userTable.Rows.Clear();
                }
            }

            return userTable;
        }

        /// <summary>
        /// Retreive a list of headlines from the database for the login page.
        /// </summary>
        /// <returns>List of headlines</returns>
        public static DataTable GetHeadlines()
        {
            string sql = @"
SELECT HeadlineDate, Headline, HeadlineLink 
FROM CIMSHeadline 
ORDER BY HeadlineDate DESC";

            DbHelper helper = new DbHelper();

            return helper.GetDataTable(sql);
        }


        /// <summary>
        /// Get a list of all reports this user has marked as their favorites.
        /// </summary>
        /// <param name="userId">Login for current user</param>
        /// <returns>User's favorite reports</returns>
        public static DataTable GetFavorites(string userId)
        {
            string sql = @"
SELECT CIMSUserFavorites.UserID, CIMSReport.ReportID, CIMSReport.ReportName, CIMSReport.ReportDescription, CIMSReport.ReportFile, CIMSReport.ReportTemplateFile, CIMSReportGroup.ReportGroupName 
FROM CIMSUserFavorites 
INNER JOIN CIMSReport
ON CIMSUserFavorites.FavoriteReport = CIMSReport.ReportID 
INNER JOIN CIMSReportGroup
ON CIMSUserFavorites.FavoriteReportGroup = CIMSReportGroup.ReportGroupID 
WHERE UPPER(RTRIM(CIMSUserFavorites.UserID)) = @userId 
ORDER BY CIMSUserFavorites.DisplayOrder";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            // The id is upper-cased here to match the UPPER(RTRIM(UserID)) comparison in the
            // query.
            parameters.Add( helper.CreateParameter("@userId", DbType.String, userId.Normalize().ToUpperInvariant() ));

            return helper.GetDataTable( sql, parameters );
        }


        public static DataTable SelectIdentifiers()
        {
            // Sorted by IdentName, although that column is not returned.
            string sql = @"SELECT IdentNumber, IdentDescription FROM CIMSIdent ORDER BY IdentName";
            DbHelper helper = new DbHelper();

            return helper.GetDataTable(sql);
        }


        public static DataTable SelectIdentifiers(string rateCode)
        {
            string sql = @"
SELECT DISTINCT CIMSIdent.IdentNumber, CIMSIdent.IdentDescription
FROM CIMSRate 
INNER JOIN CIMSRateIdentifiers 
ON CIMSRate.RateCode = CIMSRateIdentifiers.RateCode 
INNER JOIN CIMSIdent 
ON CIMSRateIdentifiers.IdentNumber = CIMSIdent.IdentNumber
WHERE CIMSRate.RateCode = @rateCode
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@rateCode", DbType.String, rateCode));

            return helper.GetDataTable(sql, parameters);
        }

        public static DataTable SelectIdentifiers(int rateGroup)
        {
            // DISTINCT is needed because one identifier can be attached to several rates of the
            // same group.
            string sql = @"
SELECT DISTINCT CIMSIdent.IdentNumber, CIMSIdent.IdentDescription
FROM CIMSRate 
INNER JOIN CIMSRateIdentifiers 
ON CIMSRate.RateCode = CIMSRateIdentifiers.RateCode 
INNER JOIN CIMSIdent 
ON CIMSRateIdentifiers.IdentNumber = CIMSIdent.IdentNumber 
INNER JOIN CIMSRateToRateGroup 
ON CIMSRate.RateCode = CIMSRateToRateGroup.RateCode
WHERE CIMSRateToRateGroup.RateGroup = @rateGroup
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@rateGroup", DbType.Int32, rateGroup));

            return helper.GetDataTable(sql, parameters);
        }




        public static DataTable SelectRateCodes(string rateTable)
        {
            string sql = @"
SELECT RateCode, Description, RateIndex 
FROM CIMSRate 
WHERE RateTable = @rateTable 
ORDER BY RateIndex";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@rateTable", DbType.String, rateTable));

            return helper.GetDataTable(sql, parameters );
        }

        /// <summary>
        /// Get codes for all rates in the specified group
        /// </summary>
        /// <param name="rateGroup">Group Id of the rate group for which to get all the rates</param>
        /// <returns>Data table with one row per rate.  Columns RateCode, Description, RateIndex</returns>
        public static DataTable SelectRateCodes(int rateGroup)
        {
            string sql = @"
SELECT DISTINCT CIMSRate.RateCode, CIMSRate.Description, CIMSRate.RateIndex 
FROM CIMSRate
INNER JOIN CIMSRateToRateGroup ON CIMSRate.RateCode = CIMSRateToRateGroup.RateCode
INNER JOIN CIMSRateGroup ON CIMSRateToRateGroup.RateGroup = CIMSRateGroup.RateGroup
WHERE CIMSRateGroup.RateGroup = @rateGroup
ORDER BY CIMSRate.RateIndex";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@rateGroup", DbType.Int32, rateGroup ));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get codes for all rates in the specified rate table with identifiers attached
        /// </summary>
        /// <param name="rateTable">Rate table whose rates should be returned</param>
        /// <returns>Data table with one row per rate.  Columns RateCode, Description, RateIndex</returns>
        public static DataTable SelectRateCodesWithIdentifiers(string rateTable)
        {
            // DISTINCT collapses the one-row-per-identifier fan-out of the CIMSRateIdentifiers
            // join. A rate is listed if it has any identifier.
            string sql = @"
SELECT DISTINCT CIMSRate.RateCode, CIMSRate.Description, CIMSRate.RateIndex
FROM CIMSRate
INNER JOIN CIMSRateIdentifiers ON CIMSRate.RateCode = CIMSRateIdentifiers.RateCode
INNER JOIN CIMSIdent ON CIMSRateIdentifiers.IdentNumber = CIMSIdent.IdentNumber
WHERE CIMSRate.RateTable = @rateTable
ORDER BY CIMSRate.RateIndex
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@rateTable", DbType.String, rateTable ));

            return helper.GetDataTable(sql, parameters);
        }


        /// <summary>
        /// Get all rate groups and their rates that have identifiers attached
        /// </summary>
        /// <returns>Data table with rate and identifiers joined columns.</returns>
        public static DataTable SelectRateGroupsWithIdentifiers()
        {
            // Retrieve all rate group names and mappings that have identifiers defined
            string sql = @"
SELECT DISTINCT CIMSRateToRateGroup.RateGroup as RateGroupID, CIMSRateGroup.GroupTitleLong, CIMSRate.RateCode, CIMSRate.RateIndex, CIMSRate.RateValue5 as DecimalPlacesFlag, CIMSRateGroup.PrintIndex
FROM CIMSRate
INNER JOIN CIMSRateIdentifiers ON CIMSRate.RateCode = CIMSRateIdentifiers.RateCode
INNER JOIN CIMSRateToRateGroup ON CIMSRate.RateCode = CIMSRateToRateGroup.RateCode
INNER JOIN CIMSRateGroup ON CIMSRateToRateGroup.RateGroup = CIMSRateGroup.RateGroup
ORDER BY CIMSRateGroup.PrintIndex,CIMSRate.RateIndex
";

            DbHelper helper = new DbHelper();

            return helper.GetDataTable(sql);
        }

        /// <summary>
        /// Retrieve rate group data
        /// </summary>
        /// <param name="rateGroupID">Index of rate group</param>
        /// <returns>Data row for the rate group, if found.</returns>
        public static DataTable SelectRateGroup(int rateGroupID)
        {
            string sql = @"
SELECT * FROM CIMSRateGroup WHERE CIMSRateGroup.RateGroup = @rateGroup
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@rateGroup", DbType.Int32, rateGroupID ));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get codes for all rates in the specified group with identifiers attached
        /// </summary>
        /// <param name="rateGroup">Rate group whose rates should be returned</param>
        /// <returns>Data table with rate and identifiers joined columns.</returns>
        public static DataTable SelectUsedRates(int rateGroup)
        {
            // Retrieve all rates of the rate group that have identifiers defined
            string sql = @"
SELECT DISTINCT CIMSRate.RateCode, CIMSRate.RateIndex, CIMSRate.RateValue5 as DecimalPlacesFlag, CIMSRateGroup.PrintIndex
FROM CIMSRate
INNER JOIN CIMSRateIdentifiers ON CIMSRate.RateCode = CIMSRateIdentifiers.RateCode
INNER JOIN CIMSRateToRateGroup ON CIMSRate.RateCode = CIMSRateToRateGroup.RateCode
INNER JOIN CIMSRateGroup ON CIMSRateToRateGroup.RateGroup = CIMSRateGroup.RateGroup
WHERE CIMSRateGroup.RateGroup = @rateGroup
ORDER BY CIMSRateGroup.PrintIndex, CIMSRate.RateIndex
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@rateGroup", DbType.Int32, rateGroup));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get all rate groups that contain rates with identifiers attached
        /// </summary>
        /// <returns>Data table with columns RateGroupID, GroupTitleLong, PrintIndex.</returns>
        public static DataTable SelectUsedRateGroups()
        {
            // Retrieve all rate group names that have identifiers defined
            string sql = @"
SELECT DISTINCT CIMSRateGroup.RateGroup as RateGroupID, CIMSRateGroup.GroupTitleLong, CIMSRateGroup.PrintIndex
FROM CIMSRate
INNER JOIN CIMSRateIdentifiers ON CIMSRate.RateCode = CIMSRateIdentifiers.RateCode
INNER JOIN CIMSRateToRateGroup ON CIMSRate.RateCode = CIMSRateToRateGroup.RateCode
INNER JOIN CIMSRateGroup ON CIMSRateToRateGroup.RateGroup = CIMSRateGroup.RateGroup
ORDER BY CIMSRateGroup.PrintIndex
";
            DbHelper helper = new DbHelper();

            return helper.GetDataTable(sql);
        }

        /// <summary>
        /// Get the load tracking record information from the CIMSLoadTracking table.
        /// Record set has fields: LoadTrackingUID, StartDate, EndDate, SourceSystem, SourceFeed
        /// </summary>
        /// <returns>Returns a table of load tracking information</returns>
        public static DataTable SelectDetailLoadTracking()
        {
            // Lists detail loads that are neither deleted nor archived, newest first by
            // LoadTrackingUID.
            string sql = @"
SELECT LoadTrackingUID, StartDate, EndDate, SourceSystem, SourceFeed
FROM CIMSLoadTracking
WHERE FileType='Detail'
AND DateDeleted IS NULL
AND DateArchived IS NULL
ORDER BY LoadTrackingUID DESC
";

            DbHelper helper = new DbHelper();

            return helper.GetDataTable(sql);
        }

        /// <summary>
        /// Get the load tracking record information from the CIMSLoadTracking table.
        /// Record set has fields: LoadTrackingUID, StartDate, EndDate, SourceSystem, SourceFeed
        /// </summary>
        /// <returns>Returns a table of load tracking information</returns>
        public static DataTable SelectDetailLoadTracking(DateTime lastReportingDate)
        {
            // Same as the overload without a date, limited to loads whose EndDate is on or before
            // lastReportingDate.
            string sql = @"
SELECT LoadTrackingUID, StartDate, EndDate, SourceSystem, SourceFeed
FROM CIMSLoadTracking
WHERE FileType='Detail'
AND DateDeleted IS NULL
AND DateArchived IS NULL
and EndDate <= @lastReportingDate
ORDER BY LoadTrackingUID DESC
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@lastReportingDate", DbType.Date, lastReportingDate));
            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get the distinct periods available in the calendar
        /// Record set has fields: Period
        /// </summary>
        /// <returns>Returns a table of periods</returns>
        public static DataTable CalendarPeriods()
        {
            string sql = @"
SELECT DISTINCT Period
FROM CIMSCalendar 
ORDER BY Period ASC
";

            DbHelper helper = new DbHelper();

            return helper.GetDataTable(sql);
        }

        /// <summary>
        /// Get the data available in the calendar
        /// Record set has fields: Year
        /// </summary>
        /// <returns>Returns a table of years</returns>
        public static DataTable CalendarYears()
        {
            // int.MaxValue lets every year through the filter.
            return CalendarYears(int.MaxValue);
        }

        /// <summary>
        /// Get the data available in the calendar
        /// Record set has fields: Year
        /// </summary>
        /// <param name="maxYear">Limit years to get only those less than or equal to this value</param>
        /// <returns>Returns a table of years</returns>
        public static DataTable CalendarYears(int maxYear)
        {
            string sql = @"
SELECT DISTINCT Year
FROM CIMSCalendar 
WHERE Year <= @year
ORDER BY Year DESC
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@year", DbType.Int32, maxYear));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get all rows in the calendar table
        /// Record set has fields: Period, Year, PeriodBeginDate, PeriodEndDate
        /// </summary>
        /// <returns>Returns a table of all calendar records sorted by date</returns>
        public static DataTable Calendar()
        {
            // Newest period first. SelectPeriods depends on this order.
            string sql = @"
SELECT * 
FROM CIMSCalendar 
ORDER BY PeriodEndDate DESC
";

            DbHelper helper = new DbHelper();

            return helper.GetDataTable(sql);
        }

        /// <summary>
        /// Get calendar period for the specified date
        /// </summary>
        /// <param name="date">Date that falls within the period</param>
        /// <returns>Calendar record for the period containing the date</returns>
        public static DataTable GetPeriod(DateTime date)
        {            
            // BETWEEN includes both ends. A date on a boundary shared by two periods returns both
            // rows.
            string sql = @"
SELECT * 
FROM CIMSCalendar 
WHERE @today BETWEEN PeriodBeginDate AND PeriodEndDate
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@today", System.Data.DbType.Date, date));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get data for current period from calendar table
        /// Record set has fields: Period, Year, PeriodBeginDate, PeriodEndDate
        /// </summary>
        /// <returns>Calendar information for current period</returns>
        public static DataTable CurrentPeriod()
        {
            // Today's date picks the current period through the same BETWEEN lookup.
            return GetPeriod(DateTime.Today);
        }

        /// <summary>
        /// Get data for previous period from calendar table
        /// Record set has fields: Period, Year, PeriodBeginDate, PeriodEndDate
        /// </summary>
        /// <returns>Calendar information for previous period</returns>
        public static DataTable PreviousPeriod()
        {
            DateTime previousDate = DateTime.MinValue;

            DataTable current = CurrentPeriod();
            // Anything other than exactly one current period gives an empty result. That covers a
            // date outside the calendar and overlapping periods.
            if (current != null && current.Rows.Count == 1)
            {
                // The cast throws if PeriodBeginDate is null.
                previousDate = (DateTime)current.Rows[0]["PeriodBeginDate".ToUpperInvariant()];
            }

            // DateTime.MinValue marks "no current period". AddDays(-1) on MinValue would throw
            // ArgumentOutOfRangeException, so the subtraction is guarded.
            if (previousDate != DateTime.MinValue)
            {
                // The day before the current period begins falls in the previous period.
                previousDate = previousDate.AddDays(-1);
            }

            if (previousDate != DateTime.MinValue)
            {
                return GetPeriod(previousDate);
            }

            return new DataTable();
        }

        /// <summary>
        /// Get data for year from calendar table
        /// </summary>
        /// <param name="year">Year to query</param>
        /// <returns>Calendar records for the year ordered by period</returns>
        public static DataTable SelectPeriods(int year)
        {
            // Periods of one year in Period order. getCurrentFiscalYear relies on the last row
            // being the final period.
            string sql = @"
SELECT * 
FROM CIMSCalendar 
WHERE year = @year order by Period
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@year", System.Data.DbType.Int32, year));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get data for year and period from calendar table
        /// </summary>
        /// <param name="year">Year to query</param>
        /// <param name="period">Period to query</param>
        /// <returns>Calendar record for the specified period and year(s)</returns>
        public static DataTable GetPeriod(int year, int period)
        {
            // A year and period pair normally gives one row. Duplicate calendar entries would give
            // more.
            string sql = @"
SELECT * 
FROM CIMSCalendar 
WHERE year = @year AND PERIOD = @period order by Period
";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@year", System.Data.DbType.Int32, year));
            parameters.Add(helper.CreateParameter("@period", System.Data.DbType.Int32, period));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get data for periodsBefore and periodsAfter periods from calendar table
        /// </summary>
        /// <param name="periodsBefore">Number of periods to return that have
        /// already occurred as of the current date.</param>
        /// <param name="periodsAfter">Number of periods to return that occur
        /// after the current date.</param>
        /// <returns>Calendar records for the specified range of periods</returns>
        public static DataTable SelectPeriods(int periodsBefore, int periodsAfter)
        {
            // The periods are counted around today's period.
            return SelectPeriods(DateTime.Today, periodsBefore, periodsAfter);
        }

        /// <summary>
        /// Get data for periodsBefore and periodsAfter periods from the calendar
        /// table starting with the period containing the specified date.
        /// </summary>
        /// <param name="date">Period containing the specified date will be the center of
        /// the returned data</param>
        /// <param name="periodsBefore">Number of periods to return that have
        /// already occurred as of the current date.</param>
        /// <param name="periodsAfter">Number of periods to return that occur
        /// after the current date.</param>
        /// <returns>Calendar records for the specified range of periods</returns>
        public static DataTable SelectPeriods(DateTime date, int periodsBefore, int periodsAfter)
        {
            // An empty result means no calendar period contains the date. That empty table is
            // returned as is, rather than the full calendar.
            DataTable currentPeriod = GetPeriod(date);
            // No period contains the date, so there is no centre for the range.
            if (currentPeriod.Rows.Count == 0)
            {
                return currentPeriod;
            }
            // The upper-cased names still resolve, because DataTable column lookup falls back to
            // case-insensitive matching.
            int currentYear = Convert.ToInt32(currentPeriod.Rows[0]["year".ToUpperInvariant()]);
            int currentPeriodNum = Convert.ToInt32(currentPeriod.Rows[0]["period".ToUpperInvariant()]);

            DataTable returnValue = Calendar();

            for (int rowIndex = 0; rowIndex < returnValue.Rows.Count; rowIndex++)
            {
                DataRow calendarRow = returnValue.Rows[rowIndex];
                int rowYear = Convert.ToInt32(calendarRow["year".ToUpperInvariant()]);
                int rowPeriod = Convert.ToInt32(calendarRow["period".ToUpperInvariant()]);

                // Calendar() is sorted by PeriodEndDate descending, so rows after rowIndex are
                // older and rows before it are newer. The older rows must be trimmed first, from
                // the end, so that rowIndex still points at the current period when the newer rows
                // are removed. Example with 20 rows, the current period at index 5, periodsBefore
                // 2 and periodsAfter 3: the first loop removes indexes 19 down to 8, and the
                // second removes index 0 twice. That leaves the original rows 2 to 7: three newer
                // periods, the current one and two older ones.
                if ((currentYear == rowYear) && (currentPeriodNum == rowPeriod))
                {
                    // found the current period. Remove periods older than periodsBefore
                    for (int j = returnValue.Rows.Count - 1; j > rowIndex + periodsBefore; j--)
                    {
                        returnValue.Rows.RemoveAt(j);
                    }

                    // Remove periods newer than periodsAfter
                    for (int j = 0; j < rowIndex - periodsAfter; j++)
                    {
                        // Each removal shifts the remaining rows down, so index 0 is removed
                        // rowIndex - periodsAfter times. If that count is zero or negative,
                        // nothing is removed. If the current period is never found in the
                        // calendar, the loop ends without a match and the whole calendar is
                        // returned.
                        returnValue.Rows.RemoveAt(0);
                    }

                    break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Get report and report group information from the CIMSReport, CIMSReportGroup, and CIMSReportToReportGroup tables respectively.
        /// Record set has fields: reportID, reportName, reportFile, reportTemplateFile, userID, reportGroupID, Sequence
        /// </summary>
        /// <returns>Returns a data set. Tables["ReportGroup"] = report groups, Tables["Reports"] = reports, with relations between groups and reports and between groups and their parent groups.</returns>
        public static DataSet SelectReports(string userGroupId)
        {
            // Both tables come from the same DbHelper. The count and report queries share the
            // parameter list.
            DataSet data = new DataSet();
            DbHelper helper = new DbHelper();

            // The WHERE filter on MemberType drops the rows the outer join would have kept with no
            // match. Only groups that are members of another group are returned. A group listed
            // under two parents yields two rows, and adding the relations would then fail on the
            // unique key.
            string sql = @"
SELECT CIMSReportGroup.ReportGroupID, CIMSReportToReportGroup.ReportGroupID as ParentID, 
	CIMSReportToReportGroup.Sequence, CIMSReportGroup.ReportGroupName, CIMSReportGroup.ReportGroupDesc
FROM CIMSReportGroup
LEFT OUTER JOIN CIMSReportToReportGroup
    ON CIMSReportToReportGroup.MemberID = CIMSReportGroup.ReportGroupID
WHERE CIMSReportToReportGroup.MemberType = 'G'
";

            data.Tables.Add(helper.GetDataTable(sql));

            // The group query's table is the first in the set, so it is renamed by position.
            data.Tables[0].TableName = "ReportGroup";

            // The column built from the query may reject nulls. Null must be allowed before the
            // three root groups are added, because they have no parent.
            data.Tables["ReportGroup"].Columns["ParentID"].AllowDBNull = true;

            DataRowCollection groupRows = data.Tables["ReportGroup"].Rows;
            // The root rows fill the five selected columns in order: ReportGroupID, ParentID,
            // Sequence, ReportGroupName, ReportGroupDesc. IDs 1 to 3 must not also come back from
            // the query. The "Groups" and "Reports" relations create a unique constraint on
            // ReportGroupID, so a duplicate ID makes Relations.Add throw.
            groupRows.Add(1, DBNull.Value, 1, "Reports", "");
            groupRows.Add(2, DBNull.Value, 2, "Graphs", "");
            groupRows.Add(3, DBNull.Value, 3, "Spreadsheeets", "");

            List<System.Data.Common.DbParameter> parameters = new List<System.Data.Common.DbParameter>(); 
            // 0 means no group filtering. It stays 0 when security is off or no group id is given.
            int reportCount = 0;
            // Filtering by group applies only when report access security is on, a group id is
            // given, and that group has at least one row in CIMSUserGroupReport. In every other
            // case the unfiltered query below runs.
            if (ConfigurationSettings.Current.ReportAccessSecurity && userGroupId != null)
            {
                parameters.Add(helper.CreateParameter( "@userGroupID", System.Data.DbType.String, userGroupId));
                sql = "SELECT COUNT(*) FROM CIMSUserGroupReport WHERE GroupID = @userGroupID";
                // ExecuteScalar returns the COUNT(*) value, which is never null.
                reportCount = Convert.ToInt32(helper.ExecuteScalar(sql, parameters));
            }

            if (reportCount > 0)
            {
                // Template reports (non-empty ReportTemplateFile) are returned whatever the group.
                // Other reports need both an 'R' mapping and a grant to @userGroupID.
                sql = @"
SELECT CIMSReport.ReportID, CIMSReport.ReportName, CIMSReport.ReportFile, 
	CIMSReport.ReportTemplateFile, CIMSReport.UserID, 
	CIMSReportToReportGroup.ReportGroupID, CIMSReportToReportGroup.Sequence
FROM CIMSReport
LEFT OUTER JOIN CIMSUserGroupReport
ON CIMSUserGroupReport.ReportID = CIMSReport.ReportID
LEFT OUTER JOIN CIMSReportToReportGroup 
ON CIMSReportToReportGroup.MemberID = CIMSReport.ReportID
WHERE Len(RTrim(CIMSReport.ReportTemplateFile)) > 0
OR (CIMSReportToReportGroup.MemberType = 'R'
AND CIMSUserGroupReport.GroupID = @userGroupID)";
            }
            else
            {
                sql = @"
SELECT CIMSReport.ReportID, CIMSReport.ReportName, CIMSReport.ReportFile, 
	CIMSReport.ReportTemplateFile, CIMSReport.UserID, 
	CIMSReportToReportGroup.ReportGroupID, CIMSReportToReportGroup.Sequence
FROM CIMSReport
LEFT OUTER JOIN CIMSReportToReportGroup 
ON CIMSReportToReportGroup.MemberID = CIMSReport.ReportID
WHERE CIMSReportToReportGroup.MemberType = 'R'
OR CIMSReportToReportGroup.MemberID IS NULL
";
                // The unfiltered query has no @userGroupID placeholder, so a parameter left over
                // from the count query is dropped.
                parameters.Clear();
            }

            data.Tables.Add( helper.GetDataTable(sql, parameters) );
            // The reports table is the second one added, after ReportGroup.
            data.Tables[1].TableName = "Reports";


            // With constraints on, every non-null Reports.ReportGroupID must exist in ReportGroup,
            // or Relations.Add throws. Reports with no group mapping carry null there, and null is
            // allowed.
            DataRelation groupToReport = new DataRelation("Reports", 
                data.Tables["ReportGroup"].Columns["ReportGroupID"], 
                data.Tables["Reports"].Columns["ReportGroupID"], true);
            groupToReport.Nested = false;
            data.Relations.Add(groupToReport);

            DataRelation groups = new DataRelation("Groups", 
                data.Tables["ReportGroup"].Columns["ReportGroupID"], 
                data.Tables["ReportGroup"].Columns["ParentID"], true);
            // Nested makes WriteXml place child groups inside their parent group's element.
            // Reports stay at the top level.
            groups.Nested = true;
            data.Relations.Add(groups);

            return data;
        }

        /// <summary>
        /// Get all reports, report groups, report/group relationships, and user favorites.
        /// </summary>
        /// <param name="userId">Current user id</param>
        /// <returns>List of datatables.</returns>
        public static DataSet SelectReportsWithFavorites(string userId, string userGroupId)
        {
            // Passing a null group id skips group-based filtering in SelectReports.
            DataSet data = SelectReports(userGroupId);
            data.Tables.Add(GetFavorites(userId));
            // The favorites table is the last one added, so it is renamed by position.
            data.Tables[data.Tables.Count - 1].TableName = "Favorites";

            // Constraints are off here, so a favorite whose report is missing from Reports does
            // not throw, and duplicate ReportIDs in Reports are tolerated.
            DataRelation favoriteToReport = new DataRelation("Favorites",
                data.Tables["Reports"].Columns["ReportID"],
                data.Tables["Favorites"].Columns["ReportID"],
                false);
            favoriteToReport.Nested = false;
            // Favorites are linked by ReportID only. The favorite's group column is not checked
            // against the report's group.
            data.Relations.Add(favoriteToReport);

            return data;
        }
    

        /// <summary>
        /// Removes all reports from the current users favorites for a certain group
        /// </summary>
        /// <param name="userId">Id of the current user</param>
        public static int ClearReportFavorites(string userId, int reportGroup)
        {
            // Returns the number of favorites deleted. 0 means the user had none in that group.
            string sql = "DELETE FROM CIMSUserFavorites WHERE UPPER(RTRIM(UserID)) = @userId AND FavoriteReportGroup = @reportGroup";
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@userId", DbType.String, userId.Normalize().ToUpperInvariant() ));
            parameters.Add(helper.CreateParameter("@reportGroup", DbType.Int32, reportGroup));

            return helper.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Adds an existing report to the favorites of the current user
        /// </summary>
        public static int AddReportFavorite(string userId, int reportGroupId, int reportId)
        {
            // Duplicate favorites are not checked for. Adding the same report twice inserts a
            // second row, unless the table forbids it.
            string sql = "INSERT INTO CIMSUserFavorites (UserID, FavoriteReportGroup, FavoriteReport) VALUES(@userid, @reportGroupId, @reportId)";
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            // The id is stored normalised but not upper-cased. GetFavorites and
            // ClearReportFavorites still find it, because they compare UPPER(RTRIM(UserID)).
            parameters.Add(helper.CreateParameter("@userId", DbType.String, userId.Normalize()));
            parameters.Add(helper.CreateParameter("@reportGroupId", DbType.Int32, reportGroupId));
            parameters.Add(helper.CreateParameter("@reportId", DbType.Int32, reportId));

            return helper.ExecuteNonQuery(sql, parameters);
        }

        public static DataRow SelectReport(int reportId)
        {
            // The MemberType test sits in the ON clause, so a report with no group mapping is
            // still returned, with null group columns.
            string sql = @"
SELECT * FROM CIMSReport 
LEFT OUTER JOIN CIMSReportToReportGroup
ON CIMSReportToReportGroup.MemberID = CIMSReport.ReportID
AND CIMSReportToReportGroup.MemberType = 'R'
WHERE CIMSReport.ReportID = @reportId";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@reportId", DbType.Int32, reportId));

            DataTable reportTable = helper.GetDataTable(sql, parameters);

            if (reportTable.Rows.Count > 0)
            {
                return reportTable.Rows[0];
            }

            // When the report is missing, a detached row with the table's columns is returned
            // instead of null. It is not added to the table.
            return reportTable.NewRow();
        }

        public static DataTable SelectTemplateReports(string userId)
        {
            // Unlike most lookups here, the user id is not upper-cased, so case matching follows
            // the database collation. Trailing spaces in the stored id are ignored.
            string sql = @"
SELECT * FROM CIMSReport WHERE len(RTrim(ReportTemplateFile)) > 0 AND RTrim(UserID) = @userId";
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@userId", DbType.String, userId.Normalize()));

            return helper.GetDataTable(sql, parameters);
        }


        /// <summary>
        /// Add a report into the database.
        /// </summary>
        /// <returns>The ID of the newly created report, or -1 if a report with the same name already exists.</returns>
        public static int AddReport(string reportName, string reportFile, string reportDescription, string reportTemplateFile, string userId)
        {
            DbHelper helper = new DbHelper();
            List<DbParameter> nameParameters = new List<DbParameter>();
            // The name is upper-cased to match UPPER(ReportName) in the lookup.
            nameParameters.Add(helper.CreateParameter("@ReportName", DbType.String, reportName.ToUpperInvariant()));
            // With no matching name, ExecuteScalar yields null, which Convert.ToInt32 turns into
            // 0. So 0 stands for "name not yet used". The lookup ignores case, but the name is
            // stored with its original case.
            int reportId = Convert.ToInt32( helper.ExecuteScalar("SELECT ReportID FROM CIMSReport WHERE UPPER(ReportName) = @ReportName", nameParameters));
            if (reportId == 0)
            {
                // Runs only when the name is new.
                object nextId = helper.ExecuteScalar("SELECT MAX(ReportID) + 1 FROM CIMSReport");
                // MAX over an empty table returns DBNull, which Convert.ToInt32 would reject. The
                // first report therefore gets ID 1.
                reportId = nextId == DBNull.Value ? 1 : Convert.ToInt32(nextId);
            }
            else
            {
                // The report name must be unique (compared upper-cased). Nothing is inserted when
                // the name is taken.
                return -1;
            }

            string sql = @"
INSERT INTO CIMSReport (ReportID, ReportName, ReportFile, ReportDescription, UserID, ReportTemplateFile) 
values (@ReportId, @ReportName, @ReportFile, @ReportDescription, @UserID, @ReportTemplateFile)";

            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@ReportId", DbType.Int32, reportId));
            parameters.Add(helper.CreateParameter("@ReportName", DbType.String, reportName.Normalize()));
            parameters.Add(helper.CreateParameter("@ReportFile", DbType.String, reportFile.Normalize()));
            parameters.Add(helper.CreateParameter("@ReportDescription", DbType.String, reportDescription.Normalize()));
            parameters.Add(helper.CreateParameter("@UserID", DbType.String, userId.Normalize()));
            parameters.Add(helper.CreateParameter("@ReportTemplateFile", DbType.String, reportTemplateFile.Normalize()));

            helper.ExecuteNonQuery(sql, parameters);

            return reportId;
        }


        /// <summary>
        /// Updates an existing report in the database
        /// </summary>
        public static int UpdateReport(int reportId, string reportName, string reportFile, string reportDescription, string reportTemplateFile)
        {
            DbHelper helper = new DbHelper();

            string sql = @"
UPDATE CIMSReport 
SET ReportName=@ReportName, ReportFile=@ReportFile, ReportDescription=@ReportDescription, 
    ReportTemplateFile=@ReportTemplateFile 
WHERE ReportID=@ReportId";

            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@ReportName", DbType.String, reportName.Normalize()));
            parameters.Add(helper.CreateParameter("@ReportFile", DbType.String, reportFile.Normalize()));
            parameters.Add(helper.CreateParameter("@ReportDescription", DbType.String, reportDescription.Normalize()));
            parameters.Add(helper.CreateParameter("@ReportTemplateFile", DbType.String, reportTemplateFile.Normalize()));
            parameters.Add(helper.CreateParameter("@ReportId", DbType.Int32, reportId));

            // Returns the number of rows changed. 0 means no report has that ID.
            return helper.ExecuteNonQuery(sql, parameters);
        }


        /// <summary>
        /// Remove a report from the database.
        /// </summary>
        public static int RemoveReport(int reportId)
        {
            DbHelper helper = new DbHelper();
            
            string sql = @"DELETE FROM CIMSReport WHERE ReportID = @ReportId";

            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@ReportId", DbType.Int32, reportId));

            // Returns the number of rows deleted. Group and favorite mappings for the report are
            // not touched here.
            return helper.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// add a report to a report group
        /// </summary>
        public static int AddReportToGroup(int reportId, int groupId)
        {
            // MemberType 'R' rows map reports to groups; 'G' rows map groups to parent groups.
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            string sql = @"
SELECT count(*) 
FROM CIMSReportToReportGroup 
WHERE MemberType = 'R' AND MemberID = @reportId";
            parameters.Add(helper.CreateParameter("@reportId", DbType.Int32, reportId));

            // A report belongs to at most one group. An existing 'R' mapping is moved to the new
            // group and keeps its Sequence. Only a report with no mapping gets a new row.
            int reportsInGroup = Convert.ToInt32(helper.ExecuteScalar(sql, parameters));
            if (reportsInGroup == 0)
            {
                int sequence;
                try
                {
                    sql = @"
SELECT MAX(Sequence) + 1 
FROM CIMSReportToReportGroup 
WHERE ReportGroupID = @groupId";
                    // The report-id parameter from the count query is replaced by the group id.
                    parameters.Clear();
                    parameters.Add(helper.CreateParameter("@groupId", DbType.Int32, groupId));
                    sequence = Convert.ToInt32(helper.ExecuteScalar(sql, parameters));
                }
                catch
                {
                    // MAX over a group with no members returns DBNull, and converting it throws.
                    // Landing here gives the first member of a group Sequence 1. Any other failure
                    // of that query also falls back to 1.
                    sequence = 1;
                }

                sql = @"
INSERT INTO CIMSReportToReportGroup
       (MemberID, MemberType, ReportGroupID, Sequence)
values (@reportId, 'R', @groupId, @sequence)";    
                // The list is rebuilt to match the INSERT placeholders.
                parameters.Clear();
                parameters.Add(helper.CreateParameter("@reportId", DbType.Int32, reportId));
                parameters.Add(helper.CreateParameter("@groupId", DbType.Int32, groupId));
                parameters.Add(helper.CreateParameter("@sequence", DbType.Int32, sequence));

            }
            else
            {
                sql = @"
UPDATE CIMSReportToReportGroup 
SET ReportGroupID = @groupId
WHERE MemberType = 'R' AND MemberID = @reportId";    
                // The list is rebuilt to match the UPDATE placeholders.
                parameters.Clear();
                parameters.Add(helper.CreateParameter("@groupId", DbType.Int32, groupId));
                parameters.Add(helper.CreateParameter("@reportId", DbType.Int32, reportId));
            }

            // Returns the number of rows inserted or updated.
            return helper.ExecuteNonQuery(sql, parameters);
        }

        public static int RemoveReportFromGroup(int reportId, int groupId)
        {
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@groupId", DbType.Int32, groupId));
            parameters.Add(helper.CreateParameter("@reportId", DbType.Int32, reportId));
                    
            string sql = @"
DELETE FROM CIMSReportToReportGroup 
WHERE MemberType = 'R' 
AND ReportGroupID = @groupId 
AND MemberID = @reportId";

            // Returns 0 when the report was not mapped to that group.
            return helper.ExecuteNonQuery(sql, parameters);
        }

        public static int SetConfigOption(string name, string value)
        {
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            string sql = @"
SELECT count(*) 
FROM CIMSConfigOptions 
WHERE PropertyName = @name";
            parameters.Add(helper.CreateParameter("@name", DbType.String, name));
            int count = Convert.ToInt32(helper.ExecuteScalar(sql, parameters));
            // An existing option is updated. Otherwise a new one is inserted with PropertyType 1,
            // Sequence 0 and an empty description.
            if (count > 0)
            {
                sql = @"
UPDATE CIMSConfigOptions 
SET PropertyValue = @value 
WHERE PropertyName = @name";    
                // Rebuilt for the UPDATE, which also needs @value.
                parameters.Clear();
                parameters.Add(helper.CreateParameter("@value", DbType.String, value ));
                parameters.Add(helper.CreateParameter("@name", DbType.String, name));
            }
            else
            {
                sql = @"
INSERT INTO CIMSConfigOptions 
(PropertyName, PropertyValue, PropertyType, Sequence, PropertyDescription)
VALUES (@name, @value, 1, 0, '')";
                // Rebuilt for the INSERT, which also needs @value.
                parameters.Clear();
                parameters.Add(helper.CreateParameter("@name", DbType.String, name));
                parameters.Add(helper.CreateParameter("@value", DbType.String, value));
            }

            // Returns the number of rows updated or inserted.
            return helper.ExecuteNonQuery(sql, parameters);
        }

        public static int SetConfigValue(string name, object value)
        {
            // A column name cannot be passed as a parameter, so the name is spliced into the SQL
            // text. Only identifier characters are accepted. A null or non-matching name returns 0
            // and changes nothing.
            if (name == null || !Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                return 0;
            }

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            // There is no WHERE clause, so every row of CIMSConfig gets the value.
            string sql = string.Format("UPDATE CIMSConfig SET {0} = @value", name);
            // This CreateParameter overload takes no DbType, so the value's own type decides how
            // it is sent.
            parameters.Add(helper.CreateParameter("@value", value));

            return helper.ExecuteNonQuery(sql, parameters);
        }

        public static int SetUserPassword(string userId, string passwordHash)
        {
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            // passwordHash is stored as given, so it must be in the form Hash.SHA1 produces;
            // GetUserDataTable compares the two with Equals. Zeroing Password moves the user off
            // the legacy check.
            string sql = "UPDATE CIMSUser SET Password = 0, PASSWORDHASH = @passwordHash WHERE UPPER(RTRIM(UserID)) = @userId";
            parameters.Add(helper.CreateParameter("@passwordHash", DbType.String, passwordHash));
            // The id is upper-cased to match the UPPER(RTRIM(UserID)) comparison.
            parameters.Add(helper.CreateParameter("@userid", DbType.String, userId.ToUpper() ));

            return helper.ExecuteNonQuery(sql, parameters);
        }

        public static DataTable SelectReportDistributionCycles()
        {
            string sql = "SELECT * FROM CIMSReportDistributionCycle";

            DbHelper helper = new DbHelper();

            return helper.GetDataTable(sql);
        }

        public static DataTable SelectReportDistributionCycle(string reportCycleName)
        {
            string sql = "SELECT * FROM CIMSReportDistributionCycle WHERE ReportCycleName = @reportCycleName";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@reportCycleName", DbType.String, reportCycleName));

            return helper.GetDataTable(sql, parameters);
        }

        public static DataTable SelectReportDistributionRequests(int reportCycleID) 
        {
            string sql = "SELECT * FROM CIMSReportDistribution WHERE ReportCycleID = @reportCycleID";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@reportCycleID", DbType.Int32, reportCycleID));

            return helper.GetDataTable(sql, parameters);
        }

        public static DataTable SelectReportDistributionDefaultParameters(int reportCycleID, int reportID)
        {
            // RequestID 0 holds the cycle-wide defaults for a report. Rows for a particular
            // request are read by SelectReportDistributionOverrideParameters.
            string sql = "SELECT * FROM CIMSReportDistributionParm WHERE ReportCycleID = @reportCycleID and RequestID = 0 and ReportID = @reportID";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@reportCycleID", DbType.Int32, reportCycleID));
            parameters.Add(helper.CreateParameter("@reportID", DbType.Int32, reportID));

            return helper.GetDataTable(sql, parameters);
        }

        public static DataTable SelectReportDistributionOverrideParameters(int reportCycleID, int requestID, int reportID)
        {
            string sql = "SELECT * FROM CIMSReportDistributionParm WHERE ReportCycleID = @reportCycleID and RequestID = @requestID and ReportID = @reportID";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@reportCycleID", DbType.Int32, reportCycleID));
            parameters.Add(helper.CreateParameter("@requestID", DbType.Int32, requestID));
            parameters.Add(helper.CreateParameter("@reportID", DbType.Int32, reportID));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get all user groups
        /// </summary>
        /// <returns>User groups</returns>
        public static DataTable SelectUserGroups()
        {
            string sql = "SELECT * FROM CIMSUserGroup";

            DbHelper helper = new DbHelper();

            return helper.GetDataTable(sql);
        }

        /// <summary>
        /// Get all users
        /// </summary>
        /// <returns>Users</returns>
        public static DataTable SelectUsers()
        {
            string sql = "SELECT * FROM CIMSUser";

            DbHelper helper = new DbHelper();

            return helper.GetDataTable(sql);
        }

        /// <summary>
        /// Get all users of a user group
        /// </summary>
        /// <returns>Users</returns>
        public static DataTable SelectUsers(string groupID)
        {
            // Both user and group ids are compared upper-cased, so stored case does not affect the
            // join or the filter.
            string sql = "SELECT * FROM CIMSUser INNER JOIN CIMSUserToUserGroup ON UPPER(CIMSUser.UserID) = UPPER(CIMSUserToUserGroup.UserID) WHERE UPPER(CIMSUserToUserGroup.GroupID) = @groupID";
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@groupID", DbType.String, groupID.Normalize().ToUpperInvariant()));
            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Get a user
        /// </summary>
        /// <returns>Users</returns>
        public static DataTable SelectUser(string userID)
        {
            string sql = "SELECT * FROM CIMSUser WHERE UserID = @userID";

            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(helper.CreateParameter("@userID", DbType.String, userID));

            return helper.GetDataTable(sql, parameters);
        }

        /// <summary>
        /// Retrive the calendar data of fiscal 2 date
        /// </summary>
        public static DataTable FiscalYear2Date()
        {
            // Uses the same fiscal year as FiscalYear().
            return SelectPeriods(getCurrentFiscalYear());
        }
        /// <summary>
        /// Retrive the calendar data of the previous fiscal year
        /// </summary>
        public static DataTable PreviousFiscalYear()
        {
            // The fiscal year before the one getCurrentFiscalYear reports.
            return SelectPeriods(getCurrentFiscalYear() - 1);
        }
        /// <summary>
        /// Retrive the calendar data of the current fiscal year
        /// </summary>
        public static DataTable FiscalYear()
        {
            return SelectPeriods(getCurrentFiscalYear());
        }
        /// <summary>
        /// Get the corrent fiscal year
        /// </summary>
        public static int getCurrentFiscalYear()
        {
            string sql = @"
SELECT PeriodEndDate 
FROM CIMSCalendar 
WHERE year = @year order by Period
";
            DbHelper helper = new DbHelper();
            List<DbParameter> parameters = new List<DbParameter>();
            // Starts from the calendar year, which getCurrentFiscalYear may then move forward by
            // one.
            parameters.Add(helper.CreateParameter("@year", System.Data.DbType.Int32, DateTime.Today.Year));

            DataTable currentYear = helper.GetDataTable(sql, parameters);
            // Calendar rows are ordered by Period, so the last row should be the final period of
            // the year. If that period ended before today, today already belongs to the next
            // fiscal year. For example, if fiscal year N's last period has ended, N + 1 is
            // returned. With no calendar rows for this year, the calendar year is returned.
            if (currentYear.Rows.Count > 0 && (DateTime)currentYear.Rows[currentYear.Rows.Count - 1]["PeriodEndDate".ToUpperInvariant()] < DateTime.Today)
            {
                return DateTime.Today.Year + 1;
            }
            else
            {
                return DateTime.Today.Year;
            }
        }
    }
}
