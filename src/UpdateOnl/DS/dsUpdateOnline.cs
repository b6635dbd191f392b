/*
 * Builds a DataSet named dsUpdateOnline with two tables: UpdateFile with Id, NewVersion, ZipName
 * and DateUpdate, and UpdateConfig with UpdateType and OutFile. Every column has type string
 * because none is given a type.
 */
using System.Data;

namespace Perfect.UpdateOnl.DS
{
    /// <summary>
    /// Data set of Update/UpdateFile.xml (the installed versions) and Update/UpdateConfig.xml.
    /// </summary>
    public class dsUpdateOnline : DataSet
    {
        public dsUpdateOnline()
        {
            DataSetName = "dsUpdateOnline";
            UpdateFile = new UpdateFileDataTable();
            UpdateConfig = new DataTable("UpdateConfig");
            UpdateConfig.Columns.Add("UpdateType");
            UpdateConfig.Columns.Add("OutFile");
            Tables.Add(UpdateFile);
            Tables.Add(UpdateConfig);
        }

        public UpdateFileDataTable UpdateFile { get; private set; }

        public DataTable UpdateConfig { get; private set; }

        public class UpdateFileDataTable : DataTable
        {
            public UpdateFileDataTable() : base("UpdateFile")
            {
                Columns.Add("Id");
                Columns.Add("NewVersion");
                Columns.Add("ZipName");
                Columns.Add("DateUpdate");
            }

            public DataRow AddUpdateFileRow(string id, string newVersion, string zipName, string dateUpdate)
            {
                // Values go in by position, so the argument order must stay Id, NewVersion,
                // ZipName, DateUpdate; the row is returned after it is added.
                return Rows.Add(id, newVersion, zipName, dateUpdate);
            }
        }
    }
}
