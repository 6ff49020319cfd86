-- Minimal CYBEZA seed. Dates are computed from CURDATE() so the data never ages.
SET NAMES utf8mb4;
SET @som = CURDATE() - INTERVAL (DAYOFMONTH(CURDATE()) - 1) DAY;   -- first day of current month
SET @prev = @som - INTERVAL 1 MONTH;                                -- first day of previous month

INSERT INTO CIMSConfig (OrgName, AddressLine1, AddressLine2, AddressLine3, AddressLine4,
  Use13Periods, UseCalendar, LastReportingDate, InvoiceNumber, MoneyDecimalPlaces)
VALUES ('Cybeza Demo Org', '1 Main Street', 'Suite 100', 'Springfield', 'USA',
  'N', 'Y', LAST_DAY(@prev), 1000, 2);

INSERT INTO CIMSConfigOptions (PropertyName, PropertyValue, PropertyType, Sequence, PropertyDescription) VALUES
 ('AuthSrc', 'Header', 1, 1, 'Authentication source'),
 ('AuthName', 'REMOTE_USER', 1, 2, 'Authentication header/variable name'),
 ('UseLDAPinWWR', 'N', 1, 3, 'Authenticate web users via LDAP'),
 ('LastSortedSequenceCharacter', 'z', 1, 4, 'Last character of sort sequences'),
 ('LocationStandardReports', 'TALDAVEL_HOME\\Reports', 1, 5, 'Standard reports folder'),
 ('LocationCustomReports', 'TALDAVEL_HOME\\Reports\\Custom', 1, 6, 'Custom reports folder'),
 ('LocationSavedReports', 'TALDAVEL_HOME\\Reports\\Saved', 1, 7, 'Saved reports folder'),
 ('CustomReportGroupID', '10', 1, 8, 'Report group for custom reports'),
 ('CustomSpreadsheetGroupID', '3', 1, 9, 'Report group for custom spreadsheets'),
 ('SessionTimeoutMinutes', '30', 1, 10, 'Web session timeout'),
 ('TALDAVELServerURL', 'localhost:16311', 1, 11, 'TALDAVEL server host:port'),
 ('ReportAccessSecurity', 'N', 1, 12, 'Restrict reports by user group'),
 ('AccountParameterSelectionLevel', '1', 1, 13, 'Account level offered in report parameters'),
 ('WebDrilldownReport', 'ClientDetail', 1, 14, 'Drilldown report'),
 ('WebLogFileLocation', 'logs', 1, 15, 'Web log folder'),
 ('WebLogIPAddressToSkip', '', 1, 16, 'IP address not logged'),
 ('WebSecureLogin', 'N', 1, 17, 'Use HTTPS for login'),
 ('WebAllowPasswordChange', 'Y', 1, 18, 'Users may change password'),
 ('WebMinimumLicenseUsage', 'N', 1, 19, 'Minimum license usage'),
 ('WebAccountCodeListNoName', 'N', 1, 20, 'Account list without names'),
 ('ProcessDefinitionPath', 'TALDAVEL_HOME\\Processes', 1, 21, 'Process definitions folder'),
 ('InvoiceNumberAutomation', 'N', 1, 22, 'Automatic invoice numbers'),
 ('IntranetAutoLogin', 'N', 1, 23, 'Log in with the domain user'),
 ('WebSecurePort', '443', 1, 24, 'HTTPS port'),
 ('ClientDropdownExactLen', 'N', 1, 25, 'Client list only exact length accounts'),
 ('DrilldownUpgraded', 'Y', 1, 26, 'Drilldown reports upgraded'),
 ('WebDrilldownRateGroupReport', 'ClientUsage', 1, 27, 'Rate group drilldown report'),
 ('EnableOpenInExcel', 'Y', 1, 28, 'Offer Open in Excel'),
 ('WebReportScriptTimeout', '300', 1, 29, 'Report query timeout (s)'),
 ('WebLCID', '1033', 1, 30, 'Web locale id'),
 ('PortNumber', '80', 1, 31, 'Web port'),
 ('CrystalRelease', '85', 1, 32, 'Crystal release'),
 ('CrystalRASServer', 'localhost', 1, 33, 'Crystal RAS server');

-- admin / secret (SHA-1); legacy / oldpass (PJW hash, PASSWORDHASH NULL)
INSERT INTO CIMSUser (UserID, UserFullName, DomainUserName, LDAPUserID, Password, PASSWORDHASH,
  LastReportingDate, AllowFinModeler, TransactionSecurity, AllowWebConsole) VALUES
 ('admin', 'Ada Admin', 'CORP\\admin', 'ldapadmin', 0, LOWER(SHA1('secret')), LAST_DAY(@prev), 9, 9, 9),
 ('legacy', 'Leo Legacy', 'CORP\\legacy', NULL, 103508179, NULL, NULL, 0, 0, 0);

INSERT INTO CIMSUserGroup (GroupID, GroupName, GroupType) VALUES
 ('ADMINS', 'Administrators', 9), ('USERS', 'Client users', 1);
INSERT INTO CIMSUserToUserGroup (UserID, GroupID) VALUES ('admin', 'ADMINS'), ('legacy', 'USERS');
INSERT INTO CIMSUserGroupAccountStructure (GroupID, AccountStructureName, GroupDefault) VALUES
 ('ADMINS', 'STANDARD', 1), ('ADMINS', 'REGION', 0), ('USERS', 'REGION', 1);
INSERT INTO CIMSConfigAccountLevel (AccountStructureName, AccountLevel, AccountName, AccountLevelDesc, AccountLength, AccountDelim) VALUES
 ('STANDARD', 1, 'Company', 'Company code', 2, ''),
 ('STANDARD', 2, 'Client', 'Client account', 4, ''),
 ('REGION', 1, 'Region', 'Region code', 2, ''),
 ('REGION', 2, 'Office', 'Office account', 4, '');
-- NULL account code = all records (see COALESCE(..., 'ALL RECORDS') in GetClientListForUser)
INSERT INTO CIMSUserGroupAccountCode (GroupID, AccountCode) VALUES ('ADMINS', NULL), ('USERS', 'AB');
INSERT INTO CIMSClient (AccountCode, AccountName) VALUES
 ('AB', 'AB Group'), ('AB01', 'Abbot Ltd'), ('AB02', 'Abacus Inc'), ('CD01', 'Cedar plc');

-- Root groups 1 (Reports), 2 (Graphs), 3 (Spreadsheets) are added by SelectReports itself.
INSERT INTO CIMSReportGroup (ReportGroupID, ReportGroupName, ReportGroupDesc) VALUES
 (10, 'Client Reports', 'Reports per client'), (20, 'Usage Graphs', 'Usage charts');
INSERT INTO CIMSReport (ReportID, ReportName, ReportFile, ReportDescription, UserID, ReportTemplateFile) VALUES
 (1, 'Client Usage', 'ClientUsage', 'Usage totals by rate for a client', 'admin', ''),
 (2, 'Client Detail', 'ClientDetail', 'Detailed usage for a client', 'admin', '');
INSERT INTO CIMSReportToReportGroup (MemberID, MemberType, ReportGroupID, Sequence) VALUES
 (10, 'G', 1, 1), (20, 'G', 2, 1), (1, 'R', 10, 1), (2, 'R', 1, 2);
INSERT INTO CIMSUserGroupReport (GroupID, ReportID) VALUES ('ADMINS', 1);
INSERT INTO CIMSUserFavorites (UserID, FavoriteReportGroup, FavoriteReport, DisplayOrder) VALUES ('admin', 10, 1, 1);

INSERT INTO CIMSIdent (IdentNumber, IdentName, IdentDescription) VALUES
 (1, 'Account_Code', 'Account Code'), (2, 'Server', 'Server Name'), (3, 'User', 'User ID');
INSERT INTO CIMSRate (RateCode, Description, RateIndex, RateTable, RateValue, RateValue5) VALUES
 ('CPU', 'CPU Hours', 1, 'STANDARD', 1.50, 2),
 ('DISK', 'Disk GB Days', 2, 'STANDARD', 0.05, 2),
 ('NET', 'Network GB', 3, 'STANDARD', 0.10, 2),
 ('PRINT', 'Pages Printed', 4, 'STANDARD', 0.02, 0);
INSERT INTO CIMSRateGroup (RateGroup, GroupTitle, GroupTitleLong, PrintIndex) VALUES
 (1, 'Compute', 'Compute Services', 1), (2, 'Storage', 'Storage and Network', 2), (3, 'Output', 'Printing', 3);
INSERT INTO CIMSRateToRateGroup (RateCode, RateGroup) VALUES
 ('CPU', 1), ('DISK', 2), ('NET', 2), ('PRINT', 3);
INSERT INTO CIMSRateIdentifiers (RateCode, IdentNumber) VALUES
 ('CPU', 1), ('CPU', 2), ('DISK', 1), ('DISK', 2), ('NET', 1), ('NET', 3);

INSERT INTO CIMSLoadTracking (StartDate, EndDate, SourceSystem, SourceFeed, FileType) VALUES
 (@prev, LAST_DAY(@prev), 'UNIX', 'UNIXFS', 'Detail'),
 (@som, CURDATE(), 'UNIX', 'UNIXFS', 'Detail');

INSERT INTO CIMSReportDistributionCycle (ReportCycleID, ReportCycleName, ReportCycleDesc) VALUES
 (1, 'MONTHLY', 'Monthly client reports');
INSERT INTO CIMSReportDistribution (ReportCycleID, RequestID, ReportID, OutputFormat, Recipient) VALUES
 (1, 1, 1, 'PDF', 'admin@example.com');
INSERT INTO CIMSReportDistributionParm (ReportCycleID, RequestID, ReportID, ParmName, ParmValue) VALUES
 (1, 0, 1, 'AccountCode', 'AB01'), (1, 0, 1, 'Period', 'PREVIOUS'), (1, 1, 1, 'AccountCode', 'CD01');

INSERT INTO CIMSHeadline (HeadlineDate, Headline, HeadlineLink) VALUES
 (CURDATE() - INTERVAL 7 DAY, 'Welcome to Cybeza web reporting', NULL),
 (CURDATE(), 'Previous month usage has been loaded', 'Default.aspx');

-- Monthly periods for previous, current and next year
INSERT INTO CIMSCalendar (Year, Period, PeriodBeginDate, PeriodEndDate)
WITH RECURSIVE m(n) AS (SELECT 0 UNION ALL SELECT n + 1 FROM m WHERE n < 35)
SELECT YEAR(d), MONTH(d), d, LAST_DAY(d)
FROM (SELECT MAKEDATE(YEAR(CURDATE()) - 1, 1) + INTERVAL n MONTH AS d FROM m) months;

INSERT INTO CIMSUsage (AccountCode, UsageDate, RateCode, Units) VALUES
 ('AB01', @prev + INTERVAL 4 DAY, 'CPU', 10.50),
 ('AB01', @prev + INTERVAL 9 DAY, 'DISK', 100.00),
 ('AB01', @som, 'CPU', 4.25),
 ('AB01', @som, 'NET', 2.00),
 ('CD01', @prev + INTERVAL 2 DAY, 'CPU', 7.00),
 ('CD01', @som, 'DISK', 50.00),
 ('CD01', @som, 'PRINT', 120.00);
