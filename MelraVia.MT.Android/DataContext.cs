using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Android.App;

using Mono.Data.Sqlite;

using MelraVia.MT.Android.Wrappers;

namespace MelraVia.MT.Android
{
	/// <summary>
	/// Data context provides the mechanisms for getting data to and from the database. 
	/// </summary>
    class DataContext
    {
		#region Singleton
		
		/// <summary>
		/// The singleton instance for the database connection.
		/// </summary>
		private static DataContext _datacontext;

		/// <summary>
		/// Gets the instance of the DataContext.
		/// </summary>
		/// <returns>The instance.</returns>
		internal static DataContext Instance()
		{
		   // The check and creation are not locked, so the first call is expected on one thread.
		   if (_datacontext == null)
		   {
		      _datacontext = new DataContext();
			  // Connect opens nothing when the file is missing, which leaves Connection null.
			  _datacontext.Connect();
		   }
			
		   return _datacontext;
		}

		/// <summary>
		/// Destroys the instance.
		/// </summary>
		internal static void Destroy()
		{
			if (_datacontext != null)
			{
				_datacontext.Disconnect();
				// Clearing the instance makes the next Instance() call build and connect a fresh
				// one.
				_datacontext = null;
			}
		}
		#endregion
		
		/// <summary>
		/// The database file name
		/// </summary>
		public const string databaseName = "AskEDMT3.db3";
		private const int databaseVersion = 1;
		
		/// <summary>
		/// Gets or sets the connection string for the SQlite database.
		/// </summary>
		/// <value>The connection string</value>
		public string ConnectionString 
		{
			get; 
			set;
		}
		
		#region Connection
		
		/// <summary>
		/// The SQL lite database connection.
		/// </summary>
		private SqliteConnection cn;

		/// <summary>
		/// Gets the SQLite connection used by the app.
		/// </summary>
		/// <value>The connection</value>
		public SqliteConnection Connection
		{
			get
			{
				return cn;
			}
		}

		/// <summary>
		/// Makes sure the database file exists, copying it from the app assets when missing.
		/// </summary>
		/// <returns>The full path to the database file; a failure throws DbNotFound</returns>
		/// <param name="context">The calling context</param>
		public static string DatabaseExists(global::Android.Content.Context context)
		{
			// Get the database path
			try
			{	
				string dbPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				// This path is under a "data" folder, where Connect looks too.
				string fullPathToDb = System.IO.Path.Combine(dbPath + "/data", databaseName);
                
                if(!System.IO.Directory.Exists(dbPath + "/data"))
                {
                    System.IO.Directory.CreateDirectory(dbPath + "/data");
                }
                // An existing file is never overwritten, so a newer database in the app package
                // does not replace one already copied.
                if(!System.IO.File.Exists(fullPathToDb))
                {
                    using (BinaryReader br = new BinaryReader(context.Assets.Open(databaseName)))
                    {
                        using (BinaryWriter bw = new BinaryWriter(new FileStream(fullPathToDb,
                                                    FileMode.Create)))
                        {
                            byte[] buffer = new byte[2048];
                            int length = 0;

                            // Copying in 2048-byte chunks until Read returns 0 avoids loading the
                            // whole database into memory.
                            while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                bw.Write(buffer, 0, length);
                            }
                        }
                    }
                }
				return fullPathToDb;
			}
			catch(Exception e)
			{
				throw new MTAndroidException(e, new string[] { databaseName }, MTAndroidException.ExceptionTypeEnum.DbNotFound);
			}
		}
		
		/// <summary>
		/// Gets the default connection string for the SQLite database.
		/// </summary>
		/// <returns>The default connection string.</returns>
		public static string GetDefaultConnectionString()
		{
			string dbPath = DataContext.DatabaseExists(global::Android.App.Application.Context);
			return "Data Source=" + dbPath;
		}
		
		/// <summary>
		/// Gets the local file path.
		/// </summary>
		/// <returns>The local file path.</returns>
		/// <param name="filename">A given file name.</param>
		public static string GetLocalFilePath(string filename)
		{
			// Get the app's own folder, which it can write
			string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
			// A copy error throws DbNotFound.
			CopyDatabaseIfNotExists(path);
			
			return path;
		}
		
		/// <summary>
		/// Copies the database if not exists.
		/// </summary>
		/// <param name="dbPath">The database path</param>
		private static void CopyDatabaseIfNotExists(string dbPath)
		{
			try{
			if(!File.Exists(dbPath))
			{
                using (BinaryReader br = new BinaryReader(global::Android.App.Application.Context.Assets.Open(databaseName)))
		        {
                    using (BinaryWriter bw = new BinaryWriter(new FileStream(dbPath, 
		                                                FileMode.Create)))
		            {
		                byte[] buffer = new byte[2048];
		                int length = 0;
						
		                while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
		                {
		                    bw.Write(buffer, 0, length);
		                }
		            }
                }
			}
			}catch(Exception e)
			{
				throw new MTAndroidException(e, new string[] { dbPath }, MTAndroidException.ExceptionTypeEnum.DbNotFound);
			}
		}

		/// <summary>
		/// Gets the database directory (where the database file resides).
		/// </summary>
		/// <returns>The database location directory</returns>
		/// <param name="dir">The directory to start searching for the database file.</param>
		/// <param name="name">The name of the database file to be searched for.</param>
		private static string GetDatabaseLocation(string dir, string name)
	    {
			string currentDir = string.Empty;
			try
			{
	        	foreach (String d in Directory.GetDirectories(dir))
	        	{
	            	foreach (String f in Directory.GetFiles(d, "*.*"))
	            	{
	                	System.Console.WriteLine(Path.GetFileName(f));
	                	// The name match ignores case.
	                	if (Path.GetFileName(f).Equals(name, StringComparison.OrdinalIgnoreCase) == true)
	                	{
							currentDir = d;
		                	return currentDir;
	                	}
	            	}
					
	            	currentDir = GetDatabaseLocation(d, name);
	            	if (currentDir != string.Empty)
	            	{
	            		return currentDir;
	            	}
	        	}
			}
	    	catch (System.Exception excpt) 
			{
	        	System.Console.WriteLine(excpt.Message);
	    	}
			return currentDir;
		}

		/// <summary>
		/// Gets the file list.
		/// </summary>
		/// <returns>The file list.</returns>
		/// <param name="dir">The directory to start searching for the database files.</param>
		private static List<string> GetFileList(string dir)
		{
			List<string> fileList = new List<string>();
			try
			{
	        	foreach (String d in Directory.GetDirectories(dir))
	        	{
	            	foreach (String f in Directory.GetFiles(d, "*.*"))
	            	{
		                fileList.Add(Path.GetFileName(f));
	            	}
	            	fileList.AddRange(GetFileList(d));
				}
			}
	    	catch (System.Exception excpt) 
			{
	        	System.Console.WriteLine(excpt.Message);
	    	}
			
			return fileList;
		}
		
		/// <summary>
		/// Connect to the database
		/// </summary>
		public void Connect()
		{
			string dbPath = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal);
			dbPath += "/data/" + DataContext.databaseName;

            // When the file is missing, no exception is thrown and the connection stays null.
            if(File.Exists(dbPath) == true)
            {
				this.ConnectionString = "Data Source=" + dbPath;
				
				cn = new SqliteConnection("Data Source=" + dbPath);
				cn.Open();	
            }
		}

		/// <summary>
		/// Disconnect from the database.
		/// </summary>
		public void Disconnect()
		{
			if(cn != null)
			{
				// The connection is closed but not set to null or disposed.
				cn.Close();
			}
		}
		#endregion	
    }
}
