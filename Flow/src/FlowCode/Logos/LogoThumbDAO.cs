using System;
using System.Web;
using Flow.Data;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode.Logos
{
    /// <summary>
    /// A logo's thumbnail image bytes.
    /// </summary>
    public class LogoThumb
    {
        public uint Id { get; set; }
        public byte[] Thumbnail;
    }

    /// <summary>
    /// Reads the `thumbnail` column of `logo_media`.
    /// </summary>
    public class LogoThumbDAO : BaseDAO
    {
        private const string Sql = "SELECT `ID`, `thumbnail` FROM `logo_media` WHERE `ID` = @id;";

        /// <summary>
        /// Returns null when no logo has the id; Thumbnail is null when the logo has none.
        /// </summary>
        public LogoThumb GetLogoThumb(uint logoId)
        {
            LogoThumb thumb = null;
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                using (MySqlCommand cmd = new MySqlCommand(Sql, conn))
                {
                    cmd.Parameters.AddWithValue("id", logoId);
                    conn.Open();
                    using (MySqlDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            thumb = new LogoThumb { Id = logoId };
                            GetNullableBlob(r, 1, ref thumb.Thumbnail);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(Sql));
                throw;
            }
            return thumb;
        }
    }
}
