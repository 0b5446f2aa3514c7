/*
 * Loads the field names of a CSV/TXT header or a shapefile into Namelist and fills the dialog's
 * pickers with them. It then turns the user's choices into column indexes and settings on gpro.
 * GTWR_pre must run first, because Initalize2 returns early without names and CreateIndex and
 * Create_Validate_Process read Namelist. Shapefiles are also added as a layer to the map in
 * COMMONMETHOD.IMP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesOleDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Framework;
using System.Windows.Forms;

using Microsoft.Win32;

namespace GTWR
{
    public class GTWR_Form
    {
        public GTWR_Processing gpro = new GTWR_Processing();
        /// <summary>
        /// Column names of the current input; a missing file in GTWR_pre leaves the previous list
        /// in place.
        /// </summary>
        private List<string> Namelist;
        public void GTWR_pre(string filename)
        {
            if (!File.Exists(filename))
            {
                
                
            }
            else
            {
                string extension = Path.GetExtension(filename);
                // Text input is read as comma-separated with its first line as header, split on
                // every comma with no quote handling.
                if (extension == ".csv" | extension == ".CSV"|extension==".txt"|extension==".TXT")
                {
                    System.Text.Encoding encode = COMMONMETHOD.GetFileEncodeType(filename);
                    FileStream a = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    StreamReader sr = new StreamReader(a, encode);
                    Namelist = sr.ReadLine().Split(',').ToList<string>();
                }
                else if (extension == ".shp" | extension == ".SHP")
                {
                    // The layer must be added first because its fields are then found by layer
                    // name, which addonelayer sets to the file name without extension.
                    addonelayer(filename);
                    Namelist = GetNameListFromLayer(Path.GetFileNameWithoutExtension(filename));
                }
            }
        }

        /// <summary>
        /// Returns the first layer of the view's focus map with that name, or null for a null
        /// argument or no match.
        /// </summary>
        public ESRI.ArcGIS.Carto.ILayer GetLayer(ESRI.ArcGIS.Carto.IActiveView activeView, string layerName)
        {
            if (activeView == null || layerName == null)
            {
                return null;
            }
            IMap map = activeView.FocusMap;
            int c = map.LayerCount;
            for (int i = 0; i < c; i++)
            {
                if (layerName == map.get_Layer(i).Name)
                {
                    return map.get_Layer(i);
                }
            }
            return null;
        }
        /// <summary>
        /// Names come from the first feature's Fields, which include every field of the class; an
        /// unknown layer gives an empty list, and a class with no features leaves testFeature null.
        /// </summary>
        public List<string> GetNameListFromLayer(string layername)
        {
            List<string> result = new List<string>();
            ESRI.ArcGIS.Carto.IGeoFeatureLayer layer
= COMMONMETHOD.getGeoLayer(layername);
            if (layer == null)
                return new List<string>();
            IFeatureCursor cursor = layer.FeatureClass.Search(null, false);
            IFeature testFeature = cursor.NextFeature();
            IFields fields = testFeature.Fields;
            for (int i = 0; i < fields.FieldCount; i++)
            {
                    result.Add(fields.get_Field(i).Name);
            }
            return result;
        }

        /// <summary>
        /// Opens the file's folder as a shapefile workspace and the class named after the file,
        /// then adds it as a visible layer to COMMONMETHOD.IMP; an empty name does nothing.
        /// </summary>
        public void addonelayer(string FileName)
        {

            if (FileName != "")
            {
                IWorkspaceFactory pWSF;
                IFeatureWorkspace pFWS;
                IFeatureClass pFC;
                ESRI.ArcGIS.Carto.IFeatureLayer pFeatureLayer;
                pWSF = new ShapefileWorkspaceFactoryClass();
                pFWS = (IFeatureWorkspace)pWSF.OpenFromFile(Path.GetDirectoryName(FileName), 0);
                pFC = pFWS.OpenFeatureClass(Path.GetFileNameWithoutExtension(FileName));
                pFeatureLayer = new FeatureLayerClass();
                pFeatureLayer.FeatureClass = pFC;
                pFeatureLayer.Name = Path.GetFileNameWithoutExtension(FileName);
                pFeatureLayer.Visible = true;
                COMMONMETHOD.IMP.AddLayer(pFeatureLayer);

            }
        }
        /// <summary>
        /// Moves the selected items of lb1 to lb2, skipping any item already in lb2.
        /// </summary>
        public void Add(System.Windows.Forms.ListBox lb1, System.Windows.Forms.ListBox lb2)
        {
            if (lb1.SelectedItem == null)
                return;
            int length;

            length = lb1.SelectedItems.Count;
            // Selections are copied first because removing an item from lb1 changes its
            // SelectedItems during the loop.
            List<string> ss;
            ss = new List<string>();
            for (int i = 0; i < length; i++)
            {
                ss.Add(lb1.SelectedItems[i].ToString());
            }
            for (int i = 0; i < length; i++)
            {
                string ComboItem;
                ComboItem = ss[i];
                if (ComboItem == null)
                {
                    return;
                }
                else
                {
                    // A null or empty item ends the whole move, so items after it stay in lb1.
                    if (ComboItem == "")
                        return;
                    if (!lb2.Items.Contains(ComboItem) & lb1.Items.Contains(ComboItem))
                    {
                        lb1.Items.Remove(ComboItem);
                        lb2.Items.Add(ComboItem);
                    }
                }
            }
        }
        /// <summary>
        /// Moves every item without checking for duplicates already in lb2.
        /// </summary>
        public void AddAll(System.Windows.Forms.ListBox lb1, System.Windows.Forms.ListBox lb2)
        {
            if (lb1.Items == null)
                return;
            lb2.Items.AddRange(lb1.Items);
            lb1.Items.Clear();
        }


        /// <summary>
        /// Clears every field picker and refills each with the full Namelist.
        /// </summary>
        public void Initalize2(System.Windows.Forms.ComboBox dp, System.Windows.Forms.ListBox idp, System.Windows.Forms.ComboBox xc, System.Windows.Forms.ComboBox yc, System.Windows.Forms.ComboBox timestamp,System.Windows.Forms.ListBox idpinuse)
        {
            if (Namelist == null)
                return;
            dp.Items.Clear();
            dp.Text = "";
            idpinuse.Items.Clear();
            idp.Items.Clear();
            xc.Items.Clear();
            yc.Items.Clear();
            xc.Text = "";
            yc.Text = "";
            timestamp.Text = "";
            timestamp.Items.Clear();
            dp.Items.AddRange(Namelist.ToArray());
            idp.Items.AddRange(Namelist.ToArray());
            xc.Items.AddRange(Namelist.ToArray());
            yc.Items.AddRange(Namelist.ToArray());
            timestamp.Items.AddRange(Namelist.ToArray());
        }
        /// <summary>
        /// These strings are compared literally by Create_Validate_Process and
        /// Format_ValidateMySelf, so renaming one changes which branch runs; defaults are Fixed,
        /// AICc, GTWR and exp.
        /// </summary>
        public void Initialize(ComboBox kt, ComboBox bm, ComboBox rt,ComboBox disdecline)
        {
            kt.Items.Clear();
            bm.Items.Clear();
            rt.Items.Clear();
            disdecline.Items.Clear();
            kt.Items.Add("Fixed");
            kt.Items.Add("Adaptive");
            kt.SelectedIndex = 0;
            bm.Items.Add("AICc");
            bm.Items.Add("Cross Vailidation(CV)");
            bm.Items.Add("Band Width Parameter");
            bm.SelectedIndex = 0;
            rt.Items.Add("GWR");
            rt.Items.Add("TWR");
            rt.Items.Add("GTWR");
            rt.Items.Add("Globe-OLS");
            rt.SelectedIndex = 2;
            disdecline.Items.Add("exp");
            disdecline.Items.Add("IDW");
            disdecline.SelectedIndex = 0;
        }
        /// <summary>
        /// Unknown names are dropped, so the result may be shorter than the input. Example:
        /// Namelist [id, y, x1, x2] and names [x2, z] give [3].
        /// </summary>
        public List<int> CreateIndex(string[] name)
        {
            List<int> result;
            int temp;
            result = new List<int>();
            temp = -1;
            for (int i = 0; i < name.Length; i++)
            {
                if ((temp = Namelist.IndexOf(name[i])) == -1)
                {
                    continue;
                }
                else
                {
                    result.Add(temp);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns an empty string on success or a message to show. Any failed conversion or
        /// missing selection is caught as one generic message, possibly with gpro half filled.
        /// </summary>
        public string Create_Validate_Process(string openpath, string outputpath, ComboBox dp, ListBox idp, ComboBox xc, ComboBox yc, ComboBox timestamp, ComboBox kt, ComboBox bm, ComboBox rt, ComboBox disdecline, TextBox MaxDisTem, TextBox MaxDisSpa, TextBox MaxNeighbour, TextBox TemEffect)
        {
            try
            {
                if (dp.Text == "")
                {
                    return "You must select the dependent variable.";
                }
                if (idp.Items.Count == 0)
                    return "You must select at least one explantory variable.";
                gpro.openpath = openpath;
                gpro.outputpath = outputpath;
                gpro.namelist = Namelist;
                gpro.idp = CreateIndex(idp.Items.Cast<string>().ToArray());
                // IndexOf gives -1 for a name not in Namelist; Format_ValidateMySelf drops -1
                // entries before its duplicate check.
                gpro.dp = Namelist.IndexOf(dp.SelectedItem.ToString());
                gpro.bandwidthmethod = bm.SelectedItem == null ? "AICc" : bm.SelectedItem.ToString();
                gpro.regressiontype = rt.SelectedItem.ToString();
                // Coordinates are read only for spatial types and the timestamp only for temporal
                // ones; the others get -1 so validation can tell they are unused.
                if (gpro.regressiontype == "GTWR" | gpro.regressiontype == "GWR")
                {
                    gpro.xcoordinate = Namelist.IndexOf(xc.SelectedItem.ToString());
                    gpro.ycoordinate = Namelist.IndexOf(yc.SelectedItem.ToString());
                }
                else
                {
                    gpro.xcoordinate = -1;
                    gpro.ycoordinate = -1;
                }
                if (gpro.regressiontype == "GTWR" | gpro.regressiontype == "TWR")
                {
                    gpro.timestamp = Namelist.IndexOf(timestamp.SelectedItem.ToString());
                    gpro.timeeffect = Convert.ToDouble(TemEffect.Text);
                }
                else
                {
                    gpro.timeeffect = 1;
                    gpro.timestamp = -1;
                }
                if (gpro.regressiontype == "GTWR" | gpro.regressiontype == "GWR" | gpro.regressiontype == "TWR")
                {
                    // For Globe-OLS kerneltype is not set here and keeps its earlier value, null
                    // on a fresh gpro, which leads into the neighbour branch below.
                    gpro.kerneltype = kt.SelectedItem == null ? "Fixed" : kt.SelectedItem.ToString();
                    gpro.distancedecline = disdecline.SelectedItem == null ? "exp" : disdecline.SelectedItem.ToString();
                }

                // A fixed kernel reads both maximum distances; any other reads the neighbour count
                // as Int16, so values above 32767 fail.
                if (gpro.kerneltype == "Fixed")
                {
                    gpro.MaxSpaDis = Convert.ToDouble(MaxDisSpa.Text);
                    gpro.MaxTemDis = Convert.ToDouble(MaxDisTem.Text);
                }
                else
                {
                    gpro.neighbour = Convert.ToInt16(MaxNeighbour.Text);
                }
                return "";
            }
            catch (Exception)
            {
                return "One or more parameter(s) is invalidated.";
            }

        }
    }

   
}
