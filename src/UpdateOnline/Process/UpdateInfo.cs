/*
 * Reads and appends records in XML files in the Update folder beside the executable, using the
 * dsUpdateOnline typed dataset. Each reader loads one table and returns a column from its last
 * row, or an empty string when the file is missing or has no rows. WriteRecordUpdate appends a row
 * for a new update, so ReadVersion then returns that row's NewVersion.
 */
using System;
using System.Data;
using System.IO;
using Perfect.UpdateOnl.DS;

namespace Perfect.UpdateOnline.Process
{
    class UpdateInfo
    {
        public static string ReadVersion()
        {
            dsUpdateOnline dsData = new dsUpdateOnline();
            int i = 0;
            if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\Update\\UpdateFile.xml"))
            {
                dsData.UpdateFile.ReadXml(System.Windows.Forms.Application.StartupPath + "\\Update\\UpdateFile.xml");
                i = dsData.UpdateFile.Rows.Count;
            }            
            // The last row counts as the current record; for example, with three rows, Rows[2]
            // supplies the version.
            return i == 0 ? string.Empty : dsData.UpdateFile.Rows[i - 1]["NewVersion"].ToString();
        }

        public static string ReadOutFile()
        {
            dsUpdateOnline dsData = new dsUpdateOnline();
            int i = 0;
            if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\Update\\UpdateConfig.xml"))
            {
                dsData.UpdateConfig.ReadXml(System.Windows.Forms.Application.StartupPath + "\\Update\\UpdateConfig.xml");
                i = dsData.UpdateConfig.Rows.Count;
            }
            return i == 0 ? string.Empty : dsData.UpdateConfig.Rows[i - 1]["OutFile"].ToString();
        }
        /// <summary>
        /// The same lookup as ReadOutFile on UpdateConfig.xml, returning the UpdateType column
        /// instead.
        /// </summary>
        public static string ReadUpdateType()
        {
            dsUpdateOnline dsData = new dsUpdateOnline();
            int i = 0;
            if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\Update\\UpdateConfig.xml"))
            {
                dsData.UpdateConfig.ReadXml(System.Windows.Forms.Application.StartupPath + "\\Update\\UpdateConfig.xml");
                i = dsData.UpdateConfig.Rows.Count;
            }
            return i == 0 ? string.Empty : dsData.UpdateConfig.Rows[i-1]["UpdateType"].ToString();
        }

        public static void WriteRecordUpdate(UpdateFile updateFile)
        {
            dsUpdateOnline dsData = new dsUpdateOnline();
            string urlFileXML = System.Windows.Forms.Application.StartupPath + "\\Update\\UpdateFile.xml";

            if (File.Exists(urlFileXML))
            {
                dsData.UpdateFile.ReadXml(urlFileXML);
            }

            // The timestamp is stored as DateTime.Now text in the current culture's format.
            dsData.UpdateFile.AddUpdateFileRow(updateFile.Id, updateFile.NewVersion, updateFile.ZipName, DateTime.Now.ToString());
            // Rewrites the whole file with every earlier row plus the new one, and no inline
            // schema.
            dsData.WriteXml(urlFileXML, XmlWriteMode.IgnoreSchema);
        }
    }
}
