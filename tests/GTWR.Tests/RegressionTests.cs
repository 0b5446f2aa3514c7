/*
 * Runs each regression type end to end on the generated observations, validating the controls as
 * the dialog does and then calling GTWR_main with the validated settings. Helpers read the
 * coefficient CSV, the supplement CSV and the point shapefile back and check them against each
 * other and the data. Trend checks compare a coefficient's mean where a column is high with its
 * mean where it is low, against the slopes Observations built in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Carto;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Xunit;

namespace GTWR.Tests
{
    public class RegressionTests : IDisposable
    {
        private readonly string folder = Observations.Folder();

        public RegressionTests()
        {
            // Each test puts a fresh MapClass into the static COMMONMETHOD.IMP, so no test sees a
            // map that another one used.
            COMMONMETHOD.IMP = new MapClass();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>Validates the input as the dialog does, then runs what GTWR_Thread runs.</summary>
        private static GTWR_P Run(FormInput input, string csv, string output)
        {
            // An empty message means validation passed and filled input.Form.gpro, which the run
            // then reads.
            Assert.Equal("", input.Validate(csv, output));
            GTWR_Processing guide = input.Form.gpro;
            Assert.Equal("", guide.Format_ValidateMySelf());
            GTWR_P p = new GTWR_P { GuideParameters = guide };
            // The guide's own fields are passed to GTWR_main, and p is returned so that tests can
            // inspect its state.
            p.GTWR_main(guide.idp, guide.xyt, guide.dp, guide.openpath, false, guide.outputpath);
            return p;
        }

        private static string[] Supplement(string output)
        {
            // For output obs_GWR_0.shp this reads obs_GWR_0_supplement.csv.
            return File.ReadAllLines(Path.ChangeExtension(output, null) + "_supplement.csv");
        }

        /// <summary>Checks the coefficients CSV, the supplement and the shapefile of a weighted regression; returns the coefficients.</summary>
        private static float[][] CheckWeighted(string csv, string output, bool pointsAtXY)
        {
            // Lines may end in a comma, which is trimmed so that the split yields only numbers.
            float[][] coefficients = File.ReadAllLines(Path.ChangeExtension(output, ".csv"))
                .Select(l => l.TrimEnd(',').Split(',').Select(float.Parse).ToArray()).ToArray();
            Assert.Equal(100, coefficients.Length);
            // Each row holds the a, b and intercept coefficients in that order, matching the
            // shapefile fields checked below.
            Assert.All(coefficients, row => Assert.Equal(3, row.Length));

            string[] supplement = Supplement(output);
            // Field lines carry a label, an index and a field name: v is 0, a is 1 and b is 2.
            Assert.Contains(supplement, l => l.Contains(",Dependent Field,0,v,"));
            Assert.Contains(supplement, l => l.Contains(",Explanatory Field,1,a,"));
            Assert.Contains(supplement, l => l.Contains(",Explanatory Field,2,b,"));

            var features = Shapefile.ReadAllFeatures(Path.ChangeExtension(output, ".shp"));
            Assert.Equal(100, features.Length);
            Assert.Equal(new[] { "Residual", "Predicted", "Observed", "#a", "#b", "Intercept" }, features[0].Attributes.GetNames());
            double[] v = Observations.Column(csv, "v"), x = Observations.Column(csv, "x"), y = Observations.Column(csv, "y");
            for (int i = 0; i < 100; i++)
            {
                var row = features[i].Attributes;
                Assert.Equal(v[i], (double)row["Observed"], 3);
                // Each feature must satisfy Observed = Predicted + Residual to three decimal
                // places.
                Assert.Equal((double)row["Observed"], (double)row["Predicted"] + (double)row["Residual"], 3);
                Assert.Equal(coefficients[i][0], (double)row["#a"], 3);
                Assert.Equal(coefficients[i][1], (double)row["#b"], 3);
                Assert.Equal(coefficients[i][2], (double)row["Intercept"], 3);
                if (pointsAtXY)
                {
                    Point point = (Point)features[i].Geometry;
                    Assert.Equal(x[i], point.X, 3);
                    Assert.Equal(y[i], point.Y, 3);
                }
            }
            return coefficients;
        }

        /// <summary>The mean of coefficient k where the column named reaches its top values, less its mean at the bottom ones.</summary>
        private static double Rise(string csv, float[][] coefficients, string column, int k)
        {
            double[] c = Observations.Column(csv, column);
            // Thresholds lie 30% of the range in from each end; for t in 0..9, low is 2.7 and high
            // 6.3, so t of 7, 8, 9 is set against t of 0, 1, 2.
            double low = c.Min() + (c.Max() - c.Min()) * 0.3, high = c.Max() - (c.Max() - c.Min()) * 0.3;
            return Enumerable.Range(0, c.Length).Where(i => c[i] >= high).Average(i => coefficients[i][k])
                - Enumerable.Range(0, c.Length).Where(i => c[i] <= low).Average(i => coefficients[i][k]);
        }

        [Fact]
        public void GwrWritesCoefficientsThatFollowSpaceAndAPointShapefile()
        {
            string csv = Observations.Write(folder), output = Path.Combine(folder, "obs_GWR_0.shp");
            Run(new FormInput(csv, "GWR"), csv, output);

            float[][] coefficients = CheckWeighted(csv, output, true);
            Assert.StartsWith("1,Bandwidth,", Supplement(output)[0]);
            // a's built-in coefficient is 1 + 0.2 x, so x of 7..9 against 0..2 differs by about
            // 0.2 * 7 = 1.4; 0.5 leaves room for the fit's smoothing.
            Assert.True(Rise(csv, coefficients, "x", 0) > 0.5);
        }

        [Fact]
        public void GwrReadsAShapefileLayerAndATxtFileAsItReadsTheSameCsvFile()
        {
            // WriteShapefile also writes obs.csv, and a .txt copy of it gives a third input
            // format.
            string shp = Observations.WriteShapefile(folder), csv = Path.Combine(folder, "obs.csv"), txt = Path.Combine(folder, "obs.txt");
            File.Copy(csv, txt);
            Run(new FormInput(csv, "GWR"), csv, Path.Combine(folder, "csv.shp"));
            Run(new FormInput(shp, "GWR"), shp, Path.Combine(folder, "shp.shp"));
            Run(new FormInput(txt, "GWR"), txt, Path.Combine(folder, "txt.shp"));

            // Each run writes its coefficients to a .csv beside its .shp output, and all three
            // must match line for line.
            Assert.Equal(File.ReadAllLines(Path.Combine(folder, "csv.csv")), File.ReadAllLines(Path.Combine(folder, "shp.csv")));
            Assert.Equal(File.ReadAllLines(Path.Combine(folder, "csv.csv")), File.ReadAllLines(Path.Combine(folder, "txt.csv")));
        }

        [Fact]
        public void TwrWritesCoefficientsThatFollowTime()
        {
            string csv = Observations.Write(folder), output = Path.Combine(folder, "obs_TWR_0.shp");
            Run(new FormInput(csv, "TWR"), csv, output);

            float[][] coefficients = CheckWeighted(csv, output, false);
            // Index 1 is b, whose built-in coefficient 2 + 0.3 t rises with time by about 0.3 * 7
            // = 2.1 between the groups.
            Assert.True(Rise(csv, coefficients, "t", 1) > 0.5);
        }

        [Fact]
        public void GtwrWritesCoefficientsThatFollowSpaceAndTime()
        {
            string csv = Observations.Write(folder), output = Path.Combine(folder, "obs_GTWR_0.shp");
            Run(new FormInput(csv, "GTWR"), csv, output);

            float[][] coefficients = CheckWeighted(csv, output, true);
            // GTWR also reports its spatio-temporal distance ratio, as the entry numbered 7.
            Assert.Contains(Supplement(output), l => l.StartsWith("7,Spatio-temporal Distance Ratio,"));
            Assert.True(Rise(csv, coefficients, "t", 1) > 0.5);
        }

        [Fact]
        public void GlobeOlsFindsTheCoefficientsThatBuiltTheDependentVariable()
        {
            // With constant = true, v = 3 + 2 a - 1.5 b exactly, so the global fit must recover 2,
            // -1.5 and 3.
            string csv = Observations.Write(folder, true), output = Path.Combine(folder, "obs_Globe-OLS_0.csv");
            Run(new FormInput(csv, "Globe-OLS"), csv, output);

            string[] coefficients = File.ReadAllLines(output);
            // Globe-OLS writes one row per coefficient, its name then its value, instead of one
            // row per observation.
            Assert.Equal(new[] { "#a", "#b", "Intercept" }, coefficients.Select(l => l.Split(',')[0]));
            Assert.Equal(2, double.Parse(coefficients[0].Split(',')[1]), 3);
            Assert.Equal(-1.5, double.Parse(coefficients[1].Split(',')[1]), 3);
            Assert.Equal(3, double.Parse(coefficients[2].Split(',')[1]), 3);
            string[] supplement = Supplement(output);
            Assert.StartsWith("1,AICc,", supplement[0]);
            // The second supplement entry's value is 1 for this exact linear fit.
            Assert.Equal(1, double.Parse(supplement[1].Split(',')[2]), 3);
            Assert.False(File.Exists(Path.ChangeExtension(output, ".shp")));
        }
    
        /// <summary>The value in the supplement line of the given label.</summary>
        private static double Statistic(string output, string label)
        {
            // Single throws when the label is missing or repeated; the value is the third
            // comma-separated field.
            return double.Parse(Supplement(output).Single(l => l.Split(',')[1] == label).Split(',')[2]);
        }

        /// <summary>
        /// With AICc and no cap, the chosen neighbour count must fall within 4 to 23; a given
        /// parameter of 10 must be used as it is.
        /// </summary>
        [Theory]
        [InlineData("AICc", "0", 4, 23)]
        [InlineData("Band Width Parameter", "10", 10, 10)]
        public void AdaptiveKernelReportsTheNeighboursThatItUsed(string method, string neighbours, int fewest, int most)
        {
            string csv = Observations.Write(folder), output = Path.Combine(folder, "obs_GWR_0.shp");
            FormInput input = new FormInput(csv, "GWR");
            input.Kernel.SelectedItem = "Adaptive";
            input.Bandwidth.SelectedItem = method;
            input.MaxNeighbour.Text = neighbours;
            Run(input, csv, output);

            CheckWeighted(csv, output, true);
            double used = Statistic(output, "Neighbor");
            Assert.InRange(used, fewest, most);
        }

        [Fact]
        public void CrossValidationScoresLeaveOneOutResiduals()
        {
            string csv = Observations.Write(folder), output = Path.Combine(folder, "obs_GWR_0.shp");
            FormInput input = new FormInput(csv, "GWR");
            // The text must equal the combo box's item exactly.
            input.Bandwidth.SelectedItem = "Cross Vailidation(CV)";
            GTWR_P p = Run(input, csv, output);

            CheckWeighted(csv, output, true);
            // Leave-one-out residuals drop each point's own pull on its fit, so their squared sum
            // exceeds the in-sample residual squares.
            Assert.True(Statistic(output, "Cross Vailidation(CV)") > Statistic(output, "ResidualSquares"));
            // the matrices of one bandwidth's fit are not kept for the next
            Assert.Empty((System.Collections.IList)typeof(GTWR_P).GetField("xtwix_inv_xtwi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(p));
        }

        [Fact]
        public void BandWidthParameterUsesTheGivenDistance()
        {
            string csv = Observations.Write(folder), output = Path.Combine(folder, "obs_GWR_0.shp");
            FormInput input = new FormInput(csv, "GWR");
            input.Bandwidth.SelectedItem = "Band Width Parameter";
            // MaxDisSpa gives the spatial distance used as the bandwidth, which is reported back
            // to six decimals.
            input.MaxDisSpa.Text = "2";
            Run(input, csv, output);

            CheckWeighted(csv, output, true);
            Assert.Equal(2, Statistic(output, "Bandwidth"), 6);
        }

        /// <summary>
        /// x, y and t are the guide's column indices, with -1 meaning none; a and b sit at 3 and 4
        /// and v at 5. The cases are a missing coordinate for GWR, a missing time for TWR, 3
        /// neighbours for two explanatory fields, time on column 3 that a already uses, x and y on
        /// one column, and a TWR without coordinates, which passes.
        /// </summary>
        [Theory]
        [InlineData("GWR", -1, 1, -1, "Fixed", 0, " Error - X or Y corrdinate is missing")]
        [InlineData("TWR", 0, 0, -1, "Fixed", 0, " Error - Timestamp is missing")]
        [InlineData("GTWR", 0, 1, 2, "Adaptive", 3, " Error - The number of neighbours should be more than the number of explanatory variable(s).")]
        [InlineData("GTWR", 0, 1, 3, "Fixed", 0, " Error - Variables have been selected repeatedly!")]
        [InlineData("GWR", 0, 0, -1, "Fixed", 0, " Error - Variables have been selected repeatedly!")]
        [InlineData("TWR", -1, -1, 2, "Fixed", 0, "")]
        public void FormatValidateMySelfNamesWhatIsWrong(string type, int x, int y, int t, string kernel, int neighbours, string error)
        {
            GTWR_Processing guide = new GTWR_Processing
            {
                regressiontype = type, xcoordinate = x, ycoordinate = y, timestamp = t, kerneltype = kernel, neighbour = neighbours,
                idp = new List<int> { 3, 4 }, dp = 5, outputpath = Path.Combine(folder, "out.shp")
            };
            Assert.Equal(error, guide.Format_ValidateMySelf());
        }

        /// <summary>Two observations 5 apart in space and 10 in time: their weight at the bandwidth of the farthest pair.</summary>
        [Theory]
        [InlineData("exp", 0.60653)]
        [InlineData("IDW", 0.5)]
        public void FixedGtwrKernelWeighsTheFarthestPairByItsDecline(string decline, double weight)
        {
            GTWR_P p = new GTWR_P { GuideParameters = new GTWR_Processing { regressiontype = "GTWR", kerneltype = "Fixed", distancedecline = decline } };
            // Rows are x, y, t: the two points lie 5 apart in space (a 3-4-5 triangle) and 10
            // apart in time.
            p.CreateDistanceMatrix(MathNet.Numerics.LinearAlgebra.Matrix<float>.Build.DenseOfArray(new float[,] { { 0, 0, 0 }, { 3, 4, 10 } }));

            // The expected exp weight 0.60653 equals e^-0.5 to five places, and IDW gives exactly
            // 0.5.
            Assert.Equal(weight, p.GetDecay(5, p.Spatial_Tempro_union(10), 0), 3);
        }

        [Fact]
        public void CreateValidateProcessNamesWhatIsMissingOrNotANumber()
        {
            string csv = Observations.Write(folder), output = Path.Combine(folder, "out.shp");
            FormInput input = new FormInput(csv, "GTWR");

            input.TemEffect.Text = "many";
            // A non-number in TemEffect fails first, with the general parameter message.
            Assert.Equal("One or more parameter(s) is invalidated.", input.Validate(csv, output));
            input.TemEffect.Text = "0";
            // Moving everything out of InUse leaves no explanatory field in use.
            input.Form.AddAll(input.InUse, input.Fields);
            Assert.Equal("You must select at least one explantory variable.", input.Validate(csv, output));
            input.Dependent.SelectedIndex = -1;
            // With neither a dependent nor an explanatory field, the dependent message is
            // returned, so that check comes first.
            Assert.Equal("You must select the dependent variable.", input.Validate(csv, output));
        }
    }
}
