/*
 * Wraps one database row of update-check data as read-only values, turning raw columns into typed
 * dates and a readable download-source label when it is constructed. Rows can be printed as
 * tab-separated text beneath a matching header, and they sort by check date.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Garbera.Updater
{
    public class UpdatesRowObject : IComparable<UpdatesRowObject>
    {
        private string m_Domain;
        private string m_Product;
        private DateTime m_InstallID;
        private string m_Version;
        private DateTime m_CheckDate;
        private string m_RegisteredUserID;
        private string m_DownloadSource;

        /// <summary>
        /// Reads columns by position, so the query must return domain, product, install ticks,
        /// version, check ticks, user ID and source code in that order; a non-numeric tick column
        /// makes long.Parse throw.
        /// </summary>
        public UpdatesRowObject(SqlDataReader reader)
        {
            m_Domain = reader[0].ToString();
            m_Product = reader[1].ToString();
            m_InstallID = new DateTime(long.Parse(reader[2].ToString()));
            m_Version = reader[3].ToString();
            m_CheckDate = new DateTime(long.Parse(reader[4].ToString()));
            m_RegisteredUserID = reader[5].ToString();

            string src = reader[6].ToString();
            // Codes match AutoUpdate's SOURCE_ constants; any other value, including an empty one,
            // becomes "Unknown".
            switch (src)
            {
                case AutoUpdate.SOURCE_TEST: m_DownloadSource = "Test"; break;
                case AutoUpdate.SOURCE_JALVEVIO_COM: m_DownloadSource = "JalveVio.com"; break;
                case AutoUpdate.SOURCE_CALTELIN_COM: m_DownloadSource = "CalteLin.com"; break;
                case AutoUpdate.SOURCE_DORDEBEX_COM: m_DownloadSource = "Dordebex.com"; break;
                case AutoUpdate.SOURCE_DOWNLOAD_COM: m_DownloadSource = "Download.com"; break;
                default: m_DownloadSource = "Unknown"; break;
            }
        }

        #region get properties
        public string Domain { get { return m_Domain; } }
        public string Product { get { return m_Product; } }
        public DateTime InstallID { get { return m_InstallID; } }
        public string Version { get { return m_Version; } }
        public DateTime CheckDate { get { return m_CheckDate; } }
        public string RegisteredUserID { get { return m_RegisteredUserID; } }
        public string DownloadSource { get { return m_DownloadSource; } }
        /// <summary>
        /// Counts whole days only, so a check 36 hours after install gives 1.
        /// </summary>
        public int DaysSinceInstall { get { return m_CheckDate.Subtract(m_InstallID).Days; } }

        #endregion


        #region public overrides
        /// <summary>
        /// Two tabs separate the fields in both ToString and GetToStringHeader, so the header's
        /// columns line up with the row text.
        /// </summary>
        static string delim = "\t\t";

        public override string ToString()
        {
            return m_Domain + delim + m_Product + delim +
                m_InstallID.ToString("MM/dd/yyyy HH:mm:ss") + delim + m_Version + delim +
                m_CheckDate.ToString("MM/dd/yyyy HH:mm:ss") + delim + m_RegisteredUserID + delim +
                m_DownloadSource;
        }


        public static string GetToStringHeader()
        {
            return "Domain" + delim + "Product" + delim + "InstallID" + delim + "Version" + delim +
                "Check Date" + delim + "UserID" + delim + "Download Source";
        }

        #endregion


        #region IComparable<UpdatesRowObject> Members

        /// <summary>
        /// Orders rows by check date alone, so sorting a list of rows puts them in chronological
        /// order.
        /// </summary>
        public int CompareTo(UpdatesRowObject other)
        {
            return CheckDate.CompareTo(other.CheckDate);
        }

        #endregion
    }
}
