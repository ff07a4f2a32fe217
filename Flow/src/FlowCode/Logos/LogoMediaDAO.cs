/*
 * Loads the logo_media rows for one tag, sorted by path and then file name, into a
 * FolderFileCollection that builds the folder tree. It also reads the LogoFullPathDisplay
 * preference afresh on each access.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Web;
using Flow.Common;
using Flow.Data;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode.Logos
{
	public class LogoMediaDAO : BaseDAO
	{
		public FolderFileCollection GetLogoListByFolder(string tagName)
		{
			const string sql = "SELECT `ID`, `fileName`, `relativePath` FROM logo_media WHERE `tagName` = @tagName ORDER BY relativePath, fileName;";
			var files = new FolderFileCollection();
			try
			{
				using (var conn = GetMySQLConnection())
				{
					conn.Open();
					using (var cmd = new MySqlCommand(sql, conn))
					{
						cmd.Parameters.AddWithValue("tagName", tagName);
						// SequentialAccess requires the columns to be read in index order, which
						// the loop does (0, 1, 2).
						using (var reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
						{
							while (reader.Read())
							{
								files.Add(new FolderFile(Convert.ToString(reader.GetUInt32(0)), reader.GetString(1), GetNullableString(reader, 2)));
							}
						}
					}
					conn.Close();
				}
			}
			catch (Exception ex)
			{
				// The error is reported and then rethrown, so callers never receive a partly
				// filled collection.
				ReportError(ex, HttpUtility.HtmlEncode(sql));
				throw;
			}
			return files;
		}

		static readonly string FullPathKey = "LogoFullPathDisplay";

		public static bool DisplayFullPath
		{
			get
			{
				var pref = new TalmeviaPreferences(false);
				return pref.PreferenceKeyBool(FullPathKey);
			}
		}
	}
}
