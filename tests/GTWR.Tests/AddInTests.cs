/*
 * Drives the add-in through one shared ArcMapForm host: each test clicks toolbar buttons, fills
 * the GTWR dialog's controls as a user would, and checks the map, the files and the dialog
 * afterwards. The host and its map live for the whole class, so tests compare counts taken before
 * and after an action rather than absolute ones. Every test gets its own temporary folder, which
 * Dispose deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcMap;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using Xunit;

namespace GTWR.Tests
{
    /// <summary>The add-in as ArcMap's stand-in loads it from the tests' folder, once for all tests.</summary>
    public class AddInTests : IDisposable
    {
        /// <summary>
        /// Static, so the host is built and shown once and every test shares it, along with
        /// whatever layers and tables earlier tests added to its map.
        /// </summary>
        private static readonly ArcMapForm Host = Load();
        /// <summary>
        /// xUnit creates a new instance for each test, so each test writes into a fresh temporary
        /// folder.
        /// </summary>
        private readonly string folder = Observations.Folder();

        private static ArcMapForm Load()
        {
            ArcMapForm host = new ArcMapForm(AppDomain.CurrentDomain.BaseDirectory);
            host.Show();
            return host;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Read anew on each use, so it always follows the map the document currently has in focus.
        /// </summary>
        private static IMap Map { get { return ((IMxDocument)Host.Document).FocusMap; } }

        /// <summary>Clicks the add-in's GTWR button and returns the dialog that it opened.</summary>
        private static GTWR_Dialog OpenDialog()
        {
            // Single throws unless exactly one toolbar item carries the text GTWR.
            Host.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == "GTWR").PerformClick();
            // Last takes the newest dialog in case one from an earlier test is still open.
            return Application.OpenForms.OfType<GTWR_Dialog>().Last();
        }

        private static void Select(ListBox list, params string[] items)
        {
            // Clearing first leaves only the named items selected; a name not in the list gives
            // index -1, which SetSelected rejects with an exception.
            list.ClearSelected();
            foreach (string item in items)
                list.SetSelected(list.Items.IndexOf(item), true);
        }

        [Fact]
        public void HostLoadsTheAddInWhoseHookAnswersWithTheApplication()
        {
            Assert.Equal(new[] { "GTWR", "Help" }, Host.Toolbar.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.All(Host.Toolbar.Items.Cast<ToolStripItem>(), i => Assert.True(i.Enabled));
            // The static GTWR_a.ArcMap accessors must hand back this very host and its document.
            Assert.Same(Host, GTWR_a.ArcMap.Application);
            Assert.Same(Host, GTWR_a.ArcMap.ThisApplication);
            Assert.Same(Host.Document, GTWR_a.ArcMap.Document);
        }

        [Fact]
        public void HelpShowsTheDocumentThatTheAddInShips()
        {
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GTWR_Help.txt"), COMMONMETHOD.helpfile);
            Host.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == "Help").PerformClick();

            // The help window is found by its caption, and its first control is the text box
            // showing the file's lines.
            Form help = Application.OpenForms.Cast<Form>().Last(f => f.Text == "GTWR help");
            Assert.Equal(File.ReadAllLines(COMMONMETHOD.helpfile), ((TextBox)help.Controls[0]).Lines);
            Assert.Contains(((TextBox)help.Controls[0]).Lines, l => l.StartsWith("<output>_supplement.csv"));
            help.Close();
        }

        [Fact]
        public void DialogListsTheFieldsOfACsvFileAndOfAShapefileThatItAddsToTheMap()
        {
            string shp = Observations.WriteShapefile(folder), csv = Path.Combine(folder, "obs.csv");
            GTWR_Dialog dialog = OpenDialog();

            dialog.input.Text = csv;
            Assert.Equal(new[] { "x", "y", "t", "a", "b", "v" }, dialog.idp.Items.Cast<string>());
            Assert.Equal(dialog.idp.Items.Cast<string>(), dialog.dp.Items.Cast<string>());
            // The default output is the input's name, the regression type and _0, with .shp for
            // GWR and .csv for Globe-OLS.
            Assert.Equal(Path.Combine(folder, "obs_GTWR_0.shp"), dialog.output.Text);
            dialog.rt.SelectedItem = "Globe-OLS";
            Assert.Equal(Path.Combine(folder, "obs_Globe-OLS_0.csv"), dialog.output.Text);

            // Counted first because the shared map may already hold layers from other tests.
            int layers = Map.LayerCount;
            dialog.input.Text = shp;
            Assert.Equal(new[] { "FID", "Shape", "x", "y", "t", "a", "b", "v" }, dialog.idp.Items.Cast<string>());
            // Opening a shapefile appends one layer, named after the file, at the end of the layer
            // list.
            Assert.Equal(layers + 1, Map.LayerCount);
            Assert.Equal("pts", Map.get_Layer(layers).Name);
            dialog.Close();
        }

        [Fact]
        public void AddAndRemoveMoveTheFieldsBetweenTheLists()
        {
            GTWR_Dialog dialog = OpenDialog();
            dialog.input.Text = Observations.Write(folder);

            Select(dialog.idp, "a", "b");
            dialog.add.PerformClick();
            Assert.Equal(new[] { "a", "b" }, dialog.idpinuse.Items.Cast<string>());
            Assert.Equal(new[] { "x", "y", "t", "v" }, dialog.idp.Items.Cast<string>());
            Select(dialog.idpinuse, "a");
            dialog.remove.PerformClick();
            Assert.Equal(new[] { "b" }, dialog.idpinuse.Items.Cast<string>());
            dialog.addAll.PerformClick();
            Assert.Empty(dialog.idp.Items);
            Assert.Equal(6, dialog.idpinuse.Items.Count);
            dialog.removeAll.PerformClick();
            Assert.Empty(dialog.idpinuse.Items);
            Assert.Equal(6, dialog.idp.Items.Count);
            dialog.Close();
        }

        /// <summary>
        /// layer is the one map layer a run should add, or null when it adds none; tables are the
        /// standalone tables it should add, in order.
        /// </summary>
        [Theory]
        [InlineData("GWR", "obs_GWR_0", "obs_GWR_0_supplement.csv")]
        [InlineData("Globe-OLS", null, "obs_Globe-OLS_0.csv", "obs_Globe-OLS_0_supplement.csv")]
        public void RunAddsItsResultsToTheMap(string type, string layer, params string[] tables)
        {
            GTWR_Dialog dialog = OpenDialog();
            dialog.input.Text = Observations.Write(folder);
            dialog.dp.SelectedItem = "v";
            dialog.xc.SelectedItem = "x";
            dialog.yc.SelectedItem = "y";
            dialog.rt.SelectedItem = type;
            Select(dialog.idp, "a", "b");
            dialog.add.PerformClick();
            int layers = Map.LayerCount, tableCount = ((IStandaloneTableCollection)Map).StandaloneTableCount;

            dialog.run.PerformClick();
            GTWR_Thread first = dialog.thread;
            // A second click while the run is under way must not start another GTWR_Thread.
            dialog.run.PerformClick();
            Assert.Same(first, dialog.thread);
            Stopwatch wait = Stopwatch.StartNew();
            // Pumping the message loop lets the dialog's WinForms timer tick and notice that the
            // run has ended, with 60 seconds as the limit.
            while (dialog.timer.Enabled && wait.Elapsed.TotalSeconds < 60)
                Application.DoEvents();

            Assert.False(dialog.timer.Enabled);
            Assert.True(dialog.run.Enabled);
            // Once finished, the timer is off, run is enabled again, the addlayer flag is cleared
            // and progress reads 100.
            Assert.False(COMMONMETHOD.addlayer);
            Assert.Equal(100, dialog.progress.Value);
            Assert.Equal(layer == null ? new string[0] : new[] { layer }, Enumerable.Range(layers, Map.LayerCount - layers).Select(i => Map.get_Layer(i).Name));
            IStandaloneTableCollection added = (IStandaloneTableCollection)Map;
            Assert.Equal(tables, Enumerable.Range(tableCount, added.StandaloneTableCount - tableCount).Select(i => added.get_StandaloneTable(i).Name));
            dialog.Close();
        }
    }
}
