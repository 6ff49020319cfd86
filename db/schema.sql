-- CYBEZA reporting schema for MariaDB 10.11 (table names are case-sensitive on Linux).
SET NAMES utf8mb4;

CREATE TABLE CIMSConfig (
  OrgName            VARCHAR(128) NOT NULL DEFAULT '',
  AddressLine1       VARCHAR(128) NOT NULL DEFAULT '',
  AddressLine2       VARCHAR(128) NOT NULL DEFAULT '',
  AddressLine3       VARCHAR(128) NOT NULL DEFAULT '',
  AddressLine4       VARCHAR(128) NOT NULL DEFAULT '',
  Use13Periods       CHAR(1)      NOT NULL DEFAULT 'N',
  UseCalendar        CHAR(1)      NOT NULL DEFAULT 'Y',
  LastReportingDate  DATETIME     NOT NULL,
  InvoiceNumber      INT          NOT NULL DEFAULT 0,
  MoneyDecimalPlaces INT          NOT NULL DEFAULT 2
);

CREATE TABLE CIMSConfigOptions (
  PropertyName        VARCHAR(64)  NOT NULL PRIMARY KEY,
  PropertyValue       VARCHAR(255) NOT NULL DEFAULT '',
  PropertyType        INT          NOT NULL DEFAULT 1,
  Sequence            INT          NOT NULL DEFAULT 0,
  PropertyDescription VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE CIMSUser (
  UserID              VARCHAR(32)  NOT NULL PRIMARY KEY,
  UserFullName        VARCHAR(128) NOT NULL DEFAULT '',
  DomainUserName      VARCHAR(128) NULL,
  LDAPUserID          VARCHAR(128) NULL,
  Password            INT          NOT NULL DEFAULT 0,
  PASSWORDHASH        VARCHAR(64)  NULL,
  LastReportingDate   DATETIME     NULL,
  AllowFinModeler     INT          NOT NULL DEFAULT 0,
  TransactionSecurity INT          NOT NULL DEFAULT 0,
  AllowWebConsole     INT          NOT NULL DEFAULT 0
);

CREATE TABLE CIMSUserGroup (
  GroupID   VARCHAR(32)  NOT NULL PRIMARY KEY,
  GroupName VARCHAR(128) NOT NULL DEFAULT '',
  GroupType INT          NOT NULL DEFAULT 1
);

CREATE TABLE CIMSUserToUserGroup (
  UserID  VARCHAR(32) NOT NULL,
  GroupID VARCHAR(32) NOT NULL,
  PRIMARY KEY (UserID, GroupID)
);

CREATE TABLE CIMSUserGroupAccountStructure (
  GroupID              VARCHAR(32) NOT NULL,
  AccountStructureName VARCHAR(32) NOT NULL,
  GroupDefault         INT         NOT NULL DEFAULT 0,
  PRIMARY KEY (GroupID, AccountStructureName)
);

CREATE TABLE CIMSUserGroupAccountCode (
  GroupID     VARCHAR(32)  NOT NULL,
  AccountCode VARCHAR(127) NULL,
  KEY (GroupID)
);

CREATE TABLE CIMSConfigAccountLevel (
  AccountStructureName VARCHAR(32) NOT NULL,
  AccountLevel         INT         NOT NULL,
  AccountName          VARCHAR(64) NOT NULL DEFAULT '',
  AccountLevelDesc     VARCHAR(128) NOT NULL DEFAULT '',
  AccountLength        INT         NOT NULL,
  AccountDelim         VARCHAR(4)  NOT NULL DEFAULT '',
  PRIMARY KEY (AccountStructureName, AccountLevel)
);

CREATE TABLE CIMSClient (
  AccountCode VARCHAR(127) NOT NULL PRIMARY KEY,
  AccountName VARCHAR(128) NOT NULL DEFAULT ''
);

CREATE TABLE CIMSHeadline (
  HeadlineID   INT AUTO_INCREMENT PRIMARY KEY,
  HeadlineDate DATETIME     NOT NULL,
  Headline     VARCHAR(255) NOT NULL,
  HeadlineLink VARCHAR(255) NULL
);

CREATE TABLE CIMSReportGroup (
  ReportGroupID   INT          NOT NULL PRIMARY KEY,
  ReportGroupName VARCHAR(128) NOT NULL,
  ReportGroupDesc VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE CIMSReport (
  ReportID           INT          NOT NULL PRIMARY KEY,
  ReportName         VARCHAR(128) NOT NULL,
  ReportFile         VARCHAR(255) NOT NULL DEFAULT '',
  ReportDescription  VARCHAR(255) NOT NULL DEFAULT '',
  UserID             VARCHAR(32)  NULL,
  ReportTemplateFile VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE CIMSReportToReportGroup (
  MemberID      INT     NOT NULL,
  MemberType    CHAR(1) NOT NULL,
  ReportGroupID INT     NOT NULL,
  Sequence      INT     NOT NULL DEFAULT 0,
  PRIMARY KEY (MemberType, MemberID, ReportGroupID)
);

CREATE TABLE CIMSUserGroupReport (
  GroupID  VARCHAR(32) NOT NULL,
  ReportID INT         NOT NULL,
  PRIMARY KEY (GroupID, ReportID)
);

CREATE TABLE CIMSUserFavorites (
  UserID              VARCHAR(32) NOT NULL,
  FavoriteReportGroup INT         NOT NULL,
  FavoriteReport      INT         NOT NULL,
  DisplayOrder        INT         NOT NULL DEFAULT 0,
  KEY (UserID)
);

CREATE TABLE CIMSIdent (
  IdentNumber      INT          NOT NULL PRIMARY KEY,
  IdentName        VARCHAR(64)  NOT NULL,
  IdentDescription VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE CIMSRate (
  RateCode    VARCHAR(32)   NOT NULL PRIMARY KEY,
  Description VARCHAR(255)  NOT NULL DEFAULT '',
  RateIndex   INT           NOT NULL DEFAULT 0,
  RateTable   VARCHAR(32)   NOT NULL DEFAULT 'STANDARD',
  RateValue   DECIMAL(18,6) NOT NULL DEFAULT 0,
  RateValue5  INT           NOT NULL DEFAULT 0
);

CREATE TABLE CIMSRateIdentifiers (
  RateCode    VARCHAR(32) NOT NULL,
  IdentNumber INT         NOT NULL,
  PRIMARY KEY (RateCode, IdentNumber)
);

CREATE TABLE CIMSRateGroup (
  RateGroup      INT          NOT NULL PRIMARY KEY,
  GroupTitle     VARCHAR(32)  NOT NULL DEFAULT '',
  GroupTitleLong VARCHAR(128) NOT NULL DEFAULT '',
  PrintIndex     INT          NOT NULL DEFAULT 0
);

CREATE TABLE CIMSRateToRateGroup (
  RateCode  VARCHAR(32) NOT NULL,
  RateGroup INT         NOT NULL,
  PRIMARY KEY (RateCode, RateGroup)
);

CREATE TABLE CIMSLoadTracking (
  LoadTrackingUID INT AUTO_INCREMENT PRIMARY KEY,
  StartDate       DATETIME    NOT NULL,
  EndDate         DATETIME    NOT NULL,
  SourceSystem    VARCHAR(64) NOT NULL DEFAULT '',
  SourceFeed      VARCHAR(64) NOT NULL DEFAULT '',
  FileType        VARCHAR(16) NOT NULL DEFAULT 'Detail',
  DateDeleted     DATETIME    NULL,
  DateArchived    DATETIME    NULL
);

CREATE TABLE CIMSCalendar (
  Year            INT  NOT NULL,
  Period          INT  NOT NULL,
  PeriodBeginDate DATE NOT NULL,
  PeriodEndDate   DATE NOT NULL,
  PRIMARY KEY (Year, Period)
);

CREATE TABLE CIMSReportDistributionCycle (
  ReportCycleID   INT          NOT NULL PRIMARY KEY,
  ReportCycleName VARCHAR(64)  NOT NULL UNIQUE,
  ReportCycleDesc VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE CIMSReportDistribution (
  ReportCycleID INT          NOT NULL,
  RequestID     INT          NOT NULL,
  ReportID      INT          NOT NULL,
  OutputFormat  VARCHAR(16)  NOT NULL DEFAULT 'PDF',
  Recipient     VARCHAR(255) NOT NULL DEFAULT '',
  PRIMARY KEY (ReportCycleID, RequestID)
);

CREATE TABLE CIMSReportDistributionParm (
  ReportCycleID INT          NOT NULL,
  RequestID     INT          NOT NULL,
  ReportID      INT          NOT NULL,
  ParmName      VARCHAR(64)  NOT NULL,
  ParmValue     VARCHAR(255) NOT NULL DEFAULT '',
  PRIMARY KEY (ReportCycleID, RequestID, ReportID, ParmName)
);

CREATE TABLE CIMSUsage (
  AccountCode VARCHAR(32)   NOT NULL,
  UsageDate   DATE          NOT NULL,
  RateCode    VARCHAR(32)   NOT NULL,
  Units       DECIMAL(12,2) NOT NULL DEFAULT 0,
  KEY (AccountCode, UsageDate)
);

-- SQL Server LEN(): character length without trailing blanks (NULL stays NULL).
CREATE FUNCTION LEN(s TEXT) RETURNS INT DETERMINISTIC NO SQL
  RETURN CHAR_LENGTH(RTRIM(s));

CREATE PROCEDURE CIMSRateTotals(IN AccountCode VARCHAR(32)) READS SQL DATA
  SELECT RateCode, SUM(Units) AS TotalUnits
  FROM CIMSUsage
  WHERE CIMSUsage.AccountCode = AccountCode
  GROUP BY RateCode
  ORDER BY RateCode;
