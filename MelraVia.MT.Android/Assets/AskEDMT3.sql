-- The device database, AskEDMT3.db3: the build makes it from this file into the app's assets.
-- Every table and column that the data layer (MelraVia.MT.Mobile.Data/DAL.cs) reads and writes, and one tblConfig row.
CREATE TABLE tblConfig (iDeviceID INT NOT NULL, nName NVARCHAR(50), nServerUri NVARCHAR(255), DefaultElectionID INT NULL, DataVersion NVARCHAR(10) NULL, SchemaVersion NVARCHAR(10) NULL);
INSERT INTO tblConfig (iDeviceID, nName, nServerUri, DefaultElectionID, DataVersion, SchemaVersion) VALUES (0, 'MT', '', NULL, '1.0', '1.0');

CREATE TABLE tblTxQueue (iTxID INT PRIMARY KEY, iActionID INT, iUserID INT, dtCreatedOn DATETIME, nData TEXT);

CREATE TABLE tblUsers (iUserID INT PRIMARY KEY, nName NVARCHAR(50), nPassword NVARCHAR(50), iLocationID INT, nLoginID NVARCHAR(50), iRoleID INT);
CREATE TABLE tblEvents (iEventID INT PRIMARY KEY, nName NVARCHAR(50), iEventAction INT, iActionID INT NULL);
CREATE TABLE tblRoleEvents (iRoleID INT, iEventID INT);
CREATE TABLE tblActions (iActionID INT PRIMARY KEY, nName NVARCHAR(50), iTargetStatusID INT, iTargetLocationID INT, nInstructions NVARCHAR(255), nExplanation NVARCHAR(255));
CREATE TABLE tblRoleActions (iRoleID INT, iActionID INT, iSortOrder INT);
CREATE TABLE tblFlags (iFlagID INT PRIMARY KEY, nName NVARCHAR(50));
CREATE TABLE tblActionFlags (iActionID INT, iFlagID INT, iSortOrder INT);
CREATE TABLE tblActionStatusLocation (iActionID INT, iStatusID INT, iLocationID INT);
CREATE TABLE tblStatus (iStatusID INT PRIMARY KEY, nName NVARCHAR(50));

CREATE TABLE tblElections (iElectionID INT PRIMARY KEY, nName NVARCHAR(50));
CREATE TABLE tblLocationGroups (iLocationGroupID INT PRIMARY KEY, nName NVARCHAR(50), iElectionID INT NULL);
CREATE TABLE tblLocations (iLocationID INT PRIMARY KEY, nName NVARCHAR(50), nDetails NVARCHAR(255), iLocationTypeID INT, iLocationGroupID INT, nTag NVARCHAR(50), nBarcode NVARCHAR(50));
CREATE TABLE tblElectionLocation (iElectionID INT, iLocationID INT);
CREATE TABLE tblAssignedLocation_Election (iJoinID INTEGER PRIMARY KEY, iItemID INT NULL, iLocationID INT, iElectionID INT);

CREATE TABLE tblItemTypes (iItemTypeID INT PRIMARY KEY, nName NVARCHAR(50), iCategory INT);
CREATE TABLE tblItemGroups (iItemGroupID INT PRIMARY KEY, nName NVARCHAR(50));
CREATE TABLE tblItems (iItemID INT PRIMARY KEY, nTag NVARCHAR(50), nName NVARCHAR(50), iItemTypeID INT, iItemGroupID INT, iLevel INT, iPysicalLocationID INT, iStatusID INT, iParentItemID INT NULL, nSeal1 NVARCHAR(50), nSeal2 NVARCHAR(50), nSeal3 NVARCHAR(50), nSeal4 NVARCHAR(50), dLastScan DATETIME NULL, dVerifyDate DATETIME NULL, iHomeLocationID INT);
CREATE TABLE tblAttributes (iAttributeID INT PRIMARY KEY, nName NVARCHAR(50), nDescription NVARCHAR(255), nInstruction NVARCHAR(255), nTitle NVARCHAR(50), bRequiredOnScan BIT, nMask NVARCHAR(50), nRegEx NVARCHAR(255));
CREATE TABLE tblItemAttributes (iItemID INT, iAttributeID INT, nValue NVARCHAR(255));
