// Stand-in for ArcObjects (ESRI.ArcGIS.DataSourcesFile): a shapefile workspace is a folder of real
// .shp/.shx/.dbf files, read and written through NetTopologySuite.IO.Esri.Shapefile.
// A feature class shows the fields FID, Shape, then the attributes of its table, as ArcMap does.
using System;
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using NtsPoint = NetTopologySuite.Geometries.Point;

namespace ESRI.ArcGIS.DataSourcesFile
{
    public class ShapefileWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd) { return new ShapefileWorkspace(fileName); }
    }

    public class ShapefileWorkspace : IWorkspace, IFeatureWorkspace
    {
        internal readonly string Folder;

        internal ShapefileWorkspace(string folder) { Folder = folder; }

        public bool Exists() { return Directory.Exists(Folder); }

        public IFeatureClass CreateFeatureClass(string Name, IFields Fields, UID CLSID, UID EXTCLSID, esriFeatureType FeatureType, string ShapeFieldName, string ConfigKeyword)
        {
            esriGeometryType geometryType = Fields.get_Field(Fields.FindField(ShapeFieldName)).GeometryDef.GeometryType;
            // Every other geometry type, including multipoint, gives a polyline file here, whereas
            // ArcObjects writes a multipoint shapefile for multipoints.
            ShapeType shapeType = geometryType == esriGeometryType.esriGeometryPoint ? ShapeType.Point
                : geometryType == esriGeometryType.esriGeometryPolygon ? ShapeType.Polygon : ShapeType.PolyLine;
            ShapefileFeatureClass featureClass = new ShapefileFeatureClass(PathOf(Name), shapeType);
            for (int i = 0; i < Fields.FieldCount; i++)
            {
                IField field = Fields.get_Field(i);
                if (field.Type != esriFieldType.esriFieldTypeGeometry && field.Type != esriFieldType.esriFieldTypeOID)
                    featureClass.fields.AddField(field);
            }
            featureClass.Write();
            return featureClass;
        }

        public IFeatureClass OpenFeatureClass(string Name) { return ShapefileFeatureClass.Read(PathOf(Name)); }

        public ITable OpenTable(string Name) { return ShapefileFeatureClass.Read(PathOf(Name)); }

        private string PathOf(string name)
        {
            return Path.Combine(Folder, Path.GetExtension(name).ToLower() == ".shp" ? Path.GetFileNameWithoutExtension(name) : name) + ".shp";
        }
    }

    internal class ShapefileFeatureClass : IFeatureClass, ISubtypes, IDataset, ITable
    {
        private const int FirstAttribute = 2;
        private readonly string path;
        private readonly ShapeType shapeType;
        internal readonly FieldsClass fields = new FieldsClass();
        internal readonly List<ShapefileFeature> Features = new List<ShapefileFeature>();

        internal ShapefileFeatureClass(string path, ShapeType shapeType)
        {
            this.path = path;
            this.shapeType = shapeType;
            fields.AddField(new FieldClass { Name_2 = "FID", Type_2 = esriFieldType.esriFieldTypeOID });
            fields.AddField(new FieldClass { Name_2 = "Shape", Type_2 = esriFieldType.esriFieldTypeGeometry });
        }

        /// <summary>A copy of the schema: a field added to it is not in the class; AddField adds one to the class and its file.</summary>
        public IFields Fields
        {
            get
            {
                FieldsClass copy = new FieldsClass();
                for (int i = 0; i < fields.FieldCount; i++)
                    copy.AddField(fields.get_Field(i));
                return copy;
            }
        }

        public void AddField(IField Field)
        {
            fields.AddField(Field);
            Write();
        }

        public int FindField(string Name) { return fields.FindField(Name); }
        public string Name { get { return Path.GetFileNameWithoutExtension(path); } }
        public string AliasName { get { return Name; } }
        public bool HasSubtype { get { return false; } }
        /// <summary>
        /// The query filter is ignored and every feature is counted, whereas ArcObjects counts only
        /// the rows that match the filter.
        /// </summary>
        public int RowCount(object QueryFilter) { return Features.Count; }

        public IFeature CreateFeature() { return new ShapefileFeature(this); }
        public IFeatureBuffer CreateFeatureBuffer() { return new ShapefileFeature(this); }
        /// <summary>
        /// useBuffering is ignored, and each InsertFeature adds the feature in memory without
        /// writing the file until Flush.
        /// </summary>
        public IFeatureCursor Insert(bool useBuffering) { return new ShapefileCursor(this); }
        /// <summary>
        /// The filter and Recycling are ignored, so these cursors run over all features, unlike
        /// ArcObjects, which returns only the features that match the filter.
        /// </summary>
        public IFeatureCursor Update(object filter, bool Recycling) { return new ShapefileCursor(this); }
        public IFeatureCursor Search(object filter, bool Recycling) { return new ShapefileCursor(this); }

        public IDataset Copy(string copyName, IWorkspace copyWorkspace)
        {
            string copy = Path.Combine(((ShapefileWorkspace)copyWorkspace).Folder, copyName);
            foreach (string extension in new[] { ".shp", ".shx", ".dbf" })
                File.Copy(Path.ChangeExtension(path, extension), copy + extension);
            return Read(copy + ".shp");
        }

        internal void Write()
        {
            List<DbfField> dbfFields = new List<DbfField>();
            for (int i = FirstAttribute; i < fields.FieldCount; i++)
                dbfFields.Add(DbfField.Create(fields.get_Field(i).Name, ClrType(fields.get_Field(i).Type)));
            using (ShapefileWriter writer = Shapefile.OpenWrite(path, new ShapefileWriterOptions(shapeType, dbfFields.ToArray())))
            {
                foreach (ShapefileFeature feature in Features)
                {
                    IPoint point = feature.Shape as IPoint;
                    writer.Geometry = point != null ? new NtsPoint(point.X, point.Y) : (NtsGeometry)feature.Shape;
                    for (int i = FirstAttribute; i < fields.FieldCount; i++)
                    {
                        object value = feature.Value[i];
                        writer.Fields[i - FirstAttribute].Value = value == null ? null : Convert.ChangeType(value, ClrType(fields.get_Field(i).Type));
                    }
                    writer.Write();
                }
            }
        }

        internal static ShapefileFeatureClass Read(string path)
        {
            using (var reader = Shapefile.OpenRead(path))
            {
                ShapefileFeatureClass featureClass = new ShapefileFeatureClass(path, reader.ShapeType);
                foreach (DbfField field in reader.Fields)
                    featureClass.fields.AddField(new FieldClass { Name_2 = field.Name, Type_2 = FieldType(field) });
                while (reader.Read())
                {
                    ShapefileFeature feature = new ShapefileFeature(featureClass);
                    NtsPoint point = reader.Geometry as NtsPoint;
                    feature.Shape = point != null ? new Point { X = point.X, Y = point.Y } : (object)reader.Geometry;
                    for (int i = 0; i < reader.Fields.Count; i++)
                        feature.Value[FirstAttribute + i] = reader.Fields[i].Value;
                    feature.Store(false);
                }
                return featureClass;
            }
        }

        private static Type ClrType(esriFieldType type)
        {
            switch (type)
            {
                case esriFieldType.esriFieldTypeInteger: return typeof(int);
                case esriFieldType.esriFieldTypeString: return typeof(string);
                case esriFieldType.esriFieldTypeDate: return typeof(DateTime);
                default: return typeof(double);
            }
        }

        private static esriFieldType FieldType(DbfField field)
        {
            switch (field.FieldType)
            {
                case DbfType.Character: return esriFieldType.esriFieldTypeString;
                case DbfType.Date: return esriFieldType.esriFieldTypeDate;
                case DbfType.Numeric: return field.NumericScale == 0 ? esriFieldType.esriFieldTypeInteger : esriFieldType.esriFieldTypeDouble;
                default: return esriFieldType.esriFieldTypeDouble;
            }
        }
    }

    /// <summary>A row of a shapefile: Value[0] is its FID, Value[1] its shape, then its attributes.</summary>
    internal class ShapefileFeature : IFeature, IFeatureBuffer, IRowSubtypes
    {
        private readonly ShapefileFeatureClass owner;
        private object[] values;

        internal ShapefileFeature(ShapefileFeatureClass owner)
        {
            this.owner = owner;
            values = new object[owner.fields.FieldCount];
        }

        public IFields Fields { get { return owner.Fields; } }

        public object[] Value
        {
            get
            {
                if (values.Length < owner.fields.FieldCount)
                    Array.Resize(ref values, owner.fields.FieldCount);
                return values;
            }
        }

        public object Shape { get { return Value[1]; } set { Value[1] = value; } }
        public int SubtypeCode { get; set; }

        public void set_Value(int Index, object Value) { this.Value[Index] = Value; }

        /// <summary>Shapefile fields have no default values.</summary>
        public void InitDefaultValues() { }

        public void Store() { Store(true); }

        internal void Store(bool write)
        {
            if (!owner.Features.Contains(this))
            {
                Value[0] = owner.Features.Count;
                owner.Features.Add(this);
            }
            if (write)
                owner.Write();
        }

        internal ShapefileFeature CopyOf()
        {
            ShapefileFeature copy = new ShapefileFeature(owner);
            copy.values = (object[])Value.Clone();
            return copy;
        }
    }

    internal class ShapefileCursor : IFeatureCursor
    {
        private readonly ShapefileFeatureClass owner;
        private int next;

        internal ShapefileCursor(ShapefileFeatureClass owner) { this.owner = owner; }

        public IFeature NextFeature() { return next < owner.Features.Count ? owner.Features[next++] : null; }

        /// <summary>
        /// The given feature is ignored and the whole file is rewritten from every feature in
        /// memory.
        /// </summary>
        public void UpdateFeature(IFeature Object) { owner.Write(); }

        public object InsertFeature(IFeatureBuffer buffer)
        {
            ShapefileFeature feature = ((ShapefileFeature)buffer).CopyOf();
            feature.Store(false);
            return feature.Value[0];
        }

        public void Flush() { owner.Write(); }
    }
}
