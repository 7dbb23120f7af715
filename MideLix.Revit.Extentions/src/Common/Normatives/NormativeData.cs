using System.Data;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;

namespace MideLix.Revit.Extentions.Common.Normatives
{
    public class NormativeData
    {
        private readonly UIApplication _uiApp;
        private readonly string _libraryLocation;
        private readonly string _folder;

        public NormativeData(UIApplication uiApp, string libraryLocation, string folder)
        {
            _uiApp = uiApp;
            _libraryLocation = libraryLocation;
            _folder = folder;
        }

        // One row (Name, FullPath) per standard, i.e. per sub-folder.
        public DataTable GetNormativeFoldersDataTable(bool addEmptyRow)
        {
            string folder = Path.Combine(_libraryLocation, _folder);
            // A missing folder gives a table holding only the optional empty row.
            return GetDataTable(addEmptyRow, Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0]);
        }

        // One row (Name, FullPath) per data file of the folder (and of its sub-folders when recursive).
        public DataTable GetNormativeFilesDataTable(bool addEmptyRow, bool recursive)
        {
            string folder = Path.Combine(_libraryLocation, _folder);
            return GetDataTable(addEmptyRow, Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.csv", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly) : new string[0]);
        }

        private static DataTable GetDataTable(bool addEmptyRow, string[] paths)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("FullPath", typeof(string));
            if (addEmptyRow)
            {
                // When asked for, the empty row always comes first, before the sorted paths.
                dataTable.Rows.Add("", "");
            }

            // Sorted by full path, so recursive files group by folder: a\z.csv comes before
            // b\a.csv.
            foreach (string path in paths.OrderBy(p => p))
            {
                // Name is the last path part with any extension, e.g. pipes.csv; FullPath is
                // absolute.
                dataTable.Rows.Add(Path.GetFileName(path), Path.GetFullPath(path));
            }

            return dataTable;
        }
    }
}
