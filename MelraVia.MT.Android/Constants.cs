namespace MelraVia.MT.Android
{
	/// <summary>
	/// Constants class for the app.
	/// </summary>
	public class Constants
	{
		/// <summary>
		/// The MNU voter search id
		/// </summary>
		public const int MNU_VOTER_SEARCH = 1;
		
		/// <summary>
		/// The mn address search id.
		/// </summary>
		public const int MNU_ADDRESS_SEARCH = 2;
		
		/// <summary>
		/// The MN about menu id
		/// </summary>
		public const int MNU_ABOUT = 98;
		
		/// <summary>
		/// The mn exit menu id
		/// </summary>
		public const int MNU_EXIT = 99;
		
		/// <summary>
		/// The intent extra action name id
		/// </summary>
		public const string INTENT_EXTRA_ACTION_NAME = "ActionName";
		
		/// <summary>
		/// The intent extra location group object
		/// </summary>
		public const string INTENT_EXTRA_LOCATION_GROUP_OBJECT = "LocationGroupObject";
		
		/// <summary>
		/// The intent extra select for name
		/// </summary>
		public const string INTENT_EXTRA_SELECT_FOR_NAME = "SelectFor";
		
		/// <summary>
		/// The default location group title 
		/// </summary>
		public const string DEFAULT_LOCATION_GROUP_TITLE = "SCAN LOCATION BARCODE OR SELECT BELOW";
		
		/// <summary>
		/// The default action title.
		/// </summary>
		public const string DEFAULT_ACTION_TITLE = "Action";

		/// <summary>
		/// The download check interval
		/// </summary>
		public const int DOWNLOAD_CHECK_INTERVAL = 1000;

		/// <summary>
		/// Feedback giving to the user if they scan a barcode that does not find an asset.
		/// </summary>
		public const string FEEDBACK_BARCODE_NOT_FOUND = "Barcode not found";

		/// <summary>
		/// For handling the messages in the app
		/// </summary>
		public const int MESSAGE_DISMISS_DIALOG = 0;
		/// <summary>
		/// The timeout is in milliseconds, 20000 being 20 seconds, and is used as the delay before
		/// the message box dismisses itself.
		/// </summary>
		public const int MESSAGE_TIME_OUT = 20000;

		/// <summary>
		/// Gets the apk file location.
		/// </summary>
		/// <value>The apk file</value>
		public static string ApkFile
		{
			get
			{
				// These properties read through MelraviaApp.Instance, so they can only be used
				// once that instance exists.
				return GetString(Resource.String.apk_file);
			}
		}
		
		/// <summary>
		/// Gets the checking for updates flag.
		/// </summary>
		/// <value>The checking for updates.</value>
		public static string CheckingForUpdates
		{
			get
			{
				return GetString(Resource.String.checking_updates);
			}
		}
		
		/// <summary>
		/// Gets the name of the database.
		/// </summary>
		/// <value>The name of the database</value>
		public static string DatabaseName 
		{
			get
			{
				return GetString(Resource.String.db_name);
			}
		}

		/// <summary>
		/// Gets the watch and wait confirmation string.
		/// </summary>
		/// <value>The watch and wait confirmation text</value>
		public static string WatchAndWait
		{
			get
			{
				return GetString(Resource.String.wait_for_update);
			}
		}
		
		/// <summary>
		/// Gets the string for a given id.
		/// </summary>
		/// <returns>The string value for a given id.</returns>
		/// <param name="id">The id of the string value to return</param>
		public static string GetString(int id)
		{
			// A missing resource id makes Resources.GetString throw rather than return an empty
			// string.
			return MelraviaApp.Instance.Resources.GetString(id);
		}
	}
}
