-- NetCim database (SQLite). Create it with: sqlite3 NetCim.db < NetCimDatabase.sql
CREATE TABLE Action (ID INTEGER PRIMARY KEY, Name nvarchar COLLATE NOCASE UNIQUE, Description nvarchar, PowerShellCodeBlock nvarchar, RebootAfterExecution bit NOT NULL, PackageID nvarchar NOT NULL COLLATE NOCASE REFERENCES Package, CreationTime datetime NOT NULL, PackageDistributionState int);
CREATE TABLE ActionAssignment (ID INTEGER PRIMARY KEY, DeploymentSequenceID int NOT NULL REFERENCES DeploymentSequence, ActionID int NOT NULL REFERENCES Action, SequenceOrder int NOT NULL);
CREATE TABLE BootImage (ID INTEGER PRIMARY KEY, Name nvarchar COLLATE NOCASE UNIQUE, Description nvarchar, IsDefault bit NOT NULL, PackageID nvarchar NOT NULL COLLATE NOCASE REFERENCES Package, CreationTime datetime NOT NULL, PackageDistributionState int);
CREATE TABLE ContentServer (ID INTEGER PRIMARY KEY, InternalName nvarchar COLLATE NOCASE UNIQUE, InternalSslEnabled bit NOT NULL, ExternalName nvarchar, ExternalSslEnabled bit NOT NULL, Description nvarchar, CreationTime datetime NOT NULL, BusinessStartTimeTicks integer, BusinessEndTimeTicks integer, PackageDistributionState int DEFAULT 1);
CREATE TABLE ContentServerAssignment (ID INTEGER PRIMARY KEY, HostGroupID int NOT NULL REFERENCES HostGroup, ContentServerID int NOT NULL REFERENCES ContentServer, PriorityOrder int NOT NULL);
CREATE TABLE DeploymentSequence (ID INTEGER PRIMARY KEY, VirtualOSVersionID int NOT NULL REFERENCES VirtualOSVersion, Name nvarchar COLLATE NOCASE UNIQUE, Description nvarchar, UnattendXml nvarchar, CreationTime datetime NOT NULL);
CREATE TABLE DeploymentSequenceAssignment (ID INTEGER PRIMARY KEY, HostGroupID int NOT NULL REFERENCES HostGroup, DeploymentSequenceID int NOT NULL REFERENCES DeploymentSequence, BootOrder int NOT NULL, AutoRecoveryEnabled bit NOT NULL, HostNamePrefix nvarchar, HostNameSuffix nvarchar, DataPartitionDriveLetter nvarchar, DataPartitionSize int);
CREATE TABLE DistributedPackage (ID INTEGER PRIMARY KEY, PackageID nvarchar NOT NULL COLLATE NOCASE REFERENCES Package, Revision int NOT NULL, ContentServerID int NOT NULL REFERENCES ContentServer, State int NOT NULL, StateTime datetime NOT NULL, ErrorMessage nvarchar, UNIQUE (PackageID, ContentServerID));
CREATE TABLE DriverCollection (ID INTEGER PRIMARY KEY, HardwareTypeID int NOT NULL REFERENCES HardwareType, PackageID nvarchar NOT NULL COLLATE NOCASE REFERENCES Package, OSVersion int NOT NULL, OSArchitecture int NOT NULL, CreationTime datetime NOT NULL, PackageDistributionState int, Name nvarchar COLLATE NOCASE, UNIQUE (HardwareTypeID, OSVersion, OSArchitecture));
CREATE TABLE HardwareType (ID INTEGER PRIMARY KEY, Name nvarchar COLLATE NOCASE UNIQUE, Description nvarchar, CreationTime datetime NOT NULL);
CREATE TABLE Host (ID INTEGER PRIMARY KEY, HostGroupID int NOT NULL REFERENCES HostGroup, HardwareTypeID int NOT NULL REFERENCES HardwareType, Name nvarchar COLLATE NOCASE UNIQUE, BiosGuid uniqueidentifier NOT NULL UNIQUE, ConfigChanged bit NOT NULL, CreationTime datetime NOT NULL, State int NOT NULL);
CREATE TABLE HostGroup (ID INTEGER PRIMARY KEY, Name nvarchar COLLATE NOCASE UNIQUE, Description nvarchar, NativeBootEnabled bit NOT NULL, BootMenuTimeout int NOT NULL, HostPassword nvarchar, CreationTime datetime NOT NULL, State int NOT NULL);
CREATE TABLE HostGroupBroadcastAddress (ID INTEGER PRIMARY KEY, HostGroupID int NOT NULL REFERENCES HostGroup, BroadcastAddress blob, Enabled bit NOT NULL, UserDefined bit NOT NULL, CreationTime datetime NOT NULL);
CREATE TABLE HostGroupPermission (ID INTEGER PRIMARY KEY, PermissionProfileID int NOT NULL REFERENCES PermissionProfile, HostGroupID int NOT NULL REFERENCES HostGroup);
CREATE TABLE HostJob (ID INTEGER PRIMARY KEY, HostID int NOT NULL REFERENCES Host, Name nvarchar COLLATE NOCASE, Type int NOT NULL, Rebuild bit NOT NULL, WakeOnLanEnabled bit NOT NULL, MulticastEnabled bit NOT NULL, AvailableTime datetime NOT NULL, State int NOT NULL, LastState int NOT NULL, Arguments nvarchar, CreationTime datetime NOT NULL, PushedToHost bit NOT NULL, ShutdownEnabled bit NOT NULL);
CREATE TABLE IPConfiguration (ID INTEGER PRIMARY KEY, NetworkInterfaceID int NOT NULL REFERENCES NetworkInterface, Address blob, SubnetMask blob, CreationTime datetime NOT NULL, ModificationTime datetime NOT NULL);
CREATE TABLE Log (ID INTEGER PRIMARY KEY, LogTime datetime NOT NULL, CreationTime datetime NOT NULL, SystemName nvarchar COLLATE NOCASE, UserName nvarchar COLLATE NOCASE, LogLevel int NOT NULL, Application nvarchar COLLATE NOCASE, Logger nvarchar COLLATE NOCASE, Message nvarchar COLLATE NOCASE, Exception nvarchar COLLATE NOCASE);
CREATE TABLE NetworkInterface (ID INTEGER PRIMARY KEY, HostID int NOT NULL REFERENCES Host, Name nvarchar COLLATE NOCASE, Description nvarchar COLLATE NOCASE, MacAddress blob, CreationTime datetime NOT NULL);
CREATE TABLE Option (ID INTEGER PRIMARY KEY, VariableID int NOT NULL REFERENCES Variable, Name nvarchar COLLATE NOCASE, DisplayName nvarchar, SortOrder int NOT NULL, IsDefault bit NOT NULL);
CREATE TABLE Package (ID nvarchar NOT NULL COLLATE NOCASE PRIMARY KEY, Revision int NOT NULL, RevisionTime datetime NOT NULL, EntityType int, EntityID int, EntityName nvarchar COLLATE NOCASE);
CREATE TABLE PackageResource (ID INTEGER PRIMARY KEY, PackageID nvarchar NOT NULL COLLATE NOCASE REFERENCES Package ON DELETE CASCADE, Path nvarchar, Type int NOT NULL, Size integer, ModifiedTime datetime);
CREATE TABLE PermissionProfile (ID INTEGER PRIMARY KEY, SID nvarchar COLLATE NOCASE UNIQUE, HasAccessToAllHostGroups bit NOT NULL, Roles int NOT NULL, CreationTime datetime NOT NULL);
CREATE TABLE Revision (ID INTEGER PRIMARY KEY, Date datetime NOT NULL, RevisionNumber int NOT NULL);
CREATE TABLE Setting (ID INTEGER PRIMARY KEY, Name nvarchar COLLATE NOCASE UNIQUE, Value nvarchar, IsReadOnly bit NOT NULL);
CREATE TABLE SystemAction (ID INTEGER PRIMARY KEY, Name nvarchar COLLATE NOCASE UNIQUE, Description nvarchar, PowerShellCodeBlock nvarchar, RebootAfterExecution bit NOT NULL, PackageID nvarchar NOT NULL COLLATE NOCASE REFERENCES Package, CreationTime datetime NOT NULL, PackageDistributionState int);
CREATE TABLE Variable (ID INTEGER PRIMARY KEY, DeploymentSequenceID int NOT NULL REFERENCES DeploymentSequence, Type int NOT NULL, Name nvarchar COLLATE NOCASE, DisplayName nvarchar, Description nvarchar, SortOrder int NOT NULL, Value nvarchar);
CREATE TABLE VariableValue (ID INTEGER PRIMARY KEY, HostID int NOT NULL REFERENCES Host, VariableID int NOT NULL REFERENCES Variable, Value nvarchar, CreationTime datetime NOT NULL);
CREATE TABLE VirtualOS (ID INTEGER PRIMARY KEY, Name nvarchar COLLATE NOCASE UNIQUE, Description nvarchar, OSVersion int NOT NULL, OSArchitecture int NOT NULL, PackageID nvarchar NOT NULL COLLATE NOCASE REFERENCES Package, CreationTime datetime NOT NULL, ModifiedTime datetime NOT NULL, PackageDistributionState int);
CREATE TABLE VirtualOSVersion (ID INTEGER PRIMARY KEY, VirtualOSID int NOT NULL REFERENCES VirtualOS, Description nvarchar, Version int NOT NULL, CreationTime datetime NOT NULL, ModifiedTime datetime NOT NULL);
-- Packages each host deploys: the default boot image, and per assigned sequence its virtual OS, its actions and the driver collection for the host's hardware type and that OS.
CREATE VIEW HostPackage AS WITH q AS (SELECT h.ID AS HostID, h.HostGroupID, h.HardwareTypeID, a.DeploymentSequenceID, o.PackageID, o.OSVersion, o.OSArchitecture FROM Host h JOIN DeploymentSequenceAssignment a ON a.HostGroupID = h.HostGroupID JOIN DeploymentSequence s ON s.ID = a.DeploymentSequenceID JOIN VirtualOSVersion v ON v.ID = s.VirtualOSVersionID JOIN VirtualOS o ON o.ID = v.VirtualOSID)
 SELECT h.ID AS HostID, h.HostGroupID, b.PackageID FROM Host h JOIN BootImage b ON b.IsDefault = 1
 UNION SELECT HostID, HostGroupID, PackageID FROM q
 UNION SELECT q.HostID, q.HostGroupID, x.PackageID FROM q JOIN ActionAssignment aa ON aa.DeploymentSequenceID = q.DeploymentSequenceID JOIN Action x ON x.ID = aa.ActionID
 UNION SELECT q.HostID, q.HostGroupID, c.PackageID FROM q JOIN DriverCollection c ON c.HardwareTypeID = q.HardwareTypeID AND c.OSVersion = q.OSVersion AND c.OSArchitecture = q.OSArchitecture;
CREATE VIEW AllocatedPackage AS SELECT DISTINCT a.ContentServerID, p.ID AS PackageID, p.Revision AS PackageRevision FROM ContentServerAssignment a JOIN HostPackage hp ON hp.HostGroupID = a.HostGroupID JOIN Package p ON p.ID = hp.PackageID;
CREATE VIEW DistributedPackageSummary AS SELECT d.ID, d.PackageID, p.Revision AS PackageRevision, d.ContentServerID, c.InternalName AS ContentServerName, d.Revision, d.State, d.StateTime, d.ErrorMessage, p.EntityID, p.EntityType, p.EntityName,
 EXISTS (SELECT 1 FROM AllocatedPackage a WHERE a.ContentServerID = d.ContentServerID AND a.PackageID = d.PackageID) AS IsAllocated FROM DistributedPackage d JOIN Package p ON p.ID = d.PackageID JOIN ContentServer c ON c.ID = d.ContentServerID;
-- Distribution summary of a package (PackageDistributionSummaryState): 1 no distribution, 8 one failed, 4 all distributed, else 2.
CREATE VIEW PackageState AS SELECT p.ID AS PackageID, CASE WHEN COUNT(d.ID) = 0 THEN 1 WHEN MAX(d.State = 16) THEN 8 WHEN MIN(d.State = 8) THEN 4 ELSE 2 END AS State FROM Package p LEFT JOIN DistributedPackage d ON d.PackageID = p.ID GROUP BY p.ID;
-- Values the code only reads: inserting (PackageID, ContentServerID) here refreshes DriverCollection.Name, Package.Entity* and the PackageDistributionState columns.
CREATE VIEW PackageChange AS SELECT NULL AS PackageID, NULL AS ContentServerID;
CREATE TRIGGER PackageChange INSTEAD OF INSERT ON PackageChange BEGIN
UPDATE DriverCollection SET Name = (SELECT Name FROM HardwareType WHERE ID = HardwareTypeID) || ' ' || CASE OSVersion WHEN 1 THEN 'Windows 7' WHEN 2 THEN 'Windows 8' WHEN 4 THEN 'Windows 8.1' WHEN 8 THEN 'Windows 10' WHEN 16 THEN 'Windows Server 2008 R2' WHEN 32 THEN 'Windows Server 2012' WHEN 64 THEN 'Windows Server 2012 R2' WHEN 128 THEN 'Windows Server 10' END || ' ' || CASE OSArchitecture WHEN 1 THEN 'x86' WHEN 2 THEN 'x64' END WHERE PackageID = NEW.PackageID;
UPDATE Package SET (EntityType, EntityID, EntityName) = (SELECT t, i, n FROM (SELECT PackageID AS p, 2 AS t, ID AS i, Name AS n FROM VirtualOS UNION ALL SELECT PackageID, 4, ID, Name FROM Action UNION ALL SELECT PackageID, 8, ID, Name FROM DriverCollection UNION ALL SELECT PackageID, 16, ID, Name FROM BootImage UNION ALL SELECT PackageID, 32, ID, Name FROM SystemAction) WHERE p = Package.ID) WHERE ID = NEW.PackageID;
UPDATE Action SET PackageDistributionState = (SELECT State FROM PackageState WHERE PackageID = NEW.PackageID) WHERE PackageID = NEW.PackageID;
UPDATE BootImage SET PackageDistributionState = (SELECT State FROM PackageState WHERE PackageID = NEW.PackageID) WHERE PackageID = NEW.PackageID;
UPDATE DriverCollection SET PackageDistributionState = (SELECT State FROM PackageState WHERE PackageID = NEW.PackageID) WHERE PackageID = NEW.PackageID;
UPDATE SystemAction SET PackageDistributionState = (SELECT State FROM PackageState WHERE PackageID = NEW.PackageID) WHERE PackageID = NEW.PackageID;
UPDATE VirtualOS SET PackageDistributionState = (SELECT State FROM PackageState WHERE PackageID = NEW.PackageID) WHERE PackageID = NEW.PackageID;
UPDATE ContentServer SET PackageDistributionState = (SELECT CASE WHEN COUNT(d.ID) = 0 THEN 1 WHEN MAX(d.State = 16) THEN 8 WHEN MIN(d.State = 8) THEN 4 ELSE 2 END FROM DistributedPackage d WHERE d.ContentServerID = NEW.ContentServerID) WHERE ID = NEW.ContentServerID;
END;
CREATE TRIGGER Action_Insert AFTER INSERT ON Action BEGIN INSERT INTO PackageChange VALUES (NEW.PackageID, NULL); END;
CREATE TRIGGER Action_Update AFTER UPDATE OF Name, PackageID ON Action BEGIN INSERT INTO PackageChange SELECT OLD.PackageID, NULL UNION SELECT NEW.PackageID, NULL; END;
CREATE TRIGGER Action_Delete AFTER DELETE ON Action BEGIN INSERT INTO PackageChange VALUES (OLD.PackageID, NULL); END;
CREATE TRIGGER BootImage_Insert AFTER INSERT ON BootImage BEGIN INSERT INTO PackageChange VALUES (NEW.PackageID, NULL); END;
CREATE TRIGGER BootImage_Update AFTER UPDATE OF Name, PackageID ON BootImage BEGIN INSERT INTO PackageChange SELECT OLD.PackageID, NULL UNION SELECT NEW.PackageID, NULL; END;
CREATE TRIGGER BootImage_Delete AFTER DELETE ON BootImage BEGIN INSERT INTO PackageChange VALUES (OLD.PackageID, NULL); END;
CREATE TRIGGER DriverCollection_Insert AFTER INSERT ON DriverCollection BEGIN INSERT INTO PackageChange VALUES (NEW.PackageID, NULL); END;
CREATE TRIGGER DriverCollection_Update AFTER UPDATE OF HardwareTypeID, OSVersion, OSArchitecture, PackageID ON DriverCollection BEGIN INSERT INTO PackageChange SELECT OLD.PackageID, NULL UNION SELECT NEW.PackageID, NULL; END;
CREATE TRIGGER DriverCollection_Delete AFTER DELETE ON DriverCollection BEGIN INSERT INTO PackageChange VALUES (OLD.PackageID, NULL); END;
CREATE TRIGGER SystemAction_Insert AFTER INSERT ON SystemAction BEGIN INSERT INTO PackageChange VALUES (NEW.PackageID, NULL); END;
CREATE TRIGGER SystemAction_Update AFTER UPDATE OF Name, PackageID ON SystemAction BEGIN INSERT INTO PackageChange SELECT OLD.PackageID, NULL UNION SELECT NEW.PackageID, NULL; END;
CREATE TRIGGER SystemAction_Delete AFTER DELETE ON SystemAction BEGIN INSERT INTO PackageChange VALUES (OLD.PackageID, NULL); END;
CREATE TRIGGER VirtualOS_Insert AFTER INSERT ON VirtualOS BEGIN INSERT INTO PackageChange VALUES (NEW.PackageID, NULL); END;
CREATE TRIGGER VirtualOS_Update AFTER UPDATE OF Name, PackageID ON VirtualOS BEGIN INSERT INTO PackageChange SELECT OLD.PackageID, NULL UNION SELECT NEW.PackageID, NULL; END;
CREATE TRIGGER VirtualOS_Delete AFTER DELETE ON VirtualOS BEGIN INSERT INTO PackageChange VALUES (OLD.PackageID, NULL); END;
CREATE TRIGGER HardwareType_Update AFTER UPDATE OF Name ON HardwareType BEGIN INSERT INTO PackageChange SELECT PackageID, NULL FROM DriverCollection WHERE HardwareTypeID = NEW.ID; END;
CREATE TRIGGER DistributedPackage_Insert AFTER INSERT ON DistributedPackage BEGIN INSERT INTO PackageChange VALUES (NEW.PackageID, NEW.ContentServerID); END;
CREATE TRIGGER DistributedPackage_Update AFTER UPDATE ON DistributedPackage BEGIN INSERT INTO PackageChange SELECT OLD.PackageID, OLD.ContentServerID UNION SELECT NEW.PackageID, NEW.ContentServerID; END;
CREATE TRIGGER DistributedPackage_Delete AFTER DELETE ON DistributedPackage BEGIN INSERT INTO PackageChange VALUES (OLD.PackageID, OLD.ContentServerID); END;
-- The configuration entries the server reads (GlobalConfig), with its defaults; MulticastCommandPort is the
-- command port the setup gives content servers' multicast servers.
INSERT INTO Setting (Name, Value, IsReadOnly) VALUES
 ('JobSummaryStateSpanInDays', '7', 0), ('MaxAgeLogEntryDebug', '5', 0), ('MaxAgeLogEntryInfoWarnErrorFatal', '30', 0),
 ('LogEntryCleanupTime', '2:00', 0), ('MaxAgePackageNotReferenced', '1', 0), ('PackageCleanupInterval', '600', 0),
 ('MulticastCommandPort', '5555', 0), ('MulticastConnectionTimeout', '10', 0), ('MulticastRetransmissionLimit', '10', 0),
 ('MulticastMinimumFileSize', '1048576', 0);
-- The server expects database revision 29.
INSERT INTO Revision (Date, RevisionNumber) VALUES (datetime('now'), 29);
