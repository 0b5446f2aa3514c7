/*
 * Shared helpers and state for the regression tool. Its static fields are process-wide and are
 * read and changed by other classes: the ArcMap map in IMP, a progress value, an error list and
 * the overwrite flag. The bandwidth search proposes the next value to try from the scores seen so
 * far. There are also numeric helpers and file helpers that pick an unused output name or detect a
 * text file's encoding. getGeoLayer needs IMP assigned first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesOleDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using System.Windows.Forms;
using System.IO;
using MathNet.Numerics.LinearAlgebra;

namespace GTWR
{
    public class olsresult
    {
        public olsresult()
        {
        }
        public double rss;
        public double ssr;
        public double sst;
        public double vif;
        public double r2;
        public double aicc;
        public Matrix<float> bmatrix;
    }
    /// <summary>
    /// Plain result record whose numeric fields start at zero until a caller fills them.
    /// </summary>
    public class GTWR_onestep_statistics
    {
        public double bandwidth_s = 0;
        public double bandwidth_t = 0;
        public double timect_best = 0;
        public List<string> dependentfield = new List<string>();
        public double residualSquares = 0;
        public double effectiveNumber = 0;
        public double sigma = 0;
        public double AICc = 0;
        public double r2 = 0;
        public double r2adjusted = 0;
    }
    public class GTWR_Error
    {
        /// <summary>
        /// Returns the same text for every ErrorID.
        /// </summary>
        public string ReportError(int ErrorID)
        {
            return "error";
        }
    }
    public static class COMMONMETHOD
    {
        public static string aimcoverfile = "";
        /// <summary>
        /// When true, Format_ValidateMySelf skips the prompt about replacing an existing output
        /// file.
        /// </summary>
        public static bool coveroutputfile = false;
        public static bool standardization = true;
        public static List<string> recordtime = new List<string>();
        public static bool AUTO_Spatial_Temporal_Distance = false;
        public static DateTime to100;
        public static string helpfile = "";
        /// <summary>
        /// Progress value shared with GTWR_Thread, which sets it to 10 after validation and back to
        /// 0 on cancel or a failed check.
        /// </summary>
        public static int processingbar = 0;
        public static bool addlayer = false;
        public static string shpfilename = "";
        public static string csvname = "";
        public static int bestneighbor = 5;
        /// <summary>
        /// FindNextPoint1 returns this as its first proposal and raises it by 20% whenever the
        /// latest entry scores best, so the value carries over between searches.
        /// </summary>
        public static double startdouble = 0.01; 
        /// <summary>
        /// Map searched by getGeoLayer and added to by GTWR_Form.addonelayer, so it must be
        /// assigned before either runs.
        /// </summary>
        public static ESRI.ArcGIS.Carto.IMap IMP;
        /// <summary>
        /// 1/sqrt(2π), the normalising factor of the standard normal density used by Gaussian.
        /// </summary>
        public static double pi_2 = Math.Pow(2 * Math.PI, -0.5);
        public static List<string> error = new List<string>();
        /// <summary>
        /// Works on parallel lists of candidate values (decline) and their scores (aicc), from
        /// startid on. Too few scores gives 0.5, a NaN latest score doubles the latest value, and a
        /// lowest score on the latest entry doubles that value. Otherwise it returns the midpoint
        /// of the two lowest-scoring values. Example: aicc [10, 8, 9], decline [1, 2, 3], startid
        /// 0: lowest 8 at index 1, next 9 at index 2, result (3 + 2) / 2 = 2.5.
        /// </summary>
        public static double FindNextPoint(List<double> aicc, List<double> decline, int startid)
        {
            if (aicc.Count<= startid)
            {
                return 0.5;
            }
            if ((double.IsNaN(aicc.Last())))
            {
                return decline.Last() * 2;
            }
            // NaN scores are overwritten in the caller's list with double.MaxValue so they never
            // win the minimum search.
            for (int i = 0; i < aicc.Count; i++)
            {
                if ((double.IsNaN(aicc[i])))
                {
                    aicc[i] = double.MaxValue;
                }
            }
            List<double> ss = new List<double>();
            for (int i = startid; i < aicc.Count; i++)
            {
                ss.Add(aicc[i]);
            }
            // IndexOf searches the whole list, so it returns the first occurrence of that score,
            // which may lie before startid.
            int minindex = aicc.IndexOf(ss.Min());
            if (minindex == aicc.Count - 1)
            {
                return decline[minindex] * 2;
            }
            // Remove drops only one copy of the lowest score, so an entry tied with it becomes the
            // second choice.
            ss.Remove(ss.Min());
            int secondindex = aicc.IndexOf(ss.Min());
            return (decline[secondindex] + decline[minindex]) / 2;


        }
        /// <summary>
        /// Like FindNextPoint with no start offset and the shared startdouble. An empty history
        /// returns startdouble, and a NaN latest score returns five times the latest value.
        /// Otherwise it returns the midpoint of the two best-scoring values. Example: aicc [5, 3,
        /// 4], decline [0.1, 0.2, 0.4] gives (0.4 + 0.2) / 2 = 0.3.
        /// </summary>
        public static double FindNextPoint1(List<double> aicc, List<double> decline)
        {
            if (aicc.Count == 0)
                return startdouble;
            if (double.IsNaN(aicc.Last()))
            {
                return decline.Last() * 5;

            }
            for (int i = 0; i < aicc.Count; i++)
            {
                if(double.IsNaN(aicc[i]))
                {
                    aicc[i] = double.MaxValue;
                }
            }
            int minindex = aicc.IndexOf(aicc.Min());
            if (minindex == aicc.Count - 1)
            {
                // The result ignores decline here: starting from 0.01, repeated hits return 0.012,
                // 0.0144 and so on.
                startdouble *= 1.2;
                return startdouble;
            }
            else
            {
                double[] msr = aicc.ToArray();
                msr[minindex] = double.MaxValue;
                int secondindex = aicc.IndexOf(msr.Min());
                return (decline[secondindex] + decline[minindex]) / 2;
            }
        }
        /// <summary>
        /// Spreads allit steps evenly between fractions start and end of Allobservation and returns
        /// the count for step now, with both terms rounded by Convert.ToInt32. Example: 100
        /// observations, start 0.1, end 0.5, allit 8 give gap 5 and initial 10, so step 3 returns
        /// 25.
        /// </summary>
        public static int FindNextNeighbor(int Allobservation, int now, float start, float end, int allit)
        {
            int gap;
            gap = Convert.ToInt32(((end - start) * Allobservation) / (allit));
            int initial;
            initial = Convert.ToInt32(Allobservation * start);
            return initial + gap * now;
        }
        /// <summary>
        /// Standard normal density at g, narrowed to float; g = 0 gives about 0.3989.
        /// </summary>
        public static float Gaussian(double g)
        {
            return Convert.ToSingle(pi_2 * Math.Exp(-1 * Math.Pow(g, 2) / 2));
        }
        public static void inputerror(string errordetail, string errorlocation)
        {
            error.Add("inputdata error:" + errordetail + "in line " + errorlocation);
        }
        /// <summary>
        /// Joins messages with CRLF; after the 21st message (index 20) it appends "..." and stops,
        /// even when that was the last one.
        /// </summary>
        public static string createerrorinformationfromlist(List<string> stringlist)
        {
            string result;
            result = "";
            for (int i = 0; i < stringlist.Count; i++)
            {
                result += stringlist[i] + "\r\n";
                if (i >= 20)
                {
                    result += "...";
                    return result;
                }
            }
            return result;
        }
        /// <summary>
        /// Fills the matrix row by row, taking element (i, j) from index j + i * column, so with 3
        /// columns element (1, 2) comes from index 5. The array needs at least rows * column
        /// entries.
        /// </summary>
        public static Matrix<float> CreateMatrixFromDouble(Double[] double_array, int rows, int column)
        {
            Matrix<float> result;
            result = Matrix<float>.Build.Dense(rows, column);
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < column; j++)
                {
                    result[i, j] = Convert.ToSingle(double_array[j + i * column]);
                }
            }
            return result;
        }
        /// <summary>
        /// Flattens in the same row-major order CreateMatrixFromDouble reads, widening each float
        /// to double.
        /// </summary>
        public static List<double> CreateDouble(Matrix<float> m)
        {
            int rows = m.RowCount;
            int column = m.ColumnCount;
            List<double> result = new List<double>();
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < column; j++)
                    result.Add(Convert.ToDouble(m[i, j]));
            return result;
        }
        /// <summary>
        /// Returns the first layer with a matching name; if it is not a feature layer the cast
        /// gives null and later layers with that name are not checked.
        /// </summary>
        public static ESRI.ArcGIS.Carto.IGeoFeatureLayer getGeoLayer(string layerName)
        {
            ESRI.ArcGIS.Carto.ILayer layer;
            ESRI.ArcGIS.Carto.IGeoFeatureLayer featureLayer;
            for (int i = 0; i < COMMONMETHOD.IMP.LayerCount; i++)
            {
                layer = COMMONMETHOD.IMP.get_Layer(i);
                if (layer != null)
                {
                    if (layer.Name == layerName)
                    {

                        featureLayer = layer as ESRI.ArcGIS.Carto.IGeoFeatureLayer;
                        return featureLayer;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds name_regressiontype_i next to the input with the lowest i that has no existing
        /// file, using .csv for Globe-OLS and .shp otherwise. Example: a.shp with GTWR gives
        /// a_GTWR_0.shp, or a_GTWR_1.shp if that already exists.
        /// </summary>
        public static string OutputResultFileNameWithInputFileName(string inputFilename,string regressiontype)
        {
            DirectoryInfo directory = new DirectoryInfo(@"D:\GTWR_ADDin\");
            // A missing input file keeps only its base name, placed in the fixed folder, which is
            // created here when absent.
            if(!directory.Exists && !File.Exists(inputFilename))
            {
                directory.Create();
            }
            if(!File.Exists(inputFilename))
            {
                inputFilename = @"D:\\GTWR_ADDin\\" + Path.GetFileNameWithoutExtension(inputFilename) + ".shp";
            }
            string directoryname;
            string extension;
            string Filename;
            directoryname = Path.GetDirectoryName(inputFilename);
            extension = Path.GetExtension(inputFilename);
            Filename = Path.GetFileNameWithoutExtension(inputFilename);
            int i;
            string result;
            i = 0;
            result = "";
            do
            {
                string extension_save;
                extension_save = regressiontype == "Globe-OLS" ? ".csv" : ".shp";
                 result = directoryname + Path.DirectorySeparatorChar + Filename + "_" +regressiontype+"_"+ i + extension_save;
                i++;
            }
            while (File.Exists(result));
          
            return result;
        }
        /// <summary>
        /// Maps the Unicode byte-order marks to UTF-8, big-endian or little-endian UTF-16; anything
        /// else falls back to Encoding.Default. Reading buffer[1] needs a file of at least two
        /// bytes.
        /// </summary>
        public static Encoding GetFileEncodeType(string filename)
        {
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.IO.BinaryReader br = new System.IO.BinaryReader(fs);
            //由两个字节搞定，没必要全读出来
            Byte[] buffer = br.ReadBytes(2);
            if (buffer[0] >= 0xEF)
            {
                if (buffer[0] == 0xEF && buffer[1] == 0xBB)
                {
                    return Encoding.UTF8;
                }
                else if (buffer[0] == 0xFE && buffer[1] == 0xFF)
                {
                    return Encoding.BigEndianUnicode;
                }
                else if (buffer[0] == 0xFF && buffer[1] == 0xFE)
                {
                    return Encoding.Unicode;
                }
                else
                {
                    return Encoding.Default;
                }
            }
            else
            {
                return Encoding.Default;
            }
        }
        /// <summary>
        /// Sample variance with divisor Count − 1; null or one value gives 0, and an empty list
        /// makes Average throw. Example: [1, 2, 3] has mean 2 and squared deviations summing to 2,
        /// giving 1.
        /// </summary>
        public static double msr(List<double> msrl)
        {
            if (msrl == null)
                return 0;
            if (msrl.Count == 1)
                return 0;
            double average = msrl.Average();
            double sq = 0;
            foreach (double i in msrl)
            {
                sq += (i - average) * (i - average);
            }
            return sq / (msrl.Count - 1);

        }

    }
}
