-- A device's data as a person would write it: a registered device, one role with two events and
-- their actions, statuses, elections, location groups and locations, item types and items.
UPDATE tblConfig SET iDeviceID = 7, DefaultElectionID = 2;
INSERT INTO tblElections VALUES (1, 'PRIMARY 2026'), (2, 'GENERAL 2026');
INSERT INTO tblStatus VALUES (1, 'OK'), (2, 'RECEIVED'), (3, 'DEPLOYED');
INSERT INTO tblLocationGroups (iLocationGroupID, nName) VALUES (1, 'WAREHOUSES'), (2, 'PRECINCTS');
INSERT INTO tblLocations VALUES (10, 'MAIN WAREHOUSE', ' ', 1, 1, 'L10', 'L10'), (20, 'PRECINCT 20', ' ', 2, 2, 'L20', 'L20'), (21, 'PRECINCT 21', ' ', 2, 2, 'L21', 'L21');
INSERT INTO tblElectionLocation VALUES (2, 20);
INSERT INTO tblUsers VALUES (1, 'Jane Doe', 'Secret', 10, 'jdoe', 5);
INSERT INTO tblEvents VALUES (1, 'WAREHOUSE', 1, NULL), (2, 'LOOKUP', 2, NULL);
INSERT INTO tblRoleEvents VALUES (5, 1), (5, 2);
INSERT INTO tblActions VALUES (100, 'RECEIVE', 2, 0, 'Scan the assets', 'Marks assets received'), (101, 'DEPLOY', 3, 0, '', '');
INSERT INTO tblRoleActions VALUES (5, 100, 1), (5, 101, 2);
INSERT INTO tblFlags VALUES (41, 'SET LOCATION TO SELECTED'), (20, 'SEAL REQUIRED');
INSERT INTO tblActionFlags VALUES (101, 41, 1), (101, 20, 2);
INSERT INTO tblItemTypes VALUES (1, 'CART', 1), (2, 'TABLET', 1);
INSERT INTO tblItemGroups VALUES (1, 'VOTING');
INSERT INTO tblItems (iItemID, nTag, nName, iItemTypeID, iItemGroupID, iLevel, iPysicalLocationID, iStatusID, iParentItemID, nSeal1, nSeal2, nSeal3, nSeal4, iHomeLocationID)
  VALUES (1, 'C1', 'CART 1', 1, 1, 1, 10, 1, NULL, '', '', '', '', 10), (2, 'T1', 'TABLET 1', 2, 1, 2, 10, 1, 1, '', '', '', '', 10), (3, 'T2', 'TABLET 2', 2, 1, 2, 10, 1, NULL, '', '', '', '', 10);
INSERT INTO tblAssignedLocation_Election (iItemID, iLocationID, iElectionID) VALUES (1, 20, 2);
INSERT INTO tblAttributes VALUES (1, 'serial', '', 'Type the serial', 'Serial', 1, '', '');
INSERT INTO tblItemAttributes VALUES (3, 1, NULL);
