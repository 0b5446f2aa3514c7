/*
 * Fits a geographically and temporally weighted regression, or a global OLS, to point observations
 * and writes the results as CSV files. GTWR_main reads the input into three matrices: explanatory
 * values with a trailing column of ones, the dependent column, and the x/y/time columns.
 * CreateDistanceMatrix then builds pairwise space and time distances and sets the shared maxima
 * and spreads that Spatial_Tempro_union and GetDecay read. Each candidate bandwidth, neighbour
 * count or time factor becomes a weight matrix. gtwr_regression solves one weighted least-squares
 * fit per row and leaves per-row projections in xtwix_inv_xtwi, which AICc1 or CV consume and
 * clear. The lowest-scoring coefficient matrix is kept in BestMatrix and written out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using System.IO;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra;
using ESRI.ArcGIS.ArcMapUI;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesOleDB;
using System.Diagnostics;
using GTWR_a;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics;
using System.Runtime.InteropServices.ComTypes;
using MathNet.Numerics.Statistics;
using Path = System.IO.Path;






namespace GTWR
{
    /// <summary>
    /// Holds the state of a fit across calls. Nothing in this class resets minAicc, BestMatrix or
    /// G_STATISTICS, so their values carry over if GTWR_main runs again on the same instance.
    /// </summary>
    public class GTWR_P
    {
        #region 变量
        /// <summary>
        /// When true, every parsed CSV value is replaced by its natural log, coordinates and time
        /// included. For shapefiles only the attribute fields are logged, because X and Y are
        /// appended after the field loop.
        /// </summary>
        public bool iflog = false;
        public bool ifscale = false;
        /// <summary>
        /// Supplies regression type, kernel type, bandwidth method, decay form, user distances and
        /// the DontConsG/DontConsT flags. Those flags pick which distance terms
        /// Spatial_Tempro_union and GetDecay use.
        /// </summary>
        public GTWR_Processing GuideParameters = new GTWR_Processing();



        /// <summary>
        /// Receives one entry at the start of each search iteration, so an iteration that later
        /// throws still leaves an entry with default values. Write_non_olsresult picks the entry
        /// whose AICc equals minAicc.
        /// </summary>
        public List<GTWR_onestep_statistics> G_STATISTICS = new List<GTWR_onestep_statistics>();

        /// <summary>
        /// Population standard deviation: divides by Count, not Count - 1. Example: {1, 3} has mean
        /// 2 and squared deviations summing to 2, so the result is sqrt(2/2) = 1. An empty list
        /// makes Average throw.
        /// </summary>
        public double getstd(List<double> d) {

            var a = d.Average();
            double vstd = 0;
            foreach (double ds in d) {
                vstd = vstd + (ds - a) * (ds - a);
            }
            return Math.Pow(vstd / d.Count,0.5);
        }
        private double _maxtime = 0;
        /// <summary>
        /// CreateDistanceMatrix overwrites _mintime, _minsdis, std_sdis and std_tdis before any
        /// weight is built, so these initial values only matter if Spatial_Tempro_union is called
        /// earlier.
        /// </summary>
        private double _mintime = 1;
        private double _maxsdis = 0;
        private double _minsdis = 1;
        private double std_sdis = 1;
        private double std_tdis = 1;
        /// <summary>
        /// False makes CreateDistanceMatrix take the time gap as the absolute difference of the
        /// numeric time column.
        /// </summary>
        private bool timeformat = false;
        #region 低化工具
        private MathNet.Numerics.LinearAlgebra.Double.DenseMatrix SpatialMatrixDistance;


        /// <summary>
        /// Fraction of the maximum distance used as the fixed-kernel bandwidth. GTWR_main sets it
        /// on every iteration, e.g. 0.04 + i * 0.01 during the distance search.
        /// </summary>
        private double DisDecline = 1;
        private double DisDecline2 = 0.09;     //距离比率
        /// <summary>
        /// Weight of the time term in the combined distance sqrt(s² + (t·c)² + 2·s·t·c). For
        /// non-negative s and t this equals s + c·t. Example: s = 3, t = 2, c = 0.5 gives sqrt(9 +
        /// 1 + 6) = 4.
        /// </summary>
        private double timect = 20;
        /// <summary>
        /// Both matrices are n×n floats. The time matrix holds raw gaps, and each reader passes
        /// them through Spatial_Tempro_union when it needs them on the spatial scale.
        /// </summary>
        private List<MathNet.Numerics.LinearAlgebra.Matrix<float>> DistanceMatrix = new List<MathNet.Numerics.LinearAlgebra.Matrix<float>>();
        //      PointNum, PointNum ,DistanceMatrix[0] is for space 1 is for time
        #endregion End
        #region method
        public List<List<double>> CreateGISFeature(string layername)
        {
            // Each row holds every field converted to double (or its log), then the point's X and
            // Y.
            List<List<double>> GIS_feature = new List<List<double>>();
            IFeatureLayer featureLayer = COMMONMETHOD.getGeoLayer(layername);
            if (featureLayer == null) return new List<List<double>>();
            IFeatureCursor pointCursor = featureLayer.FeatureClass.Search(null, false);
            IFeature feature = pointCursor.NextFeature();
            IFields fields = feature.Fields;
            // Counts features from 1 so that inputerror can name the feature whose field failed to
            // convert.
            int row = 1;
            while (feature != null)
            {
                GIS_feature.Add(new List<double>());
               

                for (int i = 0; i < fields.FieldCount; i++)
                {
                    try
                    {
                        if (!iflog)
                            GIS_feature.Last().Add(Convert.ToDouble(feature.Value[i]));
                        else
                        {
                            GIS_feature.Last().Add(Math.Log(Convert.ToDouble(feature.Value[i])));
                        }
                    }
                    catch(Exception e)
                    {
                        // A field that cannot be converted is reported and stored as 0, so every
                        // row keeps the same width as the field count plus two.
                        COMMONMETHOD.inputerror(e.ToString(), row.ToString());
                        GIS_feature.Last().Add(0);
                    }
                    
                }
                row = row + 1;
                // The cast requires point geometry; any other shape type makes it throw.
                IPoint point3 = (IPoint)feature.Shape;
                GIS_feature.Last().Add(point3.X);
                GIS_feature.Last().Add(point3.Y);
                feature = pointCursor.NextFeature();
            }
           
            return GIS_feature;
        }
        /// <summary>
        /// Computes a VIF for each column by regressing that column on all the others through OLS,
        /// which sets vif = 1/(1 - R²). The intercept column of ones, which comes last in idpmat,
        /// is tested as well.
        /// </summary>
        public List<olsresult> VIFTest(Matrix<float> x)
        {
            int rownum = x.RowCount;
            int colnum = x.ColumnCount;
            List<olsresult> VIFvalue = new List<olsresult>();
            for (int i = 0; i < colnum; i++)
            {
                // 1×1 zero matrices that the branches below replace with real column slices.
                Matrix<float> xall = Matrix<float>.Build.Diagonal(1, 1, 0);
                Matrix<float> yvif = x.SubMatrix(0, rownum, i, 1);
                Matrix<float> left = Matrix<float>.Build.Diagonal(1, 1, 0);
                Matrix<float> right = Matrix<float>.Build.Diagonal(1, 1, 0);
                if (i > 0)
                {
                    left = x.SubMatrix(0, rownum, 0, i);
                }
                if (i < colnum - 1)
                {
                    right = x.SubMatrix(0, rownum, i + 1, colnum - i - 1);
                }
                // Append joins matrices side by side. With 3 columns and i = 1, xall becomes
                // [column 0, column 2].
                if (i > 0 & i < colnum - 1)
                {
                    xall = left.Append(right);
                }
                if (i == 0)
                {
                    xall = right;
                }
                if(i == colnum - 1)
                {
                    xall = left;
                }
                VIFvalue.Add(OLS(xall, yvif));
            }

            return VIFvalue;
        }
        /// <summary>
        /// Puts a time gap on the spatial scale so it can be added to spatial distance. The time
        /// gap is standardised by the time spread and minimum, then multiplied by the spatial
        /// spread and shifted by the spatial minimum. Example: t = 10, _mintime = 0, std_tdis = 5,
        /// std_sdis = 100, _minsdis = 0 gives (2 + 0.001) * 100 = 200.1. With space switched off
        /// the raw gap is returned; with time switched off the result is 0.
        /// </summary>
        public double Spatial_Tempro_union(double timedis)
        {
            if(GuideParameters.DontConsG == 0)
            {
                return timedis;
            }
            if(GuideParameters.DontConsT == 0)
            {
                return 0;
            }
            return ((timedis - _mintime) / std_tdis + 0.001) * std_sdis+ _minsdis;
        }
      
        /// <summary>
        /// Same walk as CreateGISFeature, but values are never logged, no coordinates are appended,
        /// and failures turn into 0 silently. Returns null, not an empty list, when the layer is
        /// not found.
        /// </summary>
        public List<List<double>> GetValueList(string layername)
        {
            List<List<double>> featureList = new List<List<double>>();
            IFeatureLayer featureLayer = COMMONMETHOD.getGeoLayer(layername);
            if (featureLayer == null) return null;
            IFeatureCursor pointCursor = featureLayer.FeatureClass.Search(null, false);
            IFeature feature = pointCursor.NextFeature();
            IFields fields = feature.Fields;
            int fieldnum = fields.FieldCount;
            while (feature != null)
            {
                List<double> addnew = new List<double>();
                for (int i = 0; i < fieldnum; i++)
                {
                    try
                    {
                        addnew.Add(Convert.ToDouble(feature.Value[i]));
                    }
                    catch { addnew.Add(0); } 
                }
                featureList.Add(addnew);
                feature = pointCursor.NextFeature();
            }
            return featureList;
        }
        public void GTWR_main(List<int> _idp, List<int> xyzt, int _dp,string path, bool firstlinedata,string output)
        {
            // Forces a .csv extension in the same folder, so "out/res.shp" becomes "out/res.csv".
            output = Path.GetDirectoryName( output)+ Path.DirectorySeparatorChar  + Path.GetFileNameWithoutExtension(output) + ".csv";
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<double> aiclist = new List<double>();
            List<double> distancedecay = new List<double>();
            List<double> timeefffactor = new List<double>();
            // The starting time factor. It stays fixed unless the automatic spatio-temporal search
            // changes it in the second half of the loop.
            timect = GuideParameters.timeeffect;
            //ReadData
            List<MathNet.Numerics.LinearAlgebra.Matrix<float>> idpmatrix = ReadCSV2Matrix(_idp,xyzt, _dp, path,  firstlinedata);
            Matrix<float> idpmat = idpmatrix[0];
            Matrix<float> dpmat = idpmatrix[1];
            //标准化
            if (COMMONMETHOD.standardization)
            {
                int colcount = idpmat.ColumnCount;
                int rowcount = idpmat.RowCount;
                // Min-max scales each explanatory column to [0, 1]. Example: {2, 4, 6} becomes {0,
                // 0.5, 1}. The values come from a copied array, so writing back into idpmat does
                // not disturb later reads. Columns with zero range, such as the intercept of ones,
                // are left as they are.
                float[][] cal = idpmat.ToColumnArrays();
                for (int i = 0; i < colcount; i++)
                {
                    float x_min = cal[i].Min();
                    float x_range = cal[i].Max() - cal[i].Min();
                    if (x_range != 0)
                    {
                        for (int j = 0; j < rowcount; j++)
                        {
                            idpmat[j, i] = (cal[i][j] - x_min) / x_range;
                        }
                    }
                }
            }
            
            COMMONMETHOD.recordtime.Add("读取数据完成," + sw.ElapsedMilliseconds.ToString());
            sw.Restart();
            

            //VIF test
            List<olsresult> VIFtest = VIFTest(idpmat);
            // Warns for any column whose VIF exceeds 10; i is the 0-based column index, and the
            // last index is the intercept.
            for(int i = 0; i < VIFtest.Count; i++)
            {
                if(VIFtest[i].vif > 10)
                {
                    System.Windows.Forms.MessageBox.Show("Warning: The " + i + "th explaining variable's VIF value is " + VIFtest[i].vif, "Geographically and Temporally Weighted Regression", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            COMMONMETHOD.processingbar = 20;
            //distancematrix

            COMMONMETHOD.recordtime.Add("vif," + sw.ElapsedMilliseconds.ToString());
            sw.Restart();
            // Must run before the search loop, because it sets MaxSdis, MaxTime, Maxstdis and the
            // spreads and minimums that every weight computation reads.
            DistanceMatrix = CreateDistanceMatrix(idpmatrix[2]);
            // Used as the denominator of the R² stored for each candidate.
            var TSS = COMMONMETHOD.msr(COMMONMETHOD.CreateDouble(dpmat));
            COMMONMETHOD.processingbar = 30;
            if (GuideParameters.regressiontype != "Globe-OLS")
            {
                COMMONMETHOD.startdouble = 0.01;
                // Twenty candidates by default. The automatic GTWR mode doubles this: the first
                // half searches distance or neighbours, the second half searches the time factor.
                // A user-given bandwidth needs only one pass.
                int forloopnum = 20;

                if(COMMONMETHOD.AUTO_Spatial_Temporal_Distance & GuideParameters.regressiontype == "GTWR")
                {
                    forloopnum = forloopnum * 2;
                }
                if(GuideParameters.bandwidthmethod == "Band Width Parameter")
                {
                    forloopnum = 1;
                }

                for (int i = 0; i < forloopnum; i++)
                {
                    try
                    {
                        G_STATISTICS.Add(new GTWR_onestep_statistics());
                        
                        #region//Distance , time effect factor selection

                        if (GuideParameters.bandwidthmethod == "Band Width Parameter")
                        {
                            if (GuideParameters.regressiontype == "GWR")
                            {
                                // The user's spatial distance as a fraction of the largest
                                // pairwise distance. Example: MaxSpaDis 500 and MaxSdis 2000 give
                                // DisDecline 0.25.
                                DisDecline = GuideParameters.MaxSpaDis / MaxSdis;
                            }
                            else
                            {
                                if (GuideParameters.regressiontype == "TWR")
                                {
                                    DisDecline = Spatial_Tempro_union(GuideParameters.MaxTemDis) / MaxTime;
                                }
                                else
                                {
                                    // GTWR averages the temporal ratio, taken after mapping onto
                                    // the spatial scale, with the spatial ratio.
                                    DisDecline = (Spatial_Tempro_union(GuideParameters.MaxTemDis) / MaxTime + GuideParameters.MaxSpaDis / MaxSdis) * 0.5;
                                }
                            }

                        }
                        else
                        {
                            // With forloopnum = 40 the second phase covers i = 21 to 39, because i
                            // = 20 is not greater than 20. With 20 loops, DisDecline runs from
                            // 0.04 to 0.23.
                            if (!(i > forloopnum * 0.5 & COMMONMETHOD.AUTO_Spatial_Temporal_Distance & GuideParameters.regressiontype == "GTWR"))
                            {
                                //继续进行距离的参数选择
                                if (GuideParameters.kerneltype != "Adaptive")
                                {
                                    DisDecline = 0.04 + i * 0.01;
                                }
                                else
                                {
                                    if (GuideParameters.bandwidthmethod != "Band Width Parameter")
                                    {
                                        // The neighbour count for this step comes from
                                        // FindNextNeighbor, given the row count, the step index
                                        // and the bounds 0.04 and 0.3.
                                        GuideParameters.neighbour = COMMONMETHOD.FindNextNeighbor(dpmat.RowCount, i, 0.04f, 0.3f, forloopnum);
                                    }
                                }
                            }
                            else
                            {
                                GuideParameters.neighbour = COMMONMETHOD.bestneighbor;
                                // Restores the first DisDecline whose score equals minAicc. If no
                                // earlier step set minAicc, FindIndex returns -1, the indexer
                                // throws, and the catch below skips the step.
                                DisDecline = distancedecay[aiclist.FindIndex(x => x == minAicc)];
                                double stepsize = 4.5 / (forloopnum / 2);
                                // Steps the time factor upward. With forloopnum = 40, stepsize =
                                // 0.225. i = 21 gives 0.1; i = 22 gives 0.1 + 0.0225 * (sqrt(22) +
                                // 1) ≈ 0.228. Math.Abs keeps the factor non-negative.
                                timect = Math.Abs(0.1 + (i - forloopnum / 2 - 1)*(stepsize/10 * (Math.Pow(i, 0.5) + 1)));
                            }
                        }
                        //空间距离是否动态变化
                        Matrix<float> STDISmat = CreateSTDisMatrixWithDeclineM_createonecompact(idpmat.RowCount);//获得时空距离矩阵（或带有选择函数W的矩阵）
                        COMMONMETHOD.recordtime.Add("创建时空矩阵," + sw.ElapsedMilliseconds.ToString());
                        sw.Restart();
                        // The bandwidth reported for this candidate. Example with both flags 1:
                        // MaxSdis 1000, timect 0.5, MaxTime 400 and DisDecline 0.1 give (1000 +
                        // 200) * 0.1 = 120. GWR reports the spatial part only.
                        G_STATISTICS.Last().bandwidth_s = (GuideParameters.DontConsG * MaxSdis + GuideParameters.DontConsT * timect * MaxTime) * DisDecline;
                        if(GuideParameters.regressiontype == "GWR")
                        {
                            G_STATISTICS.Last().bandwidth_s = MaxSdis * DisDecline;
                        }


                        #endregion //EndDistance,Timeeffect factor reselction
                        // Leaves one projection per row in xtwix_inv_xtwi, which the scoring call
                        // below reads and clears. No other regression may run between the two.
                        Matrix<float> regresult = gtwr_regression(idpmat, dpmat, STDISmat);//返回结果
                        COMMONMETHOD.recordtime.Add("回归," + sw.ElapsedMilliseconds.ToString());
                        sw.Restart();
                        double aicc = 0;
                        double residualSquares = 0;
                        double r2 = 0;
                        // The method strings must match exactly. Any other value leaves the score
                        // at 0, which then beats every positive score.
                        if (GuideParameters.bandwidthmethod == "AICc")
                        {
                            aicc = AICc1(idpmat, dpmat, regresult, STDISmat, out residualSquares, out r2);//返回AICc值
                        }
                        if(GuideParameters.bandwidthmethod == "Cross Vailidation(CV)")
                        {
                            aicc = CV(idpmat, dpmat, regresult, STDISmat, out residualSquares, out r2);
                        }
                        if (GuideParameters.bandwidthmethod == "Band Width Parameter")
                        {
                            aicc = AICc1(idpmat, dpmat, regresult, STDISmat, out residualSquares, out r2);//返回AICc值
                        }
                        G_STATISTICS.Last().timect_best = timect;
                        G_STATISTICS.Last().AICc = aicc;
                        G_STATISTICS.Last().residualSquares = residualSquares;
                        // Root mean squared residual over all n observations.
                        G_STATISTICS.Last().sigma = Math.Sqrt(residualSquares / dpmat.RowCount);
                        
                        G_STATISTICS.Last().r2 = r2 / TSS;
                        // 1 - (1 - R²)(n - 1)/(n - p), with p counting the intercept. Example: R²
                        // = 0.8, n = 101, p = 5 gives 1 - 0.2 * 100/96 ≈ 0.792.
                        G_STATISTICS.Last().r2adjusted = 1 - (1 - G_STATISTICS.Last().r2 ) * (dpmat.RowCount - 1) / (dpmat.RowCount - idpmat.ColumnCount);
                        // Strict comparison keeps the earlier candidate on a tie, and a NaN score
                        // never wins.
                        if (aicc < minAicc)
                        {
                            minAicc = aicc;
                            COMMONMETHOD.bestneighbor = GuideParameters.neighbour;
                            BestMatrix = regresult;
                        }
                        // These three lists grow only for steps that finish, so their indexes line
                        // up with each other but not with G_STATISTICS.
                        aiclist.Add(aicc);
                        distancedecay.Add( DisDecline);
                        timeefffactor.Add( timect);
                        COMMONMETHOD.recordtime.Add("计算统计参数_aicc," + sw.ElapsedMilliseconds.ToString());
                        sw.Restart();
                    }
                    catch (Exception)
                    {
                    }
                }
                //输出结果
                if (BestMatrix != null)
                {
                    COMMONMETHOD.processingbar = 100;
                    Write_non_olsresult(BestMatrix, output, idpmatrix, GuideParameters);
                }
                else
                {
                    COMMONMETHOD.processingbar = 100;
                    MessageBox.Show("No validated aicc", "Geographically and Temporally Weighted Regression", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                COMMONMETHOD.recordtime.Add("写数据," + sw.ElapsedMilliseconds.ToString());
                sw.Restart();
            }
            else
            {
                //为OLS
                olsresult result = OLS(idpmat, dpmat);
                COMMONMETHOD.processingbar = 100;
                Write_olsresult(result, output);
            }
            COMMONMETHOD.processingbar = 100;
        }
        /// <summary>
        /// Each prediction is the dot product of observation i's row with its own coefficient row.
        /// Example: X row [2, 1] and coefficients [0.5, 3] give 4. The dp argument is not read.
        /// </summary>
        public List<float> GetPredictedValues(Matrix<float> idp, Matrix<float> dp, Matrix<float> Reg)
        {
            int row = idp.RowCount;
            int col = idp.ColumnCount;
            List<float> temprss = new List<float>();
            for (int i = 0; i < row; i++)
            {
                double tr = 0;
                for (int j = 0; j < col; j++)
                {
                    tr = tr + idp[i, j] * Reg[i, j];
                }
                temprss.Add(Convert.ToSingle(tr));
            }
            return temprss;
        }
        /// <summary>
        /// Returns the sum of squared residuals, using the same per-row prediction as
        /// GetPredictedValues. ssr is computed from the predicted values. Example: prediction 4
        /// against observed 3 adds 1.
        /// </summary>
        public double GetRSSValue(Matrix<float> idp, Matrix<float> dp, Matrix<float> Reg, out double ssr)
        {
            int row = idp.RowCount;
            int col = idp.ColumnCount;
            List<double> temprss = new List<double>();
            double eee = 0;
            double rss = 0;
            for (int i = 0; i < row; i++)
            {
                double tr = 0;
                for (int j = 0; j < col; j++)
                {
                    tr = tr + idp[i, j] * Reg[i, j];
                }
                eee = tr - dp[i, 0];
                temprss.Add(tr);
                rss += eee * eee;
            }
            ssr = COMMONMETHOD.msr(temprss);
            return rss;
        }
        /// <summary>
        /// Same as GetRSSValue, but every row uses the single shared coefficient column Reg[j, 0].
        /// </summary>
        public double GetOLSRSSValue(Matrix<float> idp, Matrix<float> dp, Matrix<float> Reg,out double ssr)
        {
            int row = idp.RowCount;
            int col = idp.ColumnCount;
            List<double> temprss = new List<double>();
            double eee = 0;
            double rss = 0;
            for (int i = 0; i < row; i++)
            {
                double tr = 0;
                for (int j = 0; j < col; j++)
                {
                    tr = tr + idp[i, j] * Reg[j,0];
                }
                eee = tr - dp[i, 0];
                temprss.Add(tr);
                rss += eee * eee;
            }
            ssr = COMMONMETHOD.msr(temprss);
            return rss;
        }
        /// <summary>
        /// Set whenever a candidate beats minAicc. It stays null when none does, which leads to the
        /// "No validated aicc" message.
        /// </summary>
        public Matrix<float> BestMatrix;

        /// <summary>
        /// 线代 GetSMatrix1
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        ///
        #region Get_SV
        public Matrix<float> GetSMatrix1(Matrix<float> Value)
        {
            Matrix<float> returnMat = Matrix<float>.Build.Dense(Value.RowCount, Value.RowCount);
            for (int i = 0; i < Value.RowCount; i++)
            {
                Matrix<float> newRow = Matrix<float>.Build.Dense(1, Value.ColumnCount);
                newRow.SetRow(0, Value.Row(i).ToArray());
                newRow = newRow.Multiply(xtwix_inv_xtwi[i]);
                float[] tempFloatArray = newRow.ToRowArrays()[0];
                returnMat.SetRow(i, tempFloatArray);
            }
            return returnMat;
        }
        public Matrix<float> GetSMatrixOLS(Matrix<float> Value)
        {
            Matrix<float> returnMat = Matrix<float>.Build.Dense(Value.RowCount, Value.RowCount);
            for (int i = 0; i < Value.RowCount; i++)
            {
                Matrix<float> newRow = Matrix<float>.Build.Dense(1, Value.ColumnCount);
                // Same construction as GetSMatrix1, but this line converts the whole matrix to row
                // arrays on every pass.
                newRow.SetRow(0, Value.ToRowArrays()[i].ToArray());
                newRow = newRow.Multiply(xtwix_inv_xtwi[i]);
                float[] tempFloatArray = newRow.ToRowArrays()[0];
                returnMat.SetRow(i, tempFloatArray);
            }
            return returnMat;
        }
        #endregion Get_SV
        public void CreateOutputSHP(string outputpath)
        {
        }
        #region 创建要素属性
        /// <summary>
        /// 在指定的文件夹中创建shp文件
        /// </summary>
        /// <param name="shpFolder">shp文件存储目录</param>
        /// <param name="shpName">shp文件名</param>
        public static void CreatePolygonFeatureClass(IPolygon pPolygon, string shpfolder, string shpname)
        {
            //定义要创建的IWorkspaceFactory工厂对象
            IWorkspaceFactory tempWorkspaceFactory = new ShapefileWorkspaceFactoryClass();
            //打开工作空间
            IFeatureWorkspace tempFeatureWorkspace = tempWorkspaceFactory.OpenFromFile(shpfolder, 0) as IFeatureWorkspace;
            // RequiredFields supplies the object ID and shape fields. Their geometry definition is
            // edited in place to polygon with a projected coordinate system.
            IFeatureClassDescription tempFCDis = new FeatureClassDescriptionClass();
            IObjectClassDescription tempOCDis = tempFCDis as IObjectClassDescription;
            IFields tempFields = tempOCDis.RequiredFields;
            int shapeFieldIndex = tempFields.FindField(tempFCDis.ShapeFieldName);
            IField tempField = tempFields.get_Field(shapeFieldIndex);
            IGeometryDef tempGeoDef = tempField.GeometryDef;
            IGeometryDefEdit tempGeoDefEdit = tempGeoDef as IGeometryDefEdit;
            tempGeoDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPolygon;

            ISpatialReferenceFactory spatialReferenceFactory = new SpatialReferenceEnvironmentClass(); //空间参考系统的工厂类
            IProjectedCoordinateSystem projectCoordinateSystem = spatialReferenceFactory.CreateProjectedCoordinateSystem(2363); //先定义投影坐标系
            //为特征类设置空间参考
            tempGeoDefEdit.SpatialReference_2 = projectCoordinateSystem;
            IFieldChecker tempFieldChecker = new FieldCheckerClass();
            IEnumFieldError tempEnumFiledError = null;
            IFields tempValidatedFields = null;
            tempFieldChecker.ValidateWorkspace_2 = tempFeatureWorkspace as IWorkspace;
            // Checks the field names against the shapefile workspace; the validated copy, not the
            // original fields, is passed to CreateFeatureClass.
            tempFieldChecker.Validate(tempFields, out tempEnumFiledError, out tempValidatedFields);
            //创建要素类
            tempFeatureWorkspace.CreateFeatureClass
            (shpname, tempValidatedFields,
            tempOCDis.InstanceCLSID, tempOCDis.ClassExtensionCLSID,
             esriFeatureType.esriFTSimple, tempFCDis.ShapeFieldName, "");
        }
        /// <summary>
        /// Checks the arguments and fills in a class ID and geometry type for the feature type when
        /// pUidClsId is null. Without fields it builds a default set of OBJECTID and SHAPE. It then
        /// creates the class in either a workspace or a feature dataset. Violated preconditions
        /// throw with a message.
        /// </summary>
        public static IFeatureClass CreateFeatureClass(object pObject, string pName, ISpatialReference pSpatialReference, esriFeatureType pFeatureType, esriGeometryType pGeometryType, IFields pFields, UID pUidClsId, UID pUidClsExt, string pConfigWord)
        {
            //-------------------------------------------------------------------------
            //功  能: 在指定的工作空间或者要素数据集中创建要素类
            //参数说明: 
            //            pObject: 指定的工作空间 或者 要素类数据集
            //            pName: 要素类名称
            //            pSpatialReference: 空间参考系统
            //            pFeatureType: 要素类类型
            //            pGeometryType: 几何对象类型
            //            pFields: 字段集
            //            pConfigWord: 数据库配置字符串
            //            pClsId: 类ID
            //            pclsExt: 类扩展ID
            //-------------------------------------------------------------------------
            if (pObject == null)
            {
                throw (new Exception("[pObject] 不能为空!"));
            }
            if ((!(pObject is IFeatureWorkspace)) && (!(pObject is IFeatureDataset)))
            {
                throw (new Exception("[pObject] 必须为IFeatureWorkspace 或者 IFeatureDataset"));
            }
            if (pName.Length == 0)
            {
                throw (new Exception("[pName] 不能为空!"));
            }
            // A spatial reference is demanded only when pObject is a workspace.
            if ((pObject is IWorkspace) && (pSpatialReference == null))
            {
                throw (new Exception("[pSpatialReference] 不能为空(对于单独的要素类)"));
            }

            if (pUidClsId == null)
            {
                pUidClsId = new UIDClass();
                switch (pFeatureType)
                {
                    case esriFeatureType.esriFTSimple:
                        // For simple features a plain line geometry type is turned into polyline.
                        if (pGeometryType == esriGeometryType.esriGeometryLine)
                        {
                            pGeometryType = esriGeometryType.esriGeometryPolyline;
                        }
                        pUidClsId.Value = "{52353152-891A-11D0-BEC6-00805F7C4268}";
                        break;
                    case esriFeatureType.esriFTSimpleJunction:
                        pGeometryType = esriGeometryType.esriGeometryPoint;
                        pUidClsId.Value = "{CEE8D6B8-55FE-11D1-AE55-0000F80372B4}";
                        break;
                    case esriFeatureType.esriFTComplexJunction:
                        pUidClsId.Value = "{DF9D71F4-DA32-11D1-AEBA-0000F80372B4}";
                        break;
                    case esriFeatureType.esriFTSimpleEdge:
                        pGeometryType = esriGeometryType.esriGeometryPolyline;
                        pUidClsId.Value = "{E7031C90-55FE-11D1-AE55-0000F80372B4}";
                        break;
                    case esriFeatureType.esriFTComplexEdge:
                        pGeometryType = esriGeometryType.esriGeometryPolyline;
                        pUidClsId.Value = "{A30E8A2A-C50B-11D1-AEA9-0000F80372B4}";
                        break;
                    case esriFeatureType.esriFTAnnotation:
                        pGeometryType = esriGeometryType.esriGeometryPolygon;
                        pUidClsId.Value = "{E3676993-C682-11D2-8A2A-006097AFF44E}";
                        break;
                    case esriFeatureType.esriFTDimension:
                        pGeometryType = esriGeometryType.esriGeometryPolygon;
                        pUidClsId.Value = "{496764FC-E0C9-11D3-80CE-00C04F601565}";
                        break;
                }
            }

            if (pUidClsExt == null)
            {
                // Only annotation and dimension classes get a default extension ID; other types
                // keep a null extension.
                switch (pFeatureType)
                {
                    case esriFeatureType.esriFTAnnotation:
                        pUidClsExt = new UIDClass();
                        pUidClsExt.Value = "{24429589-D711-11D2-9F41-00C04F6BC6A5}";
                        break;
                    case esriFeatureType.esriFTDimension:
                        pUidClsExt = new UIDClass();
                        pUidClsExt.Value = "{48F935E2-DA66-11D3-80CE-00C04F601565}";
                        break;
                }
            }

            if (pFields == null)
            {
                pFields = new FieldsClass();
                IFieldsEdit tmpFieldsEditor = (IFieldsEdit)pFields;

                IGeometryDef tmpGeometryDef = new GeometryDefClass();
                IGeometryDefEdit tmpGeometryDefEditor = (IGeometryDefEdit)tmpGeometryDef;
                tmpGeometryDefEditor.GeometryType_2 = pGeometryType;
                // A single spatial grid level of size 1000.
                tmpGeometryDefEditor.GridCount_2 = 1;
                tmpGeometryDefEditor.set_GridSize(0, 1000);
                if (pObject is IWorkspace)
                {
                    tmpGeometryDefEditor.SpatialReference_2 = pSpatialReference;
                }



                //OID字段
                //创建字段
                IField tmpOIDField = new FieldClass();
                //更改字段属性
                IFieldEdit tmpOIDFieldEdit = (IFieldEdit)tmpOIDField;  //字段操作接口
                tmpOIDFieldEdit.Name_2 = "OBJECTID";
                tmpOIDFieldEdit.AliasName_2 = "OBJECTID";
                tmpOIDFieldEdit.Type_2 = esriFieldType.esriFieldTypeOID;
                //添加字段到字段集
                tmpFieldsEditor.AddField(tmpOIDField);



                //Shape字段
                IField tmpShapeField = new FieldClass();
                IFieldEdit tmpShapeFieldEdit = (IFieldEdit)tmpShapeField;
                tmpShapeFieldEdit.Name_2 = "SHAPE";
                tmpShapeFieldEdit.AliasName_2 = "SHAPE";
                tmpShapeFieldEdit.Type_2 = esriFieldType.esriFieldTypeGeometry;
                tmpShapeFieldEdit.GeometryDef_2 = tmpGeometryDef;
                tmpFieldsEditor.AddField(tmpShapeField);
            }


            string tmpShapeFieldName = "";//要素类中存储几何信息的字段名,默认为”SHAPE”
            // The first geometry field found names the shape field; a field set without one
            // throws.
            for (int i = 0; i < pFields.FieldCount; i++)
            {
                if (pFields.get_Field(i).Type == esriFieldType.esriFieldTypeGeometry)
                {
                    tmpShapeFieldName = pFields.get_Field(i).Name;
                    break;
                }
            }
            if (tmpShapeFieldName.Length == 0)
            {
                throw (new Exception("字段集中找不到几何对象定义"));
            }

            IFeatureClass tmpCreateFeatureClass = null;
            if (pObject is IWorkspace)
            {
                IWorkspace tmpWorkspace = ((pObject as IWorkspace));   //转为工作空间对象
                IFeatureWorkspace tmpFeatureWorkspace = tmpWorkspace as IFeatureWorkspace;
                tmpCreateFeatureClass = tmpFeatureWorkspace.CreateFeatureClass(pName, pFields, pUidClsId, pUidClsExt, pFeatureType, tmpShapeFieldName, pConfigWord);
            }
            else if (pObject is IFeatureDataset)
            {
                IFeatureDataset tmpFeatureDataset = (IFeatureDataset)pObject;
                tmpCreateFeatureClass = tmpFeatureDataset.CreateFeatureClass(pName, pFields, pUidClsId, pUidClsExt, pFeatureType, tmpShapeFieldName, pConfigWord);
            }
            return tmpCreateFeatureClass;
        }
        #endregion


        /// <summary>
        /// Deletes the output CSV and its "_supplement.csv" sibling, plus the matching
        /// .shp/.shx/.dbf files when shp is true. Example: "out/res.csv" also clears
        /// res_supplement.csv, res.shp, res.shx and res.dbf. Always returns true.
        /// </summary>
        public bool Coverfile(bool shp, string outputpath)
        {
            if(COMMONMETHOD.coveroutputfile == true)
            {
                COMMONMETHOD.coveroutputfile = false;
            }
            string dirname = Path.GetDirectoryName(outputpath);
            string filename = Path.GetFileNameWithoutExtension(outputpath);
            //保存空间分布属性
            //在最后一行中显示结果处理
            if (File.Exists(outputpath))
            {
                File.Delete(outputpath);
            }
            //保存种类属性
            if (File.Exists(dirname + Path.DirectorySeparatorChar + filename + "_supplement.csv"))
            {
                File.Delete(dirname + Path.DirectorySeparatorChar + filename + "_supplement.csv");
            }
            if (shp)
            {
                if (File.Exists(dirname + Path.DirectorySeparatorChar + filename + ".shp"))
                {
                    File.Delete(dirname + Path.DirectorySeparatorChar + filename + ".shp");
                }
                if (File.Exists(dirname + Path.DirectorySeparatorChar + filename + ".shx"))
                {
                    File.Delete(dirname + Path.DirectorySeparatorChar + filename + ".shx");
                }
                if (File.Exists(dirname + Path.DirectorySeparatorChar + filename + ".dbf"))
                {
                    File.Delete(dirname + Path.DirectorySeparatorChar + filename + ".dbf");
                }
            }

            return true;

        }
        public void Write_non_olsresult(Matrix<float> m, string outputpath, List<Matrix<float>> idpxyt, GTWR_Processing guideparameter)
        {
            Coverfile(true, outputpath);
            

            //write the file first
            int col = m.ColumnCount;
            int row = m.RowCount;
            // Writes the coefficient matrix as raw rows, each value followed by a comma, with CRLF
            // line ends and no header.
            FileStream fs = new FileStream(outputpath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            StreamWriter sw = new StreamWriter(fs);
            for (int j = 0; j < row; j++)
            {
                for (int k = 0; k < col; k++)
                {
                    sw.Write(m[j, k] + ",");
                }
                sw.Write("\r\n");
            }
            sw.Close();
            // InsertColumn returns a new matrix, so m keeps only the coefficients. Three inserts
            // at position 0 leave m2 ordered Residual, Predicted, Observed, then the coefficients,
            // matching the labels added below.
            var m2 = m;

            // Sorting the indices in place puts names in ascending column order. ReadCSV2Matrix
            // fills the explanatory columns in that same order.
            guideparameter.idp.Sort();
            List<string> idpname = new List<string>();
            List<string> outputlabel = new List<string>();
            List<float> attachforreg = GetPredictedValues(idpxyt[0], idpxyt[1], m);
            Vector<float> predictY = Vector<float>.Build.Dense(attachforreg.ToArray());
            Vector<float> observedY = Vector<float>.Build.Dense(idpxyt[1].ToColumnArrays()[0]);
            Vector<float> residualY = observedY - predictY;
            m2 = m2.InsertColumn(0, observedY);
            m2 = m2.InsertColumn(0, predictY);
            m2 = m2.InsertColumn(0, residualY);
            outputlabel.Add("Residual");
            outputlabel.Add("Predicted");
            outputlabel.Add("Observed");
            for (int i = 0; i < guideparameter.idp.Count; i++)
            {
                idpname.Add(guideparameter.namelist[guideparameter.idp[i]]);
            }
            outputlabel.AddRange(idpname);
            try
            {
                 ArcengineRelated.Save_GTWR_Addin_Result(Path.GetDirectoryName(outputpath), Path.GetFileNameWithoutExtension(outputpath), outputlabel, idpxyt, m2, outputpath);
            }
            catch (Exception exx)
            {
                MessageBox.Show(exx.ToString(), "Geographically and Temporally Weighted Regression", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            // Example: "out/res.csv" gives "out/res_supplement.csv".
            string secondarypath = Path.GetDirectoryName(outputpath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(outputpath) + "_supplement" + Path.GetExtension(outputpath);
            FileStream fs2 = new FileStream(secondarypath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            StreamWriter outputsecondary = new StreamWriter(fs2, Encoding.UTF8);

            
            // Exact equality finds the first statistics entry with the best score. If none
            // matches, the supplement file is created but left empty.
            GTWR_onestep_statistics m_result= G_STATISTICS.Find(x => x.AICc == minAicc);
            if (m_result!=null)
            {
                if(guideparameter.kerneltype == "Adaptive")
                {
                    outputsecondary.Write("1,Neighbor," + COMMONMETHOD.bestneighbor + ".00, \r\n");
                }
                else
                {
                    // Whole-number bandwidths get ".00" appended, so 120 prints as "120.00";
                    // fractional values print as they are.
                    if(m_result.bandwidth_s%1 == 0)
                    {
                        outputsecondary.Write("1,Bandwidth," + m_result.bandwidth_s + ".00, \r\n");
                    }
                    else
                    {
                        outputsecondary.Write("1,Bandwidth," + m_result.bandwidth_s + ", \r\n");
                    }
                }
                
                outputsecondary.Write("2,ResidualSquares," + m_result.residualSquares + ", \r\n");
                outputsecondary.Write("3,Sigma," + m_result.sigma + ", \r\n");
                outputsecondary.Write("4," + GuideParameters.bandwidthmethod + "," + m_result.AICc + ", \r\n");
                outputsecondary.Write("5,R2," + m_result.r2 + ", \r\n");
                outputsecondary.Write("6,R2Adjusted," + m_result.r2adjusted + ", \r\n");
                // Numbers the remaining rows. The spatio-temporal ratio row appears only for GTWR
                // and shifts every later number by one.
                int i = 7;
                if(GuideParameters.regressiontype== "GTWR")
                {
                    outputsecondary.Write(i+",Spatio-temporal Distance Ratio,"+ m_result.timect_best + ", , \r\n");
                    i++;
                }
                outputsecondary.Write(i + ",Dependent Field,0," + GuideParameters.namelist[GuideParameters.dp] + ", \r\n");
                i++;
                GuideParameters.idp.Sort();
                for (int j = 0; j < GuideParameters.idp.Count; j++)
                {
                    outputsecondary.Write(i + ",Explanatory Field," + (j + 1).ToString() + "," + GuideParameters.namelist[GuideParameters.idp[j]] + ", \r\n");
                    i++;
                }
            }
            outputsecondary.Close();
            COMMONMETHOD.csvname = secondarypath;
            COMMONMETHOD.addlayer = true;
            
        }
        private double lanbeta = 1;
        /// <summary>
        /// Starts at MaxValue so the first finite score always becomes the best.
        /// </summary>
        private double minAicc = double.MaxValue;
        /// <summary>
        /// Per-row matrices (XᵀW_iX)⁻¹XᵀW_i of size p×n. gtwr_regression and CV append to it;
        /// GetSMatrix1 reads it; AICc1 and CV clear it.
        /// </summary>
        private List<Matrix<float>> xtwix_inv_xtwi = new List<Matrix<float>>();
        public void Write_olsresult(olsresult o, string outputpath)
        {
            Coverfile(false, outputpath);

            //输出结果
            Matrix<float> m = o.bmatrix;
            // Without coefficients neither file is written.
            if(m == null)
            {
                
            }
            else
            {
                int col = m.ColumnCount;
                int row = m.RowCount;
                FileStream fs = new FileStream(outputpath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                for (int j = 0; j < GuideParameters.idp.Count; j++)
                {
                    {
                        // Coefficient row j follows the column order of the explanatory matrix.
                        // The intercept is the last row, because ReadCSV2Matrix appends the ones
                        // column last.
                        sw.Write("#" + GuideParameters.namelist[GuideParameters.idp[j]] + "," + m[j, 0]);
                        sw.Write("\r\n");
                    }
                }
                // The intercept line ends without a line break.
                sw.Write("Intercept," + m[row - 1, 0]);
                sw.Close();



                string secondarypath = Path.GetDirectoryName(outputpath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(outputpath) + "_supplement" + Path.GetExtension(outputpath);
                FileStream fs2 = new FileStream(secondarypath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                StreamWriter outputsecondary = new StreamWriter(fs2, Encoding.UTF8);

                
                outputsecondary.Write("1,AICc," + o.aicc + ", \r\n");
                outputsecondary.Write("2,R2," + o.r2 + ", \r\n");
                outputsecondary.Write("3,RSS," + o.rss + ", \r\n");
                outputsecondary.Write("4,Dependent Field,0," + GuideParameters.namelist[GuideParameters.dp] + ", \r\n");
                GuideParameters.idp.Sort();
                int j2 = 5;
                for (int j = 0; j < GuideParameters.idp.Count; j++)
                {
                    outputsecondary.Write(j2+ ",Explanatory Field," + (j + 1).ToString() + "," + GuideParameters.namelist[GuideParameters.idp[j]] + "\r\n");
                    j2++;
                }

                COMMONMETHOD.csvname = secondarypath;
                COMMONMETHOD.shpfilename = outputpath;
                COMMONMETHOD.addlayer = true;
                outputsecondary.Close();
            }
           
        }
        /// <summary>
        /// Returns three matrices: explanatory values plus a ones column (n×(k+1)), the dependent
        /// column (n×1), and the coordinate/time columns (n×xyzt.Count). Only the exact extensions
        /// .csv, .CSV, .txt and .TXT are parsed as text.
        /// </summary>
        public List<Matrix<float>> ReadCSV2Matrix(List<int> idp, List<int> xyzt,int dp, string path, bool firstlinedata)
        {
            //这个类返回的是一个list<matrix<float>>对象，有三个：idp readcsv2matrix
            List<Matrix<float>> backmatrlist = new List<Matrix<float>>();
            //idp
            List<List<double>> perrow = new List<List<double>>();
            if (Path.GetExtension(path) == ".csv" | Path.GetExtension(path) == ".CSV" | Path.GetExtension(path) == ".txt" | Path.GetExtension(path) == ".TXT")
            {
                Encoding code = COMMONMETHOD.GetFileEncodeType(path);
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader sr = new StreamReader(fs, code);
                if (!firstlinedata)
                {
                    // Skips the header line when the first line is not data.
                    sr.ReadLine();
                }
                string i;
                if (iflog == false)
                    {
                    while ((i = sr.ReadLine()) != null)
                    {
                        try
                        {
                            // Every line is split on commas and each part parsed with
                            // double.Parse. A line that fails is reported and skipped, so later
                            // rows move up.
                            double[] tmpdouble = i.Split(',').Select(double.Parse).ToArray();
                            perrow.Add(tmpdouble.ToList());
                        }
                        catch (Exception ex)
                        {
                            COMMONMETHOD.inputerror(ex.ToString(), (perrow.Count + 2).ToString());
                        }
                    }
                }
                if (iflog == true)
                {
                    while ((i = sr.ReadLine()) != null)
                    {
                        try
                        {
                            double[] tmpdouble = i.Split(',').Select(double.Parse).ToArray();
                            for (int j = 0; j < tmpdouble.Length; j++)
                            {
                                // Math.Log gives -Infinity for 0 and NaN for negatives without
                                // throwing, so such lines are kept.
                                tmpdouble[j] = Math.Log(tmpdouble[j]);
                            }
                            perrow.Add(tmpdouble.ToList());
                        }
                        catch (Exception ex)
                        {
                            COMMONMETHOD.inputerror(ex.ToString(), (perrow.Count + 2).ToString());
                        }
                    }
                }
            }
            if (Path.GetExtension(path) == ".shp" | Path.GetExtension(path) == ".SHP")
            {
                // The file name without extension is used as the layer name.
                perrow = CreateGISFeature(Path.GetFileNameWithoutExtension(path));
            }
            IFeatureLayer featureLayer = COMMONMETHOD.getGeoLayer(path);
            if (featureLayer != null)
            {
                // When a layer matches the whole path string, its raw field values, not logged and
                // without coordinates, replace anything read above.
                perrow = GetValueList(path);
            }
            if(COMMONMETHOD.error != null)
            {
                if (COMMONMETHOD.error.Count != 0)
                {
                }
            }


            // Column count comes from the first row, so empty input throws here and every row must
            // be at least as wide as the first.
            int colnum = perrow[0].Count;
            int num = perrow.Count;
            //创建数据
            backmatrlist.Add(Matrix<float>.Build.Dense(perrow.Count, idp.Count + 1, 0));
            backmatrlist.Add(Matrix<float>.Build.Dense(perrow.Count, 1, 0));
            backmatrlist.Add(Matrix<float>.Build.Dense(perrow.Count, xyzt.Count));
            int x = 0, y = 0, z = 0;
            //以自变量矩阵，应变量矩阵为例
            double[] xarray = new double[perrow.Count * (idp.Count + 1)];
            double[] yarray = new double[perrow.Count];
            double[] zarray = new double[perrow.Count * xyzt.Count];

            // Routes each column of a row. Example: idp {0, 2}, dp 1, xyzt {3, 4, 5} turn [a, b,
            // c, x, y, t] into X row [a, c, 1], y = b and coordinates [x, y, t]. A column listed
            // both as explanatory and as a coordinate goes only to X, leaving its coordinate slot
            // at 0.
            for (int i = 0; i < num; i++)
            {
                for (int j = 0; j < colnum; j++)
                {
                    if (idp.Exists(k => k == j))
                    {
                        xarray[x] = perrow[i][j];
                        x++;
                    }
                    else if (dp == j)
                    {
                        yarray[y] = perrow[i][j];
                        y++;
                    }
                    else if (xyzt[0] == j)
                    {
                        zarray[z] = perrow[i][j];
                    }
                    else if (xyzt[1] == j)
                    {
                        zarray[z + 1] = perrow[i][j];
                    }
                    else if (xyzt[2] == j)
                    {
                        zarray[z + 2] = perrow[i][j];
                    }
                    else
                    {
                    }

                }
                xarray[x] = 1;
                x++;
                // Each row closes its X block with the intercept 1 and advances by exactly three
                // coordinate slots. xyzt must therefore have three entries.
                z = z + 3;
            }
            // The arrays are filled row by row: k + 1 values per row for X and three for
            // coordinates.
            backmatrlist[0] = COMMONMETHOD.CreateMatrixFromDouble(xarray, backmatrlist[0].RowCount, backmatrlist[0].ColumnCount);
            backmatrlist[1] = COMMONMETHOD.CreateMatrixFromDouble(yarray, backmatrlist[1].RowCount, backmatrlist[1].ColumnCount);
            backmatrlist[2] = COMMONMETHOD.CreateMatrixFromDouble(zarray, backmatrlist[2].RowCount, backmatrlist[2].ColumnCount);
            return backmatrlist;
        }
        //计算交叉验证值
        public double CV(Matrix<float> idp, Matrix<float> dp, Matrix<float> Reg, Matrix<float> Weight, out double rss, out double ssr)
        {
            rss = 0;
            ssr = 0;
            double aicc = 0;
            Matrix<float> CV_Resi = Matrix<float>.Build.Dense(idp.RowCount, idp.ColumnCount, 0);
            //先得到相应的vlaue，再得到相应的Matrix
            for (int iii = 0; iii < idp.RowCount; iii++)
            {
                try
                {
                    var idpmat_t = idp.Transpose();
                    var wmat = Matrix<float>.Build.Diagonal(Weight.Row(iii).ToArray());
                    // Zeroing the diagonal weight removes observation i from its own fit.
                    wmat[iii, iii] = 0;
                    var imatrixt = (idpmat_t.Multiply(wmat));
                    var idpmatrixtwi = imatrixt.Multiply(idp);
                    var idpmatrixtwiinv = (idpmatrixtwi.Inverse());
                    var xtwiinvxtwi = idpmatrixtwiinv.Multiply(imatrixt);
                    xtwix_inv_xtwi.Add(xtwiinvxtwi);
                    var xtwiinvxtwiy = xtwiinvxtwi.Multiply(dp);
                    CV_Resi.SetRow(iii, xtwiinvxtwiy.ToColumnArrays()[0]);
                }
                catch
                {
                }
            }

            // Also drops any projections left by gtwr_regression, so the next regression starts
            // from an empty list.
            xtwix_inv_xtwi.Clear();
            aicc = GetRSSValue(idp, dp, CV_Resi, out ssr);
            double rssret = GetRSSValue(idp, dp, Reg,out ssr);
            rss = rssret;
            return aicc;
        }
        /// <summary>
        /// AICc = n·ln(RSS/(n - ν)) + n·ln(2π) + n(n + ν)/(n - 2 - ν), where ν is the trace of the
        /// hat matrix. Example: n = 100, ν = 10, RSS = 50 gives -58.78 + 183.79 + 125.0 ≈ 250.0. As
        /// ν approaches n - 2 the last term grows without bound. Must follow the gtwr_regression
        /// call for the same weights.
        /// </summary>
        public double AICc1(Matrix<float> idp, Matrix<float> dp, Matrix<float> Reg, Matrix<float> Weight, out double rss, out double ssr)
        {
            //注意在回归阶段不能在add前先变成AICc

            //inv(Xi' * Wi * Xi) * Xi' * Wi) * y
            double aicc = 0;
            Matrix<float> svv = GetSMatrix1(idp);

            ///清空
            xtwix_inv_xtwi.Clear();
            // The trace of S is the effective number of parameters, ν in the formula.
            double cnt = svv.Trace();
            double r_cnt = dp.RowCount;
            double rssret = GetRSSValue(idp, dp, Reg, out ssr);
            rss = rssret;
            aicc = r_cnt * Math.Log(rssret / (r_cnt - cnt)) + r_cnt * Math.Log(2 * Math.PI) + r_cnt * ((r_cnt + cnt) / (r_cnt - 2 - cnt));
            return aicc;
        }
        /// <summary>
        /// Gaussian AIC = 2p - 2·logL, with logL = -n/2·ln(2π) - n/2·ln(RSS/n) - n/2; no
        /// small-sample correction is applied. Example: p = 3, n = 100, RSS = 50 gives logL ≈
        /// -107.24 and AIC ≈ 220.47. sst is computed from the dependent values.
        /// </summary>
        public double AICc2OLS(Matrix<float> idp, Matrix<float> dp, Matrix<float> Reg, out double rss, out double ssr, out double sst)
        {
            //注意在回归阶段不能在add前先变成AICc

            //inv(Xi' * Wi * Xi) * Xi' * Wi) * y
            double aicc = 0;

            double r_cnt = dp.RowCount;
            List<double> meanvalue = new List<double>();
            for (int i = 0; i < dp.RowCount; i++)
            {
                for (int j = 0; j < dp.ColumnCount; j++)
                {
                    meanvalue.Add(dp[i, j]);
                }

            }
            sst = COMMONMETHOD.msr(meanvalue);

            double rssret = GetOLSRSSValue(idp, dp, Reg, out ssr);
            rss = rssret;
            aicc = idp.ColumnCount * 2 - 2 * (-(r_cnt / 2) * Math.Log(2 * Math.PI) - r_cnt / 2 * Math.Log(rss / r_cnt) - r_cnt / 2);
            return aicc;
        }
        //计算行数据
        public Matrix<float> gtwr_regression(Matrix<float> idp, Matrix<float> dp, Matrix<float> STDismatrix)
        {
            //创建计算矩阵
            #region
            
            Matrix<float> Reg = Matrix<float>.Build.Dense(idp.RowCount, idp.ColumnCount, 0);
            List<int> errorrows = new List<int>();
            //先得到相应的vlaue，再得到相应的Matrix
            #endregion

            var idpmat_t = idp.Transpose();
            for (int iii = 0; iii < idp.RowCount; iii++)
            {

                try
                {
                    // Builds a dense n×n diagonal for every row, so the work per candidate grows
                    // with n³.
                    var imatrixt = (idpmat_t.Multiply(Matrix<float>.Build.Diagonal(STDismatrix.Row(iii).ToArray())));
                    var idpmatrixtwi = imatrixt.Multiply(idp);
                    var idpmatrixtwiinv = (idpmatrixtwi.Inverse());
                    
                    var xtwiinvxtwi = idpmatrixtwiinv.Multiply(imatrixt);
                    xtwix_inv_xtwi.Add(xtwiinvxtwi);
                    var xtwiinvxtwiy = xtwiinvxtwi.Multiply(dp);
                    
                    Reg.SetRow(iii, xtwiinvxtwiy.ToColumnArrays()[0]);
                }
                catch
                {
                    errorrows.Add(iii);
                }

            }
            string error = "Find error in observation:";
            if (errorrows.Count != 0)
            {
                for (int i = 0; i < errorrows.Count; i++)
                {
                    error = error + errorrows[i] + ", ";
                }
                // Trims the trailing ", "; two failures print as "Find error in observation:3, 7
                // line." with 0-based row indexes.
                error = error.Substring(0, error.Length - 2);
                error = error + " line.";
                MessageBox.Show(error, "Geographically and Temporally Weighted Regression", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }


            return Reg;
        }
        //得到时空距离v，与空间距离v，计算方式为时间与空间相加，时间与空间相乘开根号
        //计算距离矩阵
        //创建空间矩阵以及时间矩阵
        public List<Matrix<float>> CreateDistanceMatrix(Matrix<float> DisMatrix)
        {
            List<Matrix<float>> DistanceMatrix = new List<Matrix<float>>();
            int rownum = DisMatrix.RowCount;
            DistanceMatrix.Add(Matrix<float>.Build.Dense(rownum, rownum));
            DistanceMatrix.Add(Matrix<float>.Build.Dense(rownum, rownum));
            for (int i = 0; i < rownum; i++)
            {
                for (int j = 0; j < rownum; j++)
                {

                    double rr = 0;
                    double ss = 0;
                    List<double> dis = new List<double>();
                    dis.Add(DisMatrix[i, 0]);
                    dis.Add(DisMatrix[j, 0]);
                    dis.Add(DisMatrix[i, 1]);
                    dis.Add(DisMatrix[j, 1]);
                    //空间
                    rr = GetDistance(dis);
                    if (timeformat)
                    {
                    }
                    else
                    {
                        // Passing null for the DateTime list makes GetTimeGap return the absolute
                        // numeric difference.
                        ss = GetTimeGap(null, new List<double> { DisMatrix[i, 2], DisMatrix[j, 2] });
                    }
                    //时间
                    DistanceMatrix[0][i, j] = Convert.ToSingle(rr);
                    DistanceMatrix[1][i, j] = Convert.ToSingle(ss);
                }
            }
            //获取到参数
            //获取最大值、方差、均值
            List<double> spatialdistrance = new List<double>();
            List<double> timedistance = new List<double>();
            List<double> spatialtimedis = new List<double>();
            for (int i = 0; i < DistanceMatrix[0].RowCount; i++)
            {
                for (int j = 0; j < DistanceMatrix[0].ColumnCount; j++)
                {
                    spatialdistrance.Add(DistanceMatrix[0][i, j]);
                    timedistance.Add(DistanceMatrix[1][i, j]);
                }
            }
            double lsi = 0;
            MaxSdis = spatialdistrance.Max();


            std_sdis = MathNet.Numerics.Statistics.Statistics.StandardDeviation(spatialdistrance);
            std_tdis = MathNet.Numerics.Statistics.Statistics.StandardDeviation(timedistance);
            // The diagonal pairs i = j give zero, so with finite coordinates both minimums come
            // out as 0.
            _mintime = timedistance.Min();
            _minsdis = spatialdistrance.Min();
            
            // The spreads and minimums must be set above before Spatial_Tempro_union is called
            // here. Maxstdis uses the time factor current at this moment.
            for(int i = 0;i < DistanceMatrix[0].RowCount; i++)
            {
                for(int j = 0;j < DistanceMatrix[0].ColumnCount; j++)
                {
                    lsi = Spatial_Tempro_union(DistanceMatrix[1][i, j]);
                    spatialtimedis.Add( Math.Sqrt(DistanceMatrix[0][i, j] * DistanceMatrix[0][i, j] + lsi * lsi * timect * timect + 2 * lsi * DistanceMatrix[0][i, j] * timect));

                }
            }
            // When every point shares one location, the temporal scale falls back to the raw
            // largest time gap.
            if(spatialdistrance.Max() == 0)
            {
                MaxTime = timedistance.Max();
            }
            else
            {
                MaxTime = Spatial_Tempro_union(timedistance.Max());
            }
            Maxstdis = spatialtimedis.Max();
            return DistanceMatrix;
        }
        
        /// <summary>
        /// Returns an all-ones frame, so every pair gets a weight. For the adaptive kernel it also
        /// gives, for each row, the combined distance at sorted position neighbour. te[0] is the
        /// point's own zero distance, so neighbour = k picks roughly the k-th nearest other point.
        /// neighbour must be below n, or the index throws.
        /// </summary>
        public Matrix<float> Createforfixedandadaptive(out List<float> maxdistance)
        {
            maxdistance = new List<float>();
            int p = DistanceMatrix[0].RowCount;
            Matrix<float> framematrix = Matrix<float>.Build.Dense(p, p, 0);
            if (GuideParameters.kerneltype == "Fixed")
            {
                //固定带宽，设置带宽
                if(GuideParameters.MaxSpaDis <=0)
                {
                    // A non-positive user distance is replaced by double.MaxValue on
                    // GuideParameters itself, so the change persists after this call.
                    GuideParameters.MaxSpaDis = Double.MaxValue;
                }
                if (GuideParameters.MaxTemDis <= 0)
                {
                    GuideParameters.MaxTemDis = double.MaxValue;
                }
                for (int i = 0; i < p; i++)
                {
                    for (int j = 0; j < p; j++)
                    {
                        framematrix[i, j] = 1;
                    }
                }
            }
            else
            {
                //自适应邻居，找到每一行的排序选择距离进行选择
                int mncnt = GuideParameters.neighbour;
                double s_d_l = 0;
                double t_d_l = 0;
                for (int i = 0; i < p; i++)
                {
                    List<double> te = new List<double>();
                    for (int j = 0; j < p; j++)
                    {
                        s_d_l = DistanceMatrix[0][i, j];
                        t_d_l =Spatial_Tempro_union( DistanceMatrix[1][i, j]);
                        te.Add(Math.Sqrt(s_d_l * s_d_l + t_d_l * timect * t_d_l * timect + 2 * s_d_l * t_d_l * timect));
                        framematrix[i, j] = 1;
                    }
                    te.Sort();
                    maxdistance.Add(Convert.ToSingle(te[mncnt]));
                }
            }
            return framematrix;
        }
        /// <summary>
        /// Fills the n×n weight matrix from GetDecay for every pair. The fixed kernel passes 0 as
        /// the per-row distance, which GetDecay does not read for that kernel.
        /// </summary>
        public Matrix<float> CreateSTDisMatrixWithDeclineM_createonecompact(int count)
        {
            int p = count;
            Matrix<float> STDISmatrix = Matrix<float>.Build.Dense(p, p, 0);
            List<float> maxdistance = new List<float>();
            Matrix<float> frame = Createforfixedandadaptive(out maxdistance);

            for (int i = 0; i < p; i++)
            {
                for (int j = 0; j < p; j++)
                {
                    if (frame[i, j] == 1)
                    {
                        if (GuideParameters.kerneltype == "Adaptive")
                        {
                            STDISmatrix[i, j] = GetDecay(DistanceMatrix[0].At(i, j), Spatial_Tempro_union(DistanceMatrix[1].At(i, j)), maxdistance[i]);
                        }
                        else
                        {
                            STDISmatrix[i, j] = GetDecay(DistanceMatrix[0].At(i,j), Spatial_Tempro_union(DistanceMatrix[1].At(i, j)),0);
                        }
                    }
                    else
                    {
                        STDISmatrix[i, j] = 0;
                    }

                }
            }
            return STDISmatrix;
        }


        //得到衰减率
        double Maxstdis = double.MinValue;
        /// <summary>
        /// These start at MinValue so the first real value from CreateDistanceMatrix replaces them.
        /// </summary>
        private double MaxSdis = Double.MinValue;
        private double MaxTime = Double.MinValue;
        private double MaxTime_before_union = Double.MinValue;

        /// <summary>
        /// Fixed kernel: Gaussian exp(-½(d/b)²) or 1/(1 + (d/b)²), with b = maximum distance ×
        /// DisDecline, using space only, time only or the combined distance as the flags select.
        /// The adaptive kernel always uses the Gaussian with b = the row's neighbour distance.
        /// Example: Sdis 100, MaxSdis 1000, DisDecline 0.1 gives exp(-0.5) ≈ 0.607, or 0.5 for the
        /// inverse form. An unmatched flag or decay string leaves the weight at 1.
        /// </summary>
        public float GetDecay(double Sdis, double Tdis, float maxdistance)
        {
            double a = 1;
            double s_t = 0;
            //首先看是固定带宽还是自适应邻居
            if (GuideParameters.kerneltype != "Adaptive")
            {
                //Fixed

                if(GuideParameters.distancedecline == "exp")
                {
                    if (GuideParameters.DontConsG != 0 & GuideParameters.DontConsT == 0)
                        a = Math.Exp(-0.5 * (Sdis / (MaxSdis*DisDecline)) * (Sdis / (MaxSdis * DisDecline)));
                    if (GuideParameters.DontConsT != 0 & GuideParameters.DontConsG == 0)
                        a = Math.Exp(-0.5 * (Tdis / (MaxTime * DisDecline)) * (Tdis / (MaxTime * DisDecline)));
                    if (GuideParameters.DontConsG != 0 & GuideParameters.DontConsT != 0)
                    {
                        s_t = Math.Sqrt(Sdis * Sdis + Tdis * timect * Tdis * timect + 2 * Sdis * Tdis * timect);
                        a = Convert.ToSingle(Math.Exp(-0.5 * (s_t / (Maxstdis * DisDecline)) * (s_t / (Maxstdis * DisDecline))));
                    }
                }
                if (GuideParameters.distancedecline == "IDW")
                {
                    if (GuideParameters.DontConsG != 0 & GuideParameters.DontConsT == 0)
                        a = 1 / (1 + (Sdis / (MaxSdis * DisDecline)) * (Sdis / (MaxSdis * DisDecline)));
                    if (GuideParameters.DontConsT != 0 & GuideParameters.DontConsG == 0)
                        a = 1 / (1 + (Tdis / (MaxTime * DisDecline)) * (Tdis / (MaxTime * DisDecline)));
                    if (GuideParameters.DontConsG != 0 & GuideParameters.DontConsT != 0)
                    {
                        s_t = Math.Sqrt(Sdis * Sdis + Tdis * timect * Tdis * timect + 2 * Sdis * Tdis * timect);
                        a = Convert.ToSingle(1 / (1 + (s_t / (Maxstdis * DisDecline)) * (s_t / (Maxstdis * DisDecline))));
                    }
                }
            }
            else
            {
                //adaptive
                if (GuideParameters.DontConsG != 0 & GuideParameters.DontConsT == 0)
                {
                    a = Math.Exp(-0.5 * (Sdis / maxdistance) * (Sdis / maxdistance));
                }
                if (GuideParameters.DontConsT != 0 & GuideParameters.DontConsG == 0)
                    a = Math.Exp(-0.5 * (Tdis / maxdistance) * (Tdis / maxdistance));
                if (GuideParameters.DontConsG != 0 & GuideParameters.DontConsT != 0)
                {
                    //adaptive的计算
                    s_t = Math.Sqrt(Sdis * Sdis + Tdis * timect * Tdis * timect + 2 * Sdis * Tdis * timect);
                    a = Convert.ToSingle(Math.Exp(-0.5 * (s_t / maxdistance) * (s_t / maxdistance)));
                }
            }
            // The Gaussian weight drops below 0.001 once d/b exceeds about 3.72, since (d/b)² >
            // 2·ln(1000) ≈ 13.8. Beyond that the weight is set to exactly 0.
            if (a < 0.001)
            {
                a = 0;
            }
            // NaN, e.g. from 0/0 when a zero distance meets a zero bandwidth, becomes weight 0.
            if (double.IsNaN(a))
            {
                return 0;
            }
            return Convert.ToSingle(a);
        }
        /// <summary>
        /// Expects the order [x_i, x_j, y_i, y_j]. Example: (0, 3, 0, 4) gives 5. Any other count
        /// returns +Infinity, which makes every weight formula 0.
        /// </summary>
        public double GetDistance(List<double> dlist)
        {
            //dlist[0] 横坐标 dlist[1] 横坐标 
            //dlist[2] 纵坐标 dlist[3] 纵坐标
            if (dlist.Count != 4)
                return double.PositiveInfinity;
            return Math.Pow((dlist[0] - dlist[1]) * (dlist[0] - dlist[1]) + (dlist[2] - dlist[3]) * (dlist[2] - dlist[3]), 0.5);
        }
        
        /// <summary>
        /// Without DateTime values, returns the absolute numeric difference. With them, returns
        /// signed seconds, first minus second.
        /// </summary>
        public double GetTimeGap(List<DateTime> time,List<double> timeindouble)
        {
            if (time == null)
            {
                return Math.Abs(timeindouble[0] - timeindouble[1]);
            }
            else
            {
                return (time[0] - time[1]).TotalSeconds;
            }
        }
        /// <summary>
        /// ols
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        /// 
        public olsresult OLS(Matrix<float> x, Matrix<float> y)
        {
            //可行性已验证，回归无问题，计算AICC由于每行存在较大问题
            olsresult resultonestep = new olsresult();
            resultonestep.bmatrix = x.Transpose().Multiply(x).Inverse().Multiply(x.Transpose().Multiply(y));
            resultonestep.aicc = AICc2OLS(x, y, resultonestep.bmatrix, out resultonestep.rss, out resultonestep.ssr, out resultonestep.sst);
            resultonestep.r2 = resultonestep.ssr / resultonestep.sst;
            resultonestep.vif = 1 / (1 - resultonestep.r2);



            return resultonestep;

        }
        #endregion
    }
    #endregion

}
