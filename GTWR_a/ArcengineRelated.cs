/*
 * Turns regression output into a point shapefile and adds results to the ArcMap view.
 * Save_GTWR_Addin_Result calls CreatePointFeatureClass, which rewrites the name list in place
 * through ref, and then looks up fields by those same rewritten names. It fills each point from a
 * coordinate matrix and a coefficient matrix through a buffered insert cursor and records the .shp
 * path in a shared static field. The remaining methods add fields, update values through an update
 * cursor, copy a class, and put a shapefile or CSV table into the focus map.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesOleDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GTWR_a
{
    public static class ArcengineRelated
    {
        /// <summary>
        /// 扩展方法，用于判断输出的字段名中是否存在中文
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool HasChinese(this string str)
        {
            // Returns true when at least one character falls in the CJK Unified Ideographs range
            // U+4E00 to U+9FA5. Regex.IsMatch throws on a null string.
            return Regex.IsMatch(str, @"[\u4e00-\u9fa5]");
        }

        #region CreatePointFeatureClass
        /// <summary>
        ///  目前 对于gtwr2，输出的自变量个数应为 par 的列数，先 +Intercept，再 +SHOW_Y_HAT_b（SHOW_Y_HAT） + RESID，后 + Residuals_coe。
        ///     对于每个字段，先添加，等数据产生后再加上数值
        /// </summary>
        /// <param name="strShapeFolder">shapefile 所需全路径</param>
        /// <param name="shpname">shapefile 所需全名 ，包含extension</param>
        /// <param name="idpname">输入的自变量的读取到的名字，未加载截距，Residuals_coe，SHOW_Y_HAT_b，RESID</param>
        /// <returns></returns>

        public static IFeatureClass CreatePointFeatureClass(string strShapeFolder, string shpname, ref List<string> idpname)
        {
            #region Create IFields
            // The folder itself is opened as a shapefile workspace, so it must already exist.
            IWorkspaceFactory pWorkspaceFactory = new ShapefileWorkspaceFactoryClass();
            IFeatureWorkspace ifws = (IFeatureWorkspace)pWorkspaceFactory.OpenFromFile(strShapeFolder, 0);
            //code to build the fields collection
            IFields pFields = new FieldsClass();
            IFieldsEdit pFieldsEdit = (IFieldsEdit)pFields;
            //create a field
            IField pField = new FieldClass();
            IFieldEdit pFieldEdit = (IFieldEdit)pField;
            // This geometry field name must match the shape field name passed to
            // CreateFeatureClass below.
            pFieldEdit.Name_2 = "shape";
            pFieldEdit.Type_2 = esriFieldType.esriFieldTypeGeometry;
            IGeometryDef geometryDef = new GeometryDefClass();
            IGeometryDefEdit geometryDefEdit = (IGeometryDefEdit)geometryDef;
            geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPoint;
            // The output gets an unknown coordinate system, so its points carry no spatial
            // reference.
            geometryDefEdit.SpatialReference_2 = new UnknownCoordinateSystemClass();
            pFieldEdit.GeometryDef_2 = geometryDef;
            pFieldsEdit.AddField(pField);


            //add the new fields to the IFieldsEdit interface
            for (int i = 0; i < idpname.Count; i++)
            {
                // The single & evaluates both sides. Only a name that is longer than 4 characters
                // and contains a Chinese character is cut to its first 4 characters.
                if ((idpname[i].Length > 4) & idpname[i].HasChinese())
                {
                    idpname[i] = idpname[i].Substring(0, 4);
                }
                idpname[i] = idpname[i].Replace(" ", "_");
                // The first three names (indices 0 to 2) keep their text, apart from the Chinese
                // and space rules above. From index 3 on, a name longer than 8 characters is cut
                // to 7 and every name gets a "#" prefix. For example, "Temperature" becomes
                // "Tempera" and then "#Tempera".
                if (i > 2)
                {
                    if (idpname[i].Length > 8)
                    {
                        idpname[i] = idpname[i].Substring(0, 7);
                    }
                    // Because the list comes in by ref, the caller sees these rewritten names and
                    // must use them for its FindField lookups.
                    idpname[i] = "#" + idpname[i];
                }

                pField = new FieldClass();
                pFieldEdit = (IFieldEdit)pField;
                pFieldEdit.Name_2 = idpname[i];
                // Every input column becomes a double field, in list order.
                pFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;

                pFieldsEdit.AddField(pField);
            }
            //Intercept
            pField = new FieldClass();
            pFieldEdit = (IFieldEdit)pField;
            // Intercept is added after all input fields. The caller appends the same name to the
            // list afterwards, so list position and field order stay aligned.
            pFieldEdit.Name_2 = "Intercept";
            pFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;

            pFieldsEdit.AddField(pField);

            //use the createfeatureclass method to create a new shapefile
            IFeatureClass pFeatureClass = ifws.CreateFeatureClass(shpname, pFields,
                                                                  null, null, esriFeatureType.esriFTSimple, "shape", "");
            #endregion
            return pFeatureClass;
        }
        #endregion

        #region AddFeatureToFeatureClass
        /// <summary>
        /// 写入pointfeatureclass
        /// </summary>
        /// <param name="point"></param>
        /// <param name="pFeatureClass"></param>
        public static void AddFeatureToFeatureClass(ESRI.ArcGIS.Geometry.IPoint point, IFeatureClass pFeatureClass)
        {
            //create a new feature based on the geometry parameter that was passed in
            IFeature pFeature = pFeatureClass.CreateFeature();
            pFeature.Shape = point;
            ISubtypes pSubtypes = (ISubtypes)pFeatureClass;

            IRowSubtypes pRowSubtypes = (IRowSubtypes)pFeature;

            // The subtype code is set before InitDefaultValues, so defaults are taken for subtype
            // 1 when the class has subtypes.
            if (pSubtypes.HasSubtype)
            {
                pRowSubtypes.SubtypeCode = 1;
            }

            // Fills any field left unset with its default before Store writes the row.
            pRowSubtypes.InitDefaultValues();

            //save the new feature
            pFeature.Store();
        }



        /// <summary>
        /// Add field to feature class
        /// </summary>
        /// <param name="pFeatureClass">The p feature class.</param>
        /// <param name="name">The name.</param>
        /// <param name="aliasName">Name of the alias.</param>
        /// <param name="FieldType">Type of the field.</param>
        /// 

        public static void AddField(IFeatureClass pFeatureClass, string name, string aliasName, esriFieldType FieldType)
        {
            // Adds the field to an existing class through IClass.AddField, with the given name,
            // alias and type.
            IClass pFClass = (IClass)pFeatureClass;
            IField2 pField = new FieldClass() as IField2;

            IFieldEdit2 pFieldEdit = pField as IFieldEdit2;
            pFieldEdit.AliasName_2 = aliasName;
            pFieldEdit.Name_2 = name;
            pFieldEdit.Type_2 = FieldType;

            pFClass.AddField(pField);
        }

        #endregion
        #region SetFieldValue
        /// <summary>
        /// To update the feature
        /// </summary>
        /// <param name="Fieldname"></param>
        /// <param name="ifc"></param>
        public static void SetFieldValue(List<string> Fieldname, MathNet.Numerics.LinearAlgebra.Matrix<float> bmatrix, IFeatureClass ifc)
        {
            // With a null filter, the update cursor walks every feature. Feature number index
            // reads matrix row index, and Fieldname position findex reads matrix column findex.
            IFeatureCursor ifcur = ifc.Update(null, false);
            IFeature ifeature = ifcur.NextFeature();
            for (int index = 0; ifeature != null; index++)
            {
                for (int findex = 0; findex < Fieldname.Count; findex++)
                {
                    ifeature.set_Value(ifeature.Fields.FindField(Fieldname[findex]), bmatrix[index, findex]);
                    // The feature is written back after each field value, so once the inner loop
                    // ends all listed fields hold the row's values.
                    ifcur.UpdateFeature(ifeature);
                }

                ifeature = ifcur.NextFeature();
            }
        }
        #endregion

        #region SaveGTWR_Addin
        /// <summary>
        /// Save the GTWR Matrix model output of the Algorithm
        /// </summary>
        /// <param name="folder"> the folder path</param>
        /// <param name="outputnamewithoutex">the filename </param>
        /// <param name="STmatrix">The coordinate matrices of gwr algorithm output</param>
        /// <param name="Bmatrix">The par matrix of gwr algorithm output</param>
        /// <param name="idpname">The list of string which storing the field and the header</param>
        public static void Save_GTWR_Addin_Result(string folder, string outputnamewithoutex, List<string> idpname, List<MathNet.Numerics.LinearAlgebra.Matrix<float>> STmatrix, MathNet.Numerics.LinearAlgebra.Matrix<float> Bmatrix, string fullname)
        {
            // After this call idpname holds the shortened, prefixed field names, and these must be
            // used with FindField below.
            IFeatureClass pFeatureClass = CreatePointFeatureClass(folder, outputnamewithoutex, ref idpname);
            // The row count comes from the third matrix in the list. Its columns 0 and 1 are used
            // as the x and y of each point.
            int count = STmatrix[2].RowCount;

            // Appending Intercept makes list index i match Bmatrix column i, with the intercept
            // read from the last column.
            idpname.Add("Intercept");
            // save the data into pointfeatureclass for ArcMap Addin
            ESRI.ArcGIS.Geometry.IPoint ipoint;
            using (ESRI.ArcGIS.ADF.ComReleaser pComReleaser = new ESRI.ArcGIS.ADF.ComReleaser())
            {
                try
                {

                    // A single feature buffer is reused for every row. Each iteration overwrites
                    // its values and shape before inserting.
                    IFeatureBuffer ipfb = pFeatureClass.CreateFeatureBuffer();
                    pComReleaser.ManageLifetime(ipfb);
                    // 创建游标进行批量插入（参数 useBuffering 如果设置为 true，将启用批量插入）
                    IFeatureCursor pCursor = pFeatureClass.Insert(true);
                    pComReleaser.ManageLifetime(pCursor);
                    List<int> errorrows = new List<int>();
                    // 添加点要素
                    for (int r = 0; r < count; r++)
                    {
                        // A row that throws is recorded by its zero-based index and skipped, so
                        // one bad observation does not stop the rest.
                        try
                        {
                            ipoint = new ESRI.ArcGIS.Geometry.Point();
                            for (int i = 0; i < idpname.Count; i++)
                            {
                                // Field i takes Bmatrix[r, i]. For example, with three input names
                                // plus Intercept, columns 0 to 3 are written.
                                ipfb.set_Value(pFeatureClass.Fields.FindField(idpname[i]), Bmatrix[r, i]);
                            }
                            ipoint.PutCoords(STmatrix[2][r, 0], STmatrix[2][r, 1]);
                            ipfb.Shape = ipoint;
                            pCursor.InsertFeature(ipfb);
                        }
                        catch (Exception)
                        {
                            errorrows.Add(r);
                        }


                    }
                    // Writes the buffered inserts to the shapefile before any error report or
                    // later use of the file.
                    pCursor.Flush();
                    if (errorrows.Count != 0)
                    {
                        // Lists the zero-based indices of every row that failed to insert.
                        MessageBox.Show("Find error in observation:" + string.Join(", ", errorrows) + " line.", "Geographically and Temporally Weighted Regression", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }

                    try
                    {
                        // The name is given without an extension, so ".shp" is appended to form
                        // the full path kept in the shared static field.
                        global::GTWR.COMMONMETHOD.shpfilename = folder + Path.DirectorySeparatorChar + outputnamewithoutex + ".shp";
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {


                }
            }

        }
        #endregion

        #region saveFeatureClass
        /// <summary>
        /// 把一个要素类输出成一个文件夹。
        /// </summary>
        /// <param name="pFeatureClass"></param>
        /// <param name="fileName"></param>
        public static void saveFeatureClass(IFeatureClass pFeatureClass, string fileName)
        {
            try
            {
                // Splits the target path into the new dataset name and the folder that will hold
                // it.
                string pDSName = Path.GetFileName(fileName);
                string paName = Path.GetDirectoryName(fileName);
                IDataset pDataset = pFeatureClass as IDataset;
                ESRI.ArcGIS.Geodatabase.IWorkspaceFactory workspaceFactory = new ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass();
                ESRI.ArcGIS.Geodatabase.IFeatureWorkspace pFeatureWorkspace = workspaceFactory.OpenFromFile(paName, 0) as ESRI.ArcGIS.Geodatabase.IFeatureWorkspace;
                //要素复制产生新的Dataset
                IWorkspace workspace = pFeatureWorkspace as IWorkspace;
                // Exists is asked of the folder workspace. After the message is shown, the copy
                // still runs.
                if (workspace.Exists())
                {
                    MessageBox.Show("File Existed");
                }
                // Copies the dataset under the file name part into the opened shapefile workspace.
                pDataset.Copy(pDSName, pFeatureWorkspace as IWorkspace); //要素复制产生新的Dataset
            }
            catch
            {
                // Any failure in this method shows one generic message box, and nothing is
                // rethrown.
                MessageBox.Show("错误");
            }
        }
        #endregion

        #region AddCsvfile
        public static void AddCsvfile(IActiveView activeView, string path)
        {
            IWorkspaceFactory workspaceFactory;

            IFeatureWorkspace featureWorkspace;
            ITable pTable;

            workspaceFactory = new TextFileWorkspaceFactoryClass();
            // The file's folder is opened as a text-file workspace, and the file name is then
            // opened as a table in it.
            featureWorkspace = (IFeatureWorkspace)workspaceFactory.OpenFromFile(Path.GetDirectoryName(path), 0);
            pTable = featureWorkspace.OpenTable(Path.GetFileName(path));

            IStandaloneTable pStandaloneTable = new StandaloneTableClass();
            pStandaloneTable.Table = pTable;
            IMap pMap = activeView.FocusMap;
            IStandaloneTableCollection pStandaloneTableCollection = (IStandaloneTableCollection)pMap;
            pStandaloneTableCollection.AddStandaloneTable(pStandaloneTable);
            // ContentsChanged updates the table of contents, and Refresh redraws the view.
            activeView.ContentsChanged();
            activeView.Refresh();
        }
        #endregion
        #region AddShapefileManually Func
        /// <summary>
        /// 当输出任务完成后，把这个shapefile 添加到arcmap当中
        /// </summary>
        /// <param name="activeView"></param>
        /// <param name="path"></param>
        public static void AddShapefile(IActiveView activeView, string path)
        {
            // Nothing happens for a null view, and an empty path is skipped by the check below.
            if (activeView == null) return;
            //Filter the data which only can be added
            if (path != "")
            {
                ESRI.ArcGIS.Geodatabase.IWorkspaceFactory shapefileWorkspaceFactory = new ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass();
                // The feature class is opened by the file name without its extension, inside the
                // file's folder.
                ESRI.ArcGIS.Geodatabase.IFeatureWorkspace featureWorkspace = (ESRI.ArcGIS.Geodatabase.IFeatureWorkspace)(shapefileWorkspaceFactory.OpenFromFile(System.IO.Path.GetDirectoryName(path), 0));
                //Load IFeatureClass.
                ESRI.ArcGIS.Geodatabase.IFeatureClass featureClass = featureWorkspace.OpenFeatureClass(System.IO.Path.GetFileNameWithoutExtension(path));

                //Create FeatureLayer
                IFeatureLayer featureLayer = new FeatureLayerClass();
                featureLayer.FeatureClass = featureClass;
                // The layer is shown under the feature class alias name.
                featureLayer.Name = featureClass.AliasName;
                featureLayer.Visible = true;

                //Add Layer into the Layer of Arcmap
                activeView.FocusMap.AddLayer(featureLayer);
                // Zooms to the full extent so the new layer is in view, then redraws only the
                // geography phase.
                activeView.Extent = activeView.FullExtent;
                activeView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);

            }


        }


        #endregion
    }
}
