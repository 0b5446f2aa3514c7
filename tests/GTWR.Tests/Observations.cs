/*
 * Builds the data the other tests read: a unique temporary folder, a CSV of 100 observations whose
 * dependent value follows known coefficients, the same rows as a point shapefile, and a column
 * reader. FormInput fills GTWR_Form's controls in the order the dialog does, so regression tests
 * can validate and run without opening the dialog. The assembly attribute turns off parallel
 * tests, since state such as COMMONMETHOD's fields is static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NetTopologySuite.Features;
using NetTopologySuite.IO.Esri;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GTWR.Tests
{
    /// <summary>
    /// A CSV of 100 observations on a 10 x 10 grid: x, y, t, a, b, v with
    /// v = 3 + (1 + 0.2 x) a + (2 + 0.3 t) b, a and b each spanning 0..1 (so that standardization keeps them).
    /// With constant = true, v = 3 + 2 a - 1.5 b.
    /// </summary>
    internal static class Observations
    {
        public static string Folder()
        {
            // The N format gives 32 hex digits without dashes, so each call gets a new folder.
            string folder = Path.Combine(Path.GetTempPath(), "gtwr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Write(string folder, bool constant = false)
        {
            // Always named obs.csv, from which default output names such as obs_GWR_0 derive.
            string path = Path.Combine(folder, "obs.csv");
            // x runs outer and y inner, so row i holds x = i / 10 and y = i % 10; for x = 1, y =
            // 2: t = 17 % 10 = 7, a = 13 % 11 / 10 = 0.2, b = 13 % 13 / 12 = 0, v = 3 + 1.2 * 0.2
            // = 3.24.
            var lines = new[] { "x,y,t,a,b,v" }.Concat(
                from x in Enumerable.Range(0, 10)
                from y in Enumerable.Range(0, 10)
                let t = (x * 3 + y * 7) % 10
                let a = ((x * 7 + y * 3) % 11) / 10.0
                let b = ((x * 3 + y * 5) % 13) / 12.0
                let v = constant ? 3 + 2 * a - 1.5 * b : 3 + (1 + 0.2 * x) * a + (2 + 0.3 * t) * b
                select string.Join(",", x, y, t, a, b, v));
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>The same observations as a point shapefile pts.shp, at x, y, with the CSV's columns as fields.</summary>
        public static string WriteShapefile(string folder)
        {
            // Writing the CSV first leaves obs.csv beside the shapefile, and tests read it as
            // well.
            string csv = Write(folder), path = Path.Combine(folder, "pts.shp");
            string[] names = File.ReadAllLines(csv)[0].Split(',');
            double[][] columns = names.Select(n => Column(csv, n)).ToArray();
            // The header order puts x in columns[0] and y in columns[1], so each point sits at its
            // observation's x and y.
            Shapefile.WriteAllFeatures(columns[0].Select((x, i) => new Feature(new NetTopologySuite.Geometries.Point(x, columns[1][i]),
                new AttributesTable(names.Select((n, k) => new KeyValuePair<string, object>(n, columns[k][i]))))), path);
            return path;
        }

        public static double[] Column(string csv, string name)
        {
            string[] lines = File.ReadAllLines(csv);
            // A name missing from the header gives index -1, and the indexer then throws.
            int index = Array.IndexOf(lines[0].Split(','), name);
            return lines.Skip(1).Select(l => double.Parse(l.Split(',')[index])).ToArray();
        }
    }

    /// <summary>The controls of the GTWR dialog that GTWR_Form reads, filled from an input file as the dialog fills them.</summary>
    internal class FormInput
    {
        public readonly GTWR_Form Form = new GTWR_Form();
        public readonly ComboBox Dependent = new ComboBox(), X = new ComboBox(), Y = new ComboBox(), Time = new ComboBox();
        public readonly ComboBox Kernel = new ComboBox(), Bandwidth = new ComboBox(), Type = new ComboBox(), Decline = new ComboBox();
        public readonly ListBox Fields = new ListBox { SelectionMode = SelectionMode.MultiExtended }, InUse = new ListBox { SelectionMode = SelectionMode.MultiExtended };
        public readonly TextBox MaxDisTem = new TextBox { Text = "0" }, MaxDisSpa = new TextBox { Text = "0" }, MaxNeighbour = new TextBox { Text = "0" }, TemEffect = new TextBox { Text = "0" };

        public FormInput(string input, string type)
        {
            // GTWR_pre must read the input before Initalize2 can fill the field lists from it.
            Form.GTWR_pre(input);
            Form.Initalize2(Dependent, Fields, X, Y, Time, InUse);
            Form.Initialize(Kernel, Bandwidth, Type, Decline);
            Dependent.SelectedItem = "v";
            X.SelectedItem = "x";
            Y.SelectedItem = "y";
            Time.SelectedItem = "t";
            Type.SelectedItem = type;
            Fields.SetSelected(Fields.Items.IndexOf("a"), true);
            Fields.SetSelected(Fields.Items.IndexOf("b"), true);
            // Add moves a and b into InUse, which become the explanatory fields of every run.
            Form.Add(Fields, InUse);
        }

        public string Validate(string input, string output)
        {
            return Form.Create_Validate_Process(input, output, Dependent, InUse, X, Y, Time, Kernel, Bandwidth, Type, Decline, MaxDisTem, MaxDisSpa, MaxNeighbour, TemEffect);
        }
    }
}
