using System;
using System.IO;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.SQLiteProvider))]
namespace Seldania
{
	/// <summary>
	/// The app's SQLite database: one file in the app's storage (the personal folder, where
	/// StorageProvider keeps the chat files too), made on first use.
	/// </summary>
	public class SQLiteProvider : ISQLite
	{
		const string FILE_NAME = "Seldania.db3";

		/// <summary>
		/// Read at each call, as StorageProvider reads the storage folder.
		/// </summary>
		static string DatabasePath
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FILE_NAME); }
		}

		public SQLiteConnection GetConnection()
		{
			return new SQLiteConnection(DatabasePath);
		}

		public SQLiteAsyncConnection GetAsyncConnection()
		{
			return new SQLiteAsyncConnection(DatabasePath);
		}
	}
}
