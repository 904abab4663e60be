#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("MelraVia.MT.Android.Resource", IsApplication=true)]

namespace MelraVia.MT.Android {
	
	
	/// <summary>
	///  Todos los recursos de aplicaciones
	///  AUTO-GENERATED Class, do not modify.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
			global::MelraVia.MT.Mobile.Data.Resource.String.ApplicationName = global::MelraVia.MT.Android.Resource.String.ApplicationName;
			global::MelraVia.MT.Mobile.Data.Resource.String.Hello = global::MelraVia.MT.Android.Resource.String.Hello;
			global::ZXing.Mobile.Resource.Id.contentFrame = global::MelraVia.MT.Android.Resource.Id.contentFrame;
			global::ZXing.Mobile.Resource.Layout.zxingscanneractivitylayout = global::MelraVia.MT.Android.Resource.Layout.zxingscanneractivitylayout;
			global::ZXing.Mobile.Resource.Layout.zxingscannerfragmentlayout = global::MelraVia.MT.Android.Resource.Layout.zxingscannerfragmentlayout;
		}
		
		public class Array {
			
			public const int triggers_array = 2131165184;
			
			static Array() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Array() {
			}
		}
		
		public partial class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute() {
			}
		}
		
		public partial class Color {
			
			public const int black = 2131099649;
			
			public const int darkred = 2131099655;
			
			public const int grey = 2131099651;
			
			public const int lightgrey = 2131099650;
			
			public const int listseparator = 2131099656;
			
			public const int red = 2131099654;
			
			public const int transparent = 2131099648;
			
			public const int white = 2131099652;
			
			public const int yellow = 2131099653;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int back_button = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int back_button_pressed = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int back_button_selector = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int background_button = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int background_host = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int background_login = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int background_login_400 = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int background_login_600 = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int background_login_720 = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int background_login_800 = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int background_map_selector = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int background_selector = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int button_search = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int Conservative = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int democrat = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int exp = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int form_background = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int gray_gradient = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int header_background = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int header_background_image = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int header_button = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int header_center = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int header_left = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int header_right = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int ic_menu_manage = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int ic_menu_preferences = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int Icon = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int independent = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int info = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int menu_button = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int menu_button_pressed = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int menu_button_selector = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int nav_button = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int person = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int red_button = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int red_button_background = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int republican = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int search_box = 2130837541;
			
			// aapt resource value: 0x7f020026
			public const int startover_button = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int startover_button_pressed = 2130837543;
			
			// aapt resource value: 0x7f020028
			public const int startover_button_selector = 2130837544;
			
			// aapt resource value: 0x7f020029
			public const int textboxback = 2130837545;
			
			// aapt resource value: 0x7f02002a
			public const int backButtonB = 2130837546;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			public const int AboutTableLayout = 2131296273;
			
			public const int ActionButtonsArea = 2131296259;
			
			public const int ActionContentArea = 2131296258;
			
			public const int ActionFooter = 2131296269;
			
			public const int ActionFooterContent = 2131296270;
			
			public const int ActionGuiMessageText = 2131296268;
			
			public const int ActionInstructionsText = 2131296264;
			
			public const int ActionLocationText = 2131296271;
			
			public const int ActionPageLayout = 2131296256;
			
			public const int AssetDetailAssignedToLabel = 2131296287;
			
			public const int AssetDetailAssignedToText = 2131296288;
			
			public const int AssetDetailBarcodeLabel = 2131296281;
			
			public const int AssetDetailBarcodeText = 2131296282;
			
			public const int AssetDetailContentArea = 2131296279;
			
			public const int AssetDetailHomeLabel = 2131296302;
			
			public const int AssetDetailHomeText = 2131296303;
			
			public const int AssetDetailLocationLabel = 2131296293;
			
			public const int AssetDetailLocationText = 2131296294;
			
			public const int AssetDetailNameLabel = 2131296284;
			
			public const int AssetDetailNameText = 2131296285;
			
			public const int AssetDetailParentLabel = 2131296296;
			
			public const int AssetDetailParentText = 2131296297;
			
			public const int AssetDetailSeal1Label = 2131296299;
			
			public const int AssetDetailSeal1Text = 2131296300;
			
			public const int AssetDetailStatusLabel = 2131296290;
			
			public const int AssetDetailStatusText = 2131296291;
			
			public const int AssetDetailUsedInLabel = 2131296305;
			
			public const int AssetDetailUsedInText = 2131296306;
			
			public const int AssetDetailsPageLayout = 2131296278;
			
			public const int AssetScanButton = 2131296307;
			
			public const int AttributeContent = 2131296309;
			
			public const int AttributeContinueButton = 2131296312;
			
			public const int AttributeControlsArea = 2131296310;
			
			public const int AttributePageLayout = 2131296308;
			
			public const int AttributeQuantity = 2131296311;
			
			public const int AttributeText = 2131296313;
			
			public const int BackButton = 2131296321;
			
			public const int BackFromAdminButton = 2131296274;
			
			public const int CartCountButton = 2131296267;
			
			public const int ChangeElectionButton = 2131296366;
			
			public const int ChangeLocationButton = 2131296365;
			
			public const int ContinueButton = 2131296376;
			
			public const int DeviceIDText = 2131296374;
			
			public const int DeviceSerialNumber = 2131296341;
			
			public const int DeviceSerialText = 2131296373;
			
			public const int DoneButton = 2131296272;
			
			public const int EighthRow = 2131296301;
			
			public const int ElectionNameText = 2131296370;
			
			public const int ElectionPageLayout = 2131296314;
			
			public const int ElectionsList = 2131296315;
			
			public const int FifthRow = 2131296292;
			
			public const int FirstRow = 2131296280;
			
			public const int FourthRow = 2131296289;
			
			public const int GatewayAddressText = 2131296375;
			
			public const int GlobalScanButton = 2131296356;
			
			public const int HeaderButtonRow = 2131296320;
			
			public const int HeaderContent = 2131296316;
			
			public const int HeaderInfoRow = 2131296317;
			
			public const int HeaderTextLeft = 2131296318;
			
			public const int HeaderTextRight = 2131296319;
			
			public const int HelloUserText = 2131296368;
			
			public const int InstallDownloadDetailMessage = 2131296387;
			
			public const int InstallDownloadLayout = 2131296384;
			
			public const int InstallDownloadProgress = 2131296386;
			
			public const int InstallDownloadingLabel = 2131296385;
			
			public const int InstallLayout = 2131296388;
			
			public const int InstallMessage = 2131296389;
			
			public const int InstallNoLayout = 2131296392;
			
			public const int InstallNoUpdateButton = 2131296393;
			
			public const int InstallYesLayout = 2131296390;
			
			public const int InstallYesUpdateButton = 2131296391;
			
			public const int InstructionsArea = 2131296263;
			
			public const int InstructionsButton = 2131296265;
			
			public const int ListItemCheckBox = 2131296359;
			
			public const int ListItemLayout = 2131296325;
			
			public const int ListItemRootLayout = 2131296358;
			
			public const int ListItemText = 2131296326;
			
			public const int LocationButton = 2131296262;
			
			public const int LocationGroupsList = 2131296328;
			
			public const int LocationGroupsPageLayout = 2131296327;
			
			public const int LocationPageLayout = 2131296329;
			
			public const int LocationsList = 2131296330;
			
			public const int LoginButton = 2131296339;
			
			public const int LoginPageLayout = 2131296331;
			
			public const int LoginPageTableLayout = 2131296332;
			
			public const int LoginRow = 2131296338;
			
			public const int LogoRow = 2131296333;
			
			public const int LogoutButton = 2131296367;
			
			public const int LookupBarcode = 2131296345;
			
			public const int LookupButton = 2131296346;
			
			public const int LookupContent = 2131296343;
			
			public const int LookupContinueButton = 2131296350;
			
			public const int LookupControlsArea = 2131296344;
			
			public const int LookupFooter = 2131296348;
			
			public const int LookupFooterContent = 2131296349;
			
			public const int LookupMessage = 2131296347;
			
			public const int LookupPageLayout = 2131296342;
			
			public const int MenuButton = 2131296322;
			
			public const int MenuButtonsArea = 2131296355;
			
			public const int MenuContent = 2131296354;
			
			public const int MenuPageLayout = 2131296353;
			
			public const int NinthRow = 2131296304;
			
			public const int OnlineStatusText = 2131296372;
			
			public const int PageTitle = 2131296324;
			
			public const int PasswordRow = 2131296336;
			
			public const int RemoveButton = 2131296382;
			
			public const int ScanArea = 2131296266;
			
			public const int ScanButton = 2131296260;
			
			public const int SearchButton = 2131296261;
			
			public const int SecondRow = 2131296283;
			
			public const int SerialRow = 2131296340;
			
			public const int ServerLabel = 2131296275;
			
			public const int SettingsButton = 2131296323;
			
			public const int SettingsButtonsArea = 2131296364;
			
			public const int SettingsFooter = 2131296377;
			
			public const int SettingsPageContent = 2131296363;
			
			public const int SettingsPageLayout = 2131296362;
			
			public const int SeventhRow = 2131296298;
			
			public const int ShoppingCartFooter = 2131296381;
			
			public const int ShoppingCartList = 2131296380;
			
			public const int ShoppingCartListArea = 2131296379;
			
			public const int ShoppingCartPageLayout = 2131296378;
			
			public const int SixthRow = 2131296295;
			
			public const int SoftwareUpdatePageLayout = 2131296383;
			
			public const int ThirdRow = 2131296286;
			
			public const int UserIdRow = 2131296334;
			
			public const int VersionText = 2131296371;
			
			public const int YourElectionIsText = 2131296369;
			
			public const int btnSaveServerAddress = 2131296277;
			
			public const int btn_scan = 2131296352;
			
			public const int contentFrame = 2131296394;
			
			public const int editbox = 2131296351;
			
			public const int header = 2131296257;
			
			public const int include1 = 2131296357;
			
			public const int space1 = 2131296360;
			
			public const int tbtnTorch = 2131296361;
			
			public const int txtLoginID = 2131296335;
			
			public const int txtPassword = 2131296337;
			
			public const int txtServerUrl = 2131296276;
			
			// aapt resource value: 0x7f09008b
			public const int Back = 2131296395;
			
			// aapt resource value: 0x7f09008c
			public const int btnActionBarContinueC = 2131296396;
			
			// aapt resource value: 0x7f09008d
			public const int btnActionBarInstructionsC = 2131296397;
			
			// aapt resource value: 0x7f09008e
			public const int btnActionBarLocationC = 2131296398;
			
			// aapt resource value: 0x7f09008f
			public const int btnActionBarLookupC = 2131296399;
			
			// aapt resource value: 0x7f090090
			public const int btnActionBarScanC = 2131296400;
			
			// aapt resource value: 0x7f090091
			public const int btnActionCartCountC = 2131296401;
			
			// aapt resource value: 0x7f090092
			public const int btnAdminBackRight = 2131296402;
			
			// aapt resource value: 0x7f090093
			public const int btnAssetDetailBarCode = 2131296403;
			
			// aapt resource value: 0x7f090094
			public const int btnAttEnterName = 2131296404;
			
			// aapt resource value: 0x7f090095
			public const int btnContinue = 2131296405;
			
			// aapt resource value: 0x7f090096
			public const int btnLookup = 2131296406;
			
			// aapt resource value: 0x7f090097
			public const int btnRemove = 2131296407;
			
			// aapt resource value: 0x7f090098
			public const int btnSASave = 2131296408;
			
			// aapt resource value: 0x7f090099
			public const int CancelButton = 2131296409;
			
			// aapt resource value: 0x7f09009a
			public const int Continue = 2131296410;
			
			// aapt resource value: 0x7f09009b
			public const int DeviceGateway = 2131296411;
			
			// aapt resource value: 0x7f09009c
			public const int DeviceID = 2131296412;
			
			// aapt resource value: 0x7f09009d
			public const int DeviceLocation = 2131296413;
			
			// aapt resource value: 0x7f09009e
			public const int DeviceSerial = 2131296414;
			
			// aapt resource value: 0x7f09009f
			public const int DeviceSN = 2131296415;
			
			// aapt resource value: 0x7f0900a0
			public const int Downloading = 2131296416;
			
			// aapt resource value: 0x7f0900a1
			public const int DownloadLayout = 2131296417;
			
			// aapt resource value: 0x7f0900a2
			public const int DownloadProgress = 2131296418;
			
			// aapt resource value: 0x7f0900a3
			public const int DownloadStatus = 2131296419;
			
			// aapt resource value: 0x7f0900a4
			public const int electionList = 2131296420;
			
			// aapt resource value: 0x7f0900a5
			public const int ElectionName = 2131296421;
			
			// aapt resource value: 0x7f0900a6
			public const int InstallButton = 2131296422;
			
			// aapt resource value: 0x7f0900a7
			public const int ItemName = 2131296423;
			
			// aapt resource value: 0x7f0900a8
			public const int lblActionInstructions = 2131296424;
			
			// aapt resource value: 0x7f0900a9
			public const int lblActionInstructions2 = 2131296425;
			
			// aapt resource value: 0x7f0900aa
			public const int lblMessage = 2131296426;
			
			// aapt resource value: 0x7f0900ab
			public const int lblregChangeAssetMessage = 2131296427;
			
			// aapt resource value: 0x7f0900ac
			public const int locationList = 2131296428;
			
			// aapt resource value: 0x7f0900ad
			public const int login = 2131296429;
			
			// aapt resource value: 0x7f0900ae
			public const int lstLocationGroups = 2131296430;
			
			// aapt resource value: 0x7f0900af
			public const int lstScannedAssets = 2131296431;
			
			// aapt resource value: 0x7f0900b0
			public const int Online = 2131296432;
			
			// aapt resource value: 0x7f0900b1
			public const int passwordText = 2131296433;
			
			// aapt resource value: 0x7f0900b2
			public const int ScreenTitle = 2131296434;
			
			// aapt resource value: 0x7f0900b3
			public const int Text1 = 2131296435;
			
			// aapt resource value: 0x7f0900b4
			public const int TitleLayout = 2131296436;
			
			// aapt resource value: 0x7f0900b5
			public const int torchButton = 2131296437;
			
			// aapt resource value: 0x7f0900b6
			public const int txtActionWhere = 2131296438;
			
			// aapt resource value: 0x7f0900b7
			public const int txtADDataAssignedLoc = 2131296439;
			
			// aapt resource value: 0x7f0900b8
			public const int txtADDataCurrentLoc = 2131296440;
			
			// aapt resource value: 0x7f0900b9
			public const int txtADDataElection = 2131296441;
			
			// aapt resource value: 0x7f0900ba
			public const int txtADDataHomeLocation = 2131296442;
			
			// aapt resource value: 0x7f0900bb
			public const int txtADDataName = 2131296443;
			
			// aapt resource value: 0x7f0900bc
			public const int txtADDataParent = 2131296444;
			
			// aapt resource value: 0x7f0900bd
			public const int txtADDataSeal = 2131296445;
			
			// aapt resource value: 0x7f0900be
			public const int txtADDataStag = 2131296446;
			
			// aapt resource value: 0x7f0900bf
			public const int txtADDataStatus = 2131296447;
			
			// aapt resource value: 0x7f0900c0
			public const int txtAtt1Value = 2131296448;
			
			// aapt resource value: 0x7f0900c1
			public const int txtBarcode = 2131296449;
			
			// aapt resource value: 0x7f0900c2
			public const int txtSAServerAddress = 2131296450;
			
			// aapt resource value: 0x7f0900c3
			public const int User = 2131296451;
			
			// aapt resource value: 0x7f0900c4
			public const int userText = 2131296452;
			
			// aapt resource value: 0x7f0900c5
			public const int Version = 2131296453;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int ActionPage = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int AdminLayout = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int AssetDetailPage = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int AttributePage = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int background_host = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int ElectionPage = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int HeaderLayout = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int list_item_template = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int LocationGroupsPage = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int LocationPage = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int LoginPage = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int LookupPage = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int Main = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int MenuPage = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int multiple_list_item_template = 2130903054;
			
			// aapt resource value: 0x7f03000f
			public const int nav_button_template = 2130903055;
			
			// aapt resource value: 0x7f030010
			public const int ScanOverlay = 2130903056;
			
			// aapt resource value: 0x7f030011
			public const int SettingsPage = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int ShoppingCartPage = 2130903058;
			
			// aapt resource value: 0x7f030013
			public const int SoftwareUpdateLayout = 2130903059;
			
			// aapt resource value: 0x7f030014
			public const int zxingscanneractivitylayout = 2130903060;
			
			// aapt resource value: 0x7f030015
			public const int zxingscannerfragmentlayout = 2130903061;
			
			// aapt resource value: 0x7f030016
			public const int Action = 2130903062;
			
			// aapt resource value: 0x7f030017
			public const int AssetDetail = 2130903063;
			
			// aapt resource value: 0x7f030018
			public const int Attribute1Entry = 2130903064;
			
			// aapt resource value: 0x7f030019
			public const int CustomGeographyItem = 2130903065;
			
			// aapt resource value: 0x7f03001a
			public const int ElectionList = 2130903066;
			
			// aapt resource value: 0x7f03001b
			public const int LocationGroup = 2130903067;
			
			// aapt resource value: 0x7f03001c
			public const int LocationList = 2130903068;
			
			// aapt resource value: 0x7f03001d
			public const int LoginScreen = 2130903069;
			
			// aapt resource value: 0x7f03001e
			public const int Lookup = 2130903070;
			
			// aapt resource value: 0x7f03001f
			public const int Settings = 2130903071;
			
			// aapt resource value: 0x7f030020
			public const int ShoppingCart = 2130903072;
			
			// aapt resource value: 0x7f030021
			public const int ShoppingCartItem = 2130903073;
			
			// aapt resource value: 0x7f030022
			public const int SoftwareUpdateScreen = 2130903074;
			
			// aapt resource value: 0x7f030023
			public const int TorchButton = 2130903075;
			
			// aapt resource value: 0x7f030024
			public const int ViewAdmin = 2130903076;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Raw {
			
			public const int successful_scan = 2130968576;
			
			public const int unsuccessful_scan = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int found = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int notfound = 2130968579;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public partial class String {
			
			public const int ApkFile = 2131034114;
			
			public const int ApplicationName = 2131034113;
			
			public const int CheckingForUpdates = 2131034115;
			
			public const int DatabaseName = 2131034116;
			
			public const int Hello = 2131034112;
			
			public const int WatchAndWait = 2131034117;
			
			public const int scanner_prompt = 2131034118;
			
			public const int trigger_prompt = 2131034119;
			
			// aapt resource value: 0x7f050008
			public const int apk_file = 2131034120;
			
			// aapt resource value: 0x7f050009
			public const int checking_updates = 2131034121;
			
			// aapt resource value: 0x7f05000a
			public const int db_name = 2131034122;
			
			// aapt resource value: 0x7f05000b
			public const int wait_for_update = 2131034123;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Style {
			
			public const int centered_text_large = 2131230733;
			
			public const int centered_text_small = 2131230732;
			
			public const int default_button_text = 2131230720;
			
			public const int default_text = 2131230728;
			
			public const int default_text_box = 2131230741;
			
			public const int default_text_land = 2131230729;
			
			public const int gigantic_nav_button_text = 2131230725;
			
			public const int gigantic_nav_button_text_land = 2131230726;
			
			public const int grouped_button_text = 2131230721;
			
			public const int header_button_text = 2131230740;
			
			public const int header_info_text_dark = 2131230737;
			
			public const int header_info_text_light = 2131230738;
			
			public const int header_title_text = 2131230739;
			
			public const int instruction_text = 2131230730;
			
			public const int instruction_text_land = 2131230731;
			
			public const int large_nav_button_text = 2131230723;
			
			public const int large_nav_button_text_land = 2131230724;
			
			public const int list_button_text = 2131230727;
			
			public const int nav_button_text = 2131230722;
			
			public const int page_heading = 2131230735;
			
			public const int page_subheading = 2131230736;
			
			public const int scanned_text = 2131230734;
			
			// aapt resource value: 0x7f080016
			public const int btnJobEmpty = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int btnJobEmptyLandscape = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int btnJobGreenCount = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int btnJobGreenCountLandscape = 2131230745;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
