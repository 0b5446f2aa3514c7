// Stand-in for ArcObjects (ESRI.ArcGIS.DataSourcesOleDB): a text file workspace is a folder whose
// OpenTable(file) reads a comma separated table (a header line, then one line a row).
using System;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesOleDB
{
    public class TextFileWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd) { return new TextFileWorkspace(fileName); }
    }

    internal class TextFileWorkspace : IWorkspace, IFeatureWorkspace
    {
        internal readonly string Folder;

        internal TextFileWorkspace(string folder) { Folder = folder; }

        public bool Exists() { return Directory.Exists(Folder); }

        public ITable OpenTable(string Name) { return new TextTable(Path.Combine(Folder, Name)); }

        public IFeatureClass CreateFeatureClass(string Name, IFields Fields, UID CLSID, UID EXTCLSID, esriFeatureType FeatureType, string ShapeFieldName, string ConfigKeyword)
        {
            throw new NotSupportedException("A text file workspace holds tables only.");
        }

        public IFeatureClass OpenFeatureClass(string Name)
        {
            throw new NotSupportedException("A text file workspace holds tables only.");
        }
    }

    internal class TextTable : ITable, IDataset
    {
        private readonly string path;
        private readonly string[] lines;

        internal TextTable(string path)
        {
            this.path = path;
            lines = File.ReadAllLines(path).Where(line => line != "").ToArray();
        }

        public string Name { get { return Path.GetFileName(path); } }

        /// <summary>
        /// The query filter is ignored and every data row is counted, unlike ArcObjects, which
        /// counts only rows matching the filter: four non-empty lines, header included, give 3.
        /// </summary>
        public int RowCount(object QueryFilter) { return lines.Length - 1; }

        public IDataset Copy(string copyName, IWorkspace copyWorkspace)
        {
            string copy = Path.Combine(((TextFileWorkspace)copyWorkspace).Folder, copyName);
            File.Copy(path, copy);
            return new TextTable(copy);
        }
    }
}
