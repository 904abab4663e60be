/*
 * Drives the app's action screens end to end. Each test gives Handset.Run extra SQL for the device
 * database and a script of steps joined by "; ": type, click, scan, dialog, pick, back, screen. It
 * then checks the recorded screens and, through Query, the rows the app wrote. Handset.Last takes
 * the screen the script ended on. Menu logs in and continues to the main menu. MoreActions adds a
 * ballot box whose attribute value starts as NULL, and three actions for role 5 that carry the
 * flags the later tests exercise.
 */
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

namespace MelraVia.MT.Tests
{
    /// <summary>J5 to J11 and J14, through the app's activities in the device stand-in.</summary>
    public class ActionJobTests
    {
        /// <summary>
        /// Logs jdoe in and leaves Settings through Continue, so every script that starts with it
        /// is on the main menu.
        /// </summary>
        const string Menu = "type userText jdoe; type passwordText Secret; click login; click Continue";
        /// <summary>
        /// Passed as Handset.Run's third argument only in the hardware-scan test, where scans
        /// happen without tapping a scan button.
        /// </summary>
        const string HardwareScanner = "16336521405240";

        // A generic (not serialized) ballot box whose serial is required on scan, and actions with
        // the popup, repeat, item-type-count and assignment flags.
        const string MoreActions = @"
            INSERT INTO tblItemTypes VALUES (3, 'BALLOT BOX', 2);
            INSERT INTO tblItems (iItemID, nTag, nName, iItemTypeID, iItemGroupID, iLevel, iPysicalLocationID, iStatusID, iParentItemID, nSeal1, nSeal2, nSeal3, nSeal4, iHomeLocationID)
              VALUES (4, 'B1', 'BALLOT BOX 1', 3, 1, 1, 10, 1, NULL, '', '', '', '', 10);
            INSERT INTO tblItemAttributes VALUES (4, 1, NULL);
            INSERT INTO tblAssignedLocation_Election (iItemID, iLocationID, iElectionID) VALUES (4, 20, 2);
            INSERT INTO tblActions VALUES (102, 'COUNT', 1, 0, '', ''), (103, 'PACK', 2, 0, '', ''), (104, 'ASSIGN', 0, 0, '', '');
            INSERT INTO tblRoleActions VALUES (5, 102, 3), (5, 103, 4), (5, 104, 5);
            INSERT INTO tblFlags VALUES (75, 'REPEAT'), (300, 'COUNT AT LOCATION'), (80, 'ATTRIBUTES'), (49, 'ASSIGN TO SELECTED'), (53, 'WARN CONFLICT');
            INSERT INTO tblActionFlags VALUES (102, 75, 1), (102, 300, 2), (103, 80, 1), (104, 49, 1), (104, 53, 2);";

        /// <summary>
        /// The "screen" step records the main menu before WAREHOUSE is clicked, so both menus can
        /// be checked.
        /// </summary>
        [Fact]
        public void MenuListsTheEventsThenTheActionsOfThePickedEvent()
        {
            string screens = Handset.Run("", Menu + "; screen; click \"WAREHOUSE\"; click \"RECEIVE\"");

            // The main menu lists the events WAREHOUSE and LOOKUP under the global SCAN button.
            Assert.Contains("[ItemName] TextView: MAIN MENU\n[GlobalScanButton] Button: SCAN\n[-] Button: WAREHOUSE\n[-] Button: LOOKUP\n", screens);
            // The trailing "===" starts the next screen, so DEPLOY must be the last button of
            // WAREHOUSE's action list.
            Assert.Contains("[ItemName] TextView: WAREHOUSE\n[GlobalScanButton] Button: SCAN\n[-] Button: RECEIVE\n[-] Button: DEPLOY\n===", screens);
            string screen = Handset.Last(screens);
            Assert.Contains("=== ActionActivity ===", screen);
            Assert.Contains("[ItemName] TextView: RECEIVE", screen);
        }

        /// <summary>
        /// The script continues before any scan (required-assets dialog) and opens the instructions
        /// (toast). It scans C1, the unknown NOPE and T2, then saves with DONE.
        /// </summary>
        [Fact]
        public void DoneSavesTheScannedAssetsForTheOnlyEventsAction()
        {
            // With one event the menu opens on its actions.
            string screens = Handset.Run("DELETE FROM tblRoleEvents WHERE iEventID = 2;",
                Menu + "; click \"RECEIVE\"; click btnActionBarContinueC; dialog OK; click btnActionBarInstructionsC; click btnActionBarScanC; scan C1; click btnActionBarScanC; scan NOPE; click btnActionBarScanC; scan T2; click btnActionBarContinueC");

            // Right after login the screen is already WAREHOUSE's action list, because deleting
            // event 2 leaves one event.
            Assert.Contains("[ItemName] TextView: WAREHOUSE\n[GlobalScanButton] Button: SCAN\n[-] Button: RECEIVE", screens);
            Assert.Contains("* dialog: You have not scanned required assets [OK]", screens);
            Assert.Contains("* toast: Marks assets received", screens);
            // After C1 is scanned the cart button shows the count 1, the continue button reads
            // DONE, and a toast and the found sound follow.
            Assert.Contains("[btnActionCartCountC] Button: 1\n[btnActionBarScanC] Button: SCAN\n[btnActionBarLookupC] Button: SEARCH\n[btnActionBarInstructionsC] ImageButton:\n[btnActionBarContinueC] Button: DONE\n* toast: C1\n* sound: found", screens);
            Assert.Contains("* sound: notfound", screens);
            Assert.Contains("=== MenuActivity ===", Handset.Last(screens));
            // Two queued transactions for action 100, one per saved asset (C1 and T2); NOPE was
            // never added to the cart.
            Assert.Equal("100,100", Query("SELECT group_concat(iActionID) FROM tblTxQueue"));
            // Items 1 and 3 (C1 and T2) move to status 2, while item 2 (T1), which was not
            // scanned, keeps status 1.
            Assert.Equal("1:2,2:1,3:2", Query("SELECT group_concat(iItemID || ':' || iStatusID) FROM tblItems"));
        }

        /// <summary>
        /// DEPLOY first refuses to save without a location, then without a seal. S-77 is not found,
        /// so the app asks whether it is a seal: NO gives the not-found message and YES takes it as
        /// a seal.
        /// </summary>
        [Fact]
        public void ALocationAndASealFoundBySearchLetTheActionSave()
        {
            string screens = Handset.Run("", Menu + "; click \"WAREHOUSE\"; click \"DEPLOY\"; click btnActionBarLookupC; type txtBarcode C1; click btnLookup; click btnActionBarContinueC; dialog OK"
                + "; click btnActionBarLocationC; pick lstLocationGroups 0; pick locationList 0; click btnActionBarContinueC; dialog OK"
                + "; click btnActionBarLookupC; type txtBarcode S-77; click btnLookup; dialog NO; click btnLookup; dialog YES; back"
                // A refused save clears the location, so it is scanned again.
                + "; click btnActionBarScanC; scan L20; click btnActionBarContinueC");

            // This dialog is the first refusal, shown when C1 is in the cart but no location has
            // been picked.
            Assert.Contains("* dialog: You have not scanned or selected a location. [OK]", screens);
            Assert.Contains("[txtActionWhere] TextView: Location: (EMU-0001) PRECINCT 20", screens);
            Assert.Contains("* dialog: Please scan a seal. [OK]", screens);
            Assert.Contains("* dialog: Asset was not found. Is this a seal? [YES][NO]", screens);
            Assert.Contains("[lblMessage] TextView: Barcode not found", screens);
            Assert.Contains("* toast: SEAL", screens);
            Assert.Contains("=== MenuActivity ===", Handset.Last(screens));
            // The cart's child tablet moves with it.
            Assert.Equal("1:20:3,2:20:1", Query("SELECT group_concat(iItemID || ':' || iPysicalLocationID || ':' || iStatusID) FROM tblItems WHERE iItemID IN (1, 2)"));
            // The cart and its child each give one queued transaction.
            Assert.Equal(2L, Query("SELECT COUNT(*) FROM tblTxQueue WHERE iActionID = 101"));
        }

        /// <summary>
        /// RECEIVE wants no seal, so an unknown barcode stays on the lookup screen with a toast
        /// instead of the seal question.
        /// </summary>
        [Fact]
        public void SearchWithoutASealFlagToastsNoBarcode()
        {
            string screen = Handset.Last(Handset.Run("", Menu + "; click \"WAREHOUSE\"; click \"RECEIVE\"; click btnActionBarLookupC; type txtBarcode S-77; click btnLookup"));

            Assert.Contains("=== LookupForActionActivity ===", screen);
            Assert.Contains("* toast: No barcode", screen);
        }

        /// <summary>
        /// ASSIGN carries WARN CONFLICT. C1 is assigned to location 20, so saving it with L21 asks
        /// first. CANCEL keeps the action open and OK saves it.
        /// </summary>
        [Fact]
        public void AWarnedSaveWaitsForOk()
        {
            // The "screen" step right after CANCEL records which activity the cancelled save left
            // open.
            string screens = Handset.Run(MoreActions, Menu + "; click \"WAREHOUSE\"; click \"ASSIGN\"; click btnActionBarScanC; scan C1; click btnActionBarScanC; scan L21; click btnActionBarContinueC; dialog CANCEL; screen"
                + "; click btnActionBarScanC; scan L21; click btnActionBarContinueC; dialog OK"
                // The required-attributes flag refuses the save by itself, with its warning shown.
                + "; click \"PACK\"; click btnActionBarScanC; scan B1; back; click btnActionBarContinueC");

            // Scanning L21 fills the action's location line, which proves a scanned location code
            // is taken as a location.
            Assert.Contains("[txtActionWhere] TextView: Location: (EMU-0001) PRECINCT 21", screens);
            // The dialog is directly followed by ActionActivity, so CANCEL saved nothing and
            // stayed on the action.
            Assert.Contains("* dialog: There is a conflict in assignment. Continue? [CANCEL][OK]\n=== ActionActivity ===", screens);
            // The last screen holds this dialog, so PACK ended refused and queued nothing.
            Assert.Contains("* dialog: You have scanned assets that require your input, but you have not typed in the required information. [CANCEL][OK]", Handset.Last(screens));
            // The single queued row is the ASSIGN save confirmed with OK.
            Assert.Equal(1L, Query("SELECT COUNT(*) FROM tblTxQueue"));
            // The confirmed save moved item 1 (C1) from its assignment at 20 to 21.
            Assert.Equal(21, Query("SELECT iLocationID FROM tblAssignedLocation_Election WHERE iItemID = 1"));
        }

        /// <summary>
        /// COUNT carries REPEAT and COUNT AT LOCATION. After a save it stays on ActionActivity with
        /// an empty cart and shows the counts for the scanned item's type.
        /// </summary>
        [Fact]
        public void ARepeatedActionStaysEmptiedAndCountsTheItemType()
        {
            string screen = Handset.Last(Handset.Run(MoreActions, Menu + "; click \"WAREHOUSE\"; click \"COUNT\"; click btnActionBarScanC; scan C1; click btnActionBarContinueC"));

            Assert.Contains("=== ActionActivity ===", screen);
            // The counts line reads 1 assigned and 2 at the location for the type of the scanned
            // C1.
            Assert.Contains("[lblActionInstructions2] TextView:      ASSIGNED: 1         AT LOCATION: 2", screen);
            // The cart button shows its prompt again instead of a count, proving the cart was
            // emptied after the save.
            Assert.Contains("[btnActionCartCountC] Button: Please scan or search for assets", screen);
            Assert.Equal(1L, Query("SELECT COUNT(*) FROM tblTxQueue WHERE iActionID = 102"));
        }

        /// <summary>
        /// The cart lists scans in order. Picking index 0 and removing it drops C1, and back
        /// returns to the action with one asset left.
        /// </summary>
        [Fact]
        public void CartRemovesThePickedAsset()
        {
            string screens = Handset.Run("", Menu + "; click \"WAREHOUSE\"; click \"RECEIVE\"; click btnActionBarScanC; scan C1; click btnActionBarScanC; scan T2; click btnActionCartCountC; pick lstScannedAssets 0; click btnRemove; back");

            Assert.Contains("[lstScannedAssets] ListView:\n  0: C1\n  1: T2\n", screens);
            Assert.Contains("[lstScannedAssets] ListView:\n  0: T2\n[btnRemove]", screens);
            Assert.Contains("[btnActionCartCountC] Button: 1", Handset.Last(screens));
        }

        /// <summary>
        /// PACK carries ATTRIBUTES and B1 has a required attribute, so scanning B1 opens the
        /// attribute entry. ENTER with the field still empty keeps the page with its prompt. After
        /// the value is typed, ENTER and DONE save it.
        /// </summary>
        [Fact]
        public void AGenericAssetsRequiredAttributeIsTypedAndSaved()
        {
            string screens = Handset.Run(MoreActions, Menu + "; click \"WAREHOUSE\"; click \"PACK\"; click btnActionBarScanC; scan B1; click btnAttEnterName; type txtAtt1Value SN-42; click btnAttEnterName; click btnActionBarContinueC");

            // The header shows election, menu, settings and device location, with an empty field
            // and the "Please enter a value" prompt.
            Assert.Contains("=== AttributeActivity ===\n[BackButton] Button: BACK\n[ScreenTitle] TextView: GENERAL 2026\n[MenuButton] Button: MENU\n[SettingsButton] ImageButton:\n[DeviceLocation] TextView: Device Location: MAIN WAREHOUSE\n[ItemName] TextView: Attribute\n[txtAtt1Value] EditText:\n[lblregChangeAssetMessage] TextView: Please enter a value\n[btnAttEnterName] Button: ENTER\n===", screens);
            Assert.Contains("=== MenuActivity ===", Handset.Last(screens));
            // The typed serial replaces the NULL value MoreActions inserted for item 4.
            Assert.Equal("SN-42", Query("SELECT nValue FROM tblItemAttributes WHERE iItemID = 4"));
            // The queued PACK transaction carries the attribute as JSON, marked changed and not
            // local.
            Assert.Contains("\"Value\":\"SN-42\",\"IsLocal\":false,\"IsDirty\":true", (string)Query("SELECT nData FROM tblTxQueue WHERE iActionID = 103"));
        }

        /// <summary>
        /// In the LOOKUP event an unknown code shows a message on the same page, and a known one
        /// opens its detail.
        /// </summary>
        [Fact]
        public void LookupEventShowsTheAssetsDetail()
        {
            // The field is retyped before each lookup, so the second lookup searches only for C1.
            string screens = Handset.Run("", Menu + "; click \"LOOKUP\"; type txtBarcode NOPE; click btnLookup; type txtBarcode C1; click btnLookup");

            Assert.Contains("[lblMessage] TextView: Barcode not found", screens);
            string screen = Handset.Last(screens);
            Assert.Contains("=== AssetDetailActivity ===", screen);
            Assert.Contains("[txtADDataStag] TextView: C1\n[txtADDataName] TextView: CART 1\n[txtADDataAssignedLoc] TextView: PRECINCT 20\n[txtADDataStatus] TextView: OK\n[txtADDataCurrentLoc] TextView: MAIN WAREHOUSE\n", screen);
            Assert.Contains("[txtADDataHomeLocation] TextView: MAIN WAREHOUSE", screen);
        }

        /// <summary>
        /// With the scanner argument set, a scan from the main menu opens the asset's detail, and a
        /// second scan opens the next asset.
        /// </summary>
        [Fact]
        public void HardwareScansOpenTheScannedAssetsDetail()
        {
            // No scan-button click precedes the scan steps here, unlike the action tests.
            string screens = Handset.Run("", Menu + "; scan C1; scan T1", HardwareScanner);

            Assert.Contains("=== AssetDetailActivity ===", screens);
            Assert.Contains("[txtADDataStag] TextView: C1", screens);
            string screen = Handset.Last(screens);
            Assert.Contains("[txtADDataStag] TextView: T1", screen);
            // T1's detail names its parent, the cart C1 scanned just before.
            Assert.Contains("[txtADDataParent] TextView: CART 1", screen);
        }

        /// <summary>
        /// A long press on the header opens a menu with About and Exit. Exit asks first, NO keeps
        /// the app, and YES ends its process.
        /// </summary>
        [Fact]
        public void HeaderLongPressOffersAboutAndExit()
        {
            string screens = Handset.Run("", Menu + "; longpress TitleLayout; menu About; longpress TitleLayout; menu Exit; dialog NO; longpress TitleLayout; menu Exit; dialog YES");

            Assert.Contains("* menu: MENU [About][Exit]", screens);
            Assert.Contains("* toast: MelraVia Materials Tracker - Version: 1.0", screens);
            Assert.Contains("* dialog: Do you want to Exit the application? [YES][NO]", screens);
            // EndsWith proves nothing was recorded after the process ended.
            Assert.EndsWith("* the app's process ended\n", screens);
        }

        /// <summary>
        /// Reads the database the app itself uses under Handset.Home, not the one Device.Start
        /// makes, and returns the first column of the first row.
        /// </summary>
        static object Query(string sql)
        {
            // The connection is closed when this block ends, so the file is not left open while
            // the next test runs.
            using (var cn = new SqliteConnection("Data Source=" + Path.Combine(Handset.Home, "data", "AskEDMT3.db3")))
            {
                // Open may create an empty file if no handset run has made one yet.
                cn.Open();
                // COUNT comes back as a long, which is why callers compare with 2L and 1L.
                using (var cmd = new SqliteCommand(sql, cn))
                    return cmd.ExecuteScalar();
            }
        }
    }
}
