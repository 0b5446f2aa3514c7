// Stand-in for ArcObjects (ESRI.ArcGIS.Geodatabase): fields, feature classes, features, cursors and tables.
// The workspaces that hold them are in DataSourcesFile.cs (shapefiles) and DataSourcesOleDB.cs (text files).
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldType
    {
        esriFieldTypeOID,
        esriFieldTypeGeometry,
        esriFieldTypeInteger,
        esriFieldTypeDouble,
        esriFieldTypeString,
        esriFieldTypeDate
    }

    public enum esriFeatureType
    {
        esriFTSimple,
        esriFTSimpleJunction,
        esriFTSimpleEdge,
        esriFTComplexJunction,
        esriFTComplexEdge,
        esriFTAnnotation,
        esriFTDimension
    }

    public interface IWorkspaceFactory
    {
        IWorkspace OpenFromFile(string fileName, int hWnd);
    }

    public interface IWorkspace
    {
        bool Exists();
    }

    public interface IFeatureWorkspace
    {
        IFeatureClass CreateFeatureClass(string Name, IFields Fields, UID CLSID, UID EXTCLSID, esriFeatureType FeatureType, string ShapeFieldName, string ConfigKeyword);
        IFeatureClass OpenFeatureClass(string Name);
        ITable OpenTable(string Name);
    }

    public interface IFeatureDataset
    {
        IFeatureClass CreateFeatureClass(string Name, IFields Fields, UID CLSID, UID EXTCLSID, esriFeatureType FeatureType, string ShapeFieldName, string ConfigKeyword);
    }

    public interface IFields
    {
        int FieldCount { get; }
        IField get_Field(int Index);
        int FindField(string Name);
    }

    public interface IFieldsEdit : IFields
    {
        void AddField(IField Field);
    }

    public class FieldsClass : IFieldsEdit
    {
        private readonly List<IField> fields = new List<IField>();

        public int FieldCount { get { return fields.Count; } }
        public IField get_Field(int Index) { return fields[Index]; }
        public int FindField(string Name) { return fields.FindIndex(f => string.Equals(f.Name, Name, System.StringComparison.OrdinalIgnoreCase)); }
        public void AddField(IField Field) { fields.Add(Field); }
    }

    public interface IField
    {
        string Name { get; }
        esriFieldType Type { get; }
        IGeometryDef GeometryDef { get; }
    }

    public interface IField2 : IField
    {
    }

    public interface IFieldEdit : IField
    {
        string Name_2 { set; }
        string AliasName_2 { set; }
        esriFieldType Type_2 { set; }
        IGeometryDef GeometryDef_2 { set; }
    }

    public interface IFieldEdit2 : IFieldEdit
    {
    }

    public class FieldClass : IField2, IFieldEdit2
    {
        public string Name { get; private set; }
        public string AliasName { get; private set; }
        public esriFieldType Type { get; private set; }
        public IGeometryDef GeometryDef { get; private set; }
        public string Name_2 { set { Name = value; } }
        public string AliasName_2 { set { AliasName = value; } }
        public esriFieldType Type_2 { set { Type = value; } }
        public IGeometryDef GeometryDef_2 { set { GeometryDef = value; } }
    }

    public interface IGeometryDef
    {
        esriGeometryType GeometryType { get; }
    }

    public interface IGeometryDefEdit : IGeometryDef
    {
        esriGeometryType GeometryType_2 { set; }
        ISpatialReference SpatialReference_2 { set; }
        int GridCount_2 { set; }
        void set_GridSize(int Index, double size);
    }

    /// <summary>Shapefiles keep no spatial index grid: its count and sizes are not kept.</summary>
    public class GeometryDefClass : IGeometryDefEdit
    {
        public esriGeometryType GeometryType { get; private set; }
        public ISpatialReference SpatialReference { get; private set; }
        public esriGeometryType GeometryType_2 { set { GeometryType = value; } }
        public ISpatialReference SpatialReference_2 { set { SpatialReference = value; } }
        public int GridCount_2 { set { } }
        public void set_GridSize(int Index, double size) { }
    }

    public interface IClass
    {
        IFields Fields { get; }
        int FindField(string Name);
        void AddField(IField Field);
    }

    public interface IFeatureClass : IClass
    {
        string AliasName { get; }
        IFeature CreateFeature();
        IFeatureBuffer CreateFeatureBuffer();
        IFeatureCursor Insert(bool useBuffering);
        IFeatureCursor Update(object filter, bool Recycling);
        IFeatureCursor Search(object filter, bool Recycling);
    }

    public interface ISubtypes
    {
        bool HasSubtype { get; }
    }

    public interface IDataset
    {
        string Name { get; }
        IDataset Copy(string copyName, IWorkspace copyWorkspace);
    }

    public interface ITable
    {
        int RowCount(object QueryFilter);
    }

    public interface IFeatureBuffer
    {
        object Shape { get; set; }
        void set_Value(int Index, object Value);
    }

    /// <summary>Value[i] is the value of field i, as COM's indexed property reads it.</summary>
    public interface IFeature
    {
        object Shape { get; set; }
        IFields Fields { get; }
        object[] Value { get; }
        void set_Value(int Index, object Value);
        void Store();
    }

    public interface IRowSubtypes
    {
        int SubtypeCode { set; }
        void InitDefaultValues();
    }

    public interface IFeatureCursor
    {
        IFeature NextFeature();
        void UpdateFeature(IFeature Object);
        object InsertFeature(IFeatureBuffer buffer);
        void Flush();
    }

    public interface IObjectClassDescription
    {
        IFields RequiredFields { get; }
        UID InstanceCLSID { get; }
        UID ClassExtensionCLSID { get; }
    }

    public interface IFeatureClassDescription
    {
        string ShapeFieldName { get; }
    }

    /// <summary>Describes a simple feature class: its required fields are an object id and a shape.</summary>
    public class FeatureClassDescriptionClass : IFeatureClassDescription, IObjectClassDescription
    {
        public string ShapeFieldName { get { return "Shape"; } }
        public UID InstanceCLSID { get; } = new UIDClass();
        public UID ClassExtensionCLSID { get { return null; } }

        public IFields RequiredFields
        {
            get
            {
                IFieldsEdit fields = new FieldsClass();
                fields.AddField(new FieldClass { Name_2 = "OBJECTID", Type_2 = esriFieldType.esriFieldTypeOID });
                fields.AddField(new FieldClass { Name_2 = ShapeFieldName, Type_2 = esriFieldType.esriFieldTypeGeometry, GeometryDef_2 = new GeometryDefClass() });
                return fields;
            }
        }
    }

    public interface IEnumFieldError
    {
    }

    public interface IFieldChecker
    {
        IWorkspace ValidateWorkspace_2 { set; }
        void Validate(IFields Fields, out IEnumFieldError Error, out IFields FixedFields);
    }

    /// <summary>Fixes field names for the workspace: letters, digits and '_', at most 10 characters in a shapefile's table.</summary>
    public class FieldCheckerClass : IFieldChecker
    {
        private IWorkspace workspace;

        public IWorkspace ValidateWorkspace_2 { set { workspace = value; } }

        public void Validate(IFields Fields, out IEnumFieldError Error, out IFields FixedFields)
        {
            IFieldsEdit fixedFields = new FieldsClass();
            bool renamed = false;
            for (int i = 0; i < Fields.FieldCount; i++)
            {
                IField field = Fields.get_Field(i);
                string name = new string(field.Name.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
                if (workspace is DataSourcesFile.ShapefileWorkspace && name.Length > 10)
                    name = name.Substring(0, 10);
                if (name != field.Name)
                    renamed = true;
                fixedFields.AddField(new FieldClass { Name_2 = name, Type_2 = field.Type, GeometryDef_2 = field.GeometryDef });
            }
            // Any renamed field gives an empty marker object, whereas ArcObjects' IEnumFieldError
            // lists each field error.
            Error = renamed ? new FieldErrors() : null;
            FixedFields = fixedFields;
        }

        private class FieldErrors : IEnumFieldError
        {
        }
    }
}
