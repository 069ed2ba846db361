using System.IO;
using ZenroLin.Mobile.Config;

namespace ZenroLin.Mobile.Core
{
	public static class DataAccess
	{
		/// <summary>
		/// The local database of the app, in the app's folder.
		/// </summary>
		public const string DatabaseFile = "ZenroLin.sdf";

		/// <summary>
		/// Moves the local database aside (ZenroLin.sdf.yyyyMMddHHmmss.bak) so that the app starts with a new one.
		/// Rename only, the data is kept. Throws when there is no database.
		/// </summary>
		public static void BackupDeleteDatabase()
		{
			var database = BaseConfig.ApplicationStartupPath + DatabaseFile;
			File.Move(database, database + "." + DateTimeUtil.DateTimeUtcNow.ToString("yyyyMMddHHmmss") + ".bak");
		}
	}
}
