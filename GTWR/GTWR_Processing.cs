/*
 * Holds one run's settings, with variables given as column indexes into namelist and -1 for unused
 * ones. Format_ValidateMySelf must run before the computation: it fills xyt, replaces zero
 * settings with defaults, and sets DontConsT and DontConsG by regression type. It also asks before
 * overwriting output and returns "" or an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesOleDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;

using System.Windows.Forms;
using System.IO;
using MathNet.Numerics.LinearAlgebra;
namespace GTWR
{
    public class GTWR_Processing
    {
        public string openpath;
        public string outputpath;
        public List<int> idp;
        public int dp;
        public int xcoordinate;
        public int ycoordinate;
        public int timestamp;
        public string kerneltype;
        public string distancedecline;
        public string bandwidthmethod;
        public string regressiontype;
        public int neighbour;
        public double MaxTemDis;
        public double MaxSpaDis;
        public double timeeffect;
        /// <summary>
        /// Both flags are 1 by default; GWR sets DontConsT to 0, TWR sets DontConsG to 0, and
        /// Globe-OLS leaves both unchanged.
        /// </summary>
        public int DontConsT = 1;
        public int DontConsG = 1;
        /// <summary>
        /// x, y and time indexes in that order, rebuilt on each validation.
        /// </summary>
        public List<int> xyt = new List<int>();
        public List<string> namelist = new List<string>();
        public string Format_ValidateMySelf()
        {
            xyt.Clear();
            xyt.Add(xcoordinate);
            xyt.Add(ycoordinate);
            xyt.Add(timestamp);
            // Zero means unset: distances and the neighbour count become unlimited and the time
            // effect becomes 3000.
            if(timeeffect==0)
            {
                timeeffect = 3000;
            }
            if(MaxSpaDis==0)
            {
                MaxSpaDis = double.MaxValue;
            }
            if(MaxTemDis==0)
            {
                MaxTemDis = double.MaxValue;
            }
            if(neighbour==0)
            {
                neighbour = int.MaxValue;
            }
            if (regressiontype == "GTWR")
            {
                DontConsT = 1;
                DontConsG = 1;
            }
            if(regressiontype=="GWR")
            {
                DontConsT = 0;
                DontConsG = 1;
            }
            if(regressiontype=="TWR")
            {
                DontConsG = 0;
                DontConsT = 1;
            }
            List<int> pos = new List<int>();
            pos.AddRange(xyt);
            pos.AddRange(idp);
            pos.Add(dp);
            // Unused -1 slots are dropped so they never count as repeats. Example: x 2, y 3, time
            // -1, idp [4, 2], dp 5 give pos [2, 3, 4, 2, 5] with four distinct values, so the
            // repeat error is returned.
            pos.RemoveAll(x => x == -1);
            List<int> distinctpos = pos.Distinct().ToList<int>();
            string directory;
            string filename;
            directory = Path.GetDirectoryName(outputpath);
            filename = Path.GetFileNameWithoutExtension(outputpath);
            // Checks both .csv and .shp with the output's base name; OK continues, and Cancel
            // returns the exact text GTWR_Thread matches to stop silently.
            if ((File.Exists(directory + Path.DirectorySeparatorChar + filename + ".csv")|File.Exists(directory+Path.DirectorySeparatorChar+filename+".shp")) & !COMMONMETHOD.coveroutputfile)
            {
                if(MessageBox.Show("Output class already exists! Do you want to replace it?", "Geographically and temporally weighted regression", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                {

                }
                else
                {
                    return "Error - Output class exists!";
                }
                
            }
            
                // The checks run in order and only the first failing one is reported.
                if ((regressiontype=="GTWR" |regressiontype=="GWR")&& xcoordinate == -1 | ycoordinate == -1)
                {
                    return " Error - X or Y corrdinate is missing";
                }
                else if ((regressiontype == "GTWR"|regressiontype=="TWR")&&timestamp == -1)
                {
                    return " Error - Timestamp is missing";
                }

                else if (kerneltype != "Fixed" && neighbour / 2 < idp.Count)
                {
                    return " Error - The number of neighbours should be more than the number of explanatory variable(s).";
                }
                else if (!(pos.Count == distinctpos.Count))
                    return " Error - Variables have been selected repeatedly!";

                else
                {
                    return "";
                }
        }
    }
}
