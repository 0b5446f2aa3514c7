/*
 * Lays out a fixed-size form for one regression run and connects it to a single GTWR_Form, gform.
 * Once the input box names an existing file, gform gets the path and the field lists. Clicking Run
 * passes every setting to gform.Create_Validate_Process. If it returns an empty message, a
 * GTWR_Thread starts on gform.gpro, Run is disabled and a 200 ms timer polls it. Each tick copies
 * the static COMMONMETHOD.processingbar into the progress bar until the thread ends. Then Run is
 * enabled again and, if COMMONMETHOD.addlayer is set, the files named in COMMONMETHOD.shpfilename
 * and csvname are added to the active view.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using GTWR_a;

namespace GTWR
{
    /// <summary>
    /// The GTWR dialog: the input and output files, the variables and the options of a run. Run starts a
    /// GTWR_Thread; when it has ended, its results are added to the focus map.
    /// </summary>
    public class GTWR_Dialog : Form
    {
        internal readonly GTWR_Form gform = new GTWR_Form();
        internal readonly TextBox input = new TextBox(), output = new TextBox();
        /// <summary>
        /// DropDownList lets the user pick only items that gform puts into these boxes, never type
        /// a value.
        /// </summary>
        internal readonly ComboBox dp = Choice(), xc = Choice(), yc = Choice(), timestamp = Choice();
        internal readonly ComboBox kt = Choice(), bm = Choice(), rt = Choice(), disdecline = Choice();
        internal readonly ListBox idp = Fields(), idpinuse = Fields();
        /// <summary>
        /// These boxes start at "0", and their text reaches Create_Validate_Process without being
        /// parsed here.
        /// </summary>
        internal readonly TextBox MaxDisSpa = Number(), MaxDisTem = Number(), MaxNeighbour = Number(), TemEffect = Number();
        internal readonly Button add = new Button { Text = ">" }, addAll = new Button { Text = ">>" }, remove = new Button { Text = "<" }, removeAll = new Button { Text = "<<" };
        internal readonly Button run = new Button { Text = "Run" }, cancel = new Button { Text = "Cancel" };
        internal readonly ProgressBar progress = new ProgressBar();
        /// <summary>
        /// This is a Windows Forms timer, so Tick runs on the UI thread and Follow can touch
        /// controls directly.
        /// </summary>
        internal readonly Timer timer = new Timer { Interval = 200 };
        internal GTWR_Thread thread;

        public GTWR_Dialog()
        {
            // COMMONMETHOD.IMP is static, so the dialog opened last sets it for every open dialog.
            COMMONMETHOD.IMP = ArcMap.Document.FocusMap;
            Text = "Geographically and Temporally Weighted Regression";
            ClientSize = new Size(640, 560);
            Place(input, "Input file (csv, txt or shp)", 10, 10, 570);
            Place(output, "Output file", 10, 60, 570);
            Browse(input, new OpenFileDialog { Filter = "Observations (*.csv;*.txt;*.shp)|*.csv;*.txt;*.shp" }, 10);
            Browse(output, new SaveFileDialog { Filter = "Shapefile (*.shp)|*.shp|CSV file (*.csv)|*.csv" }, 60);
            Place(dp, "Dependent variable", 10, 110, 200);
            Place(rt, "Regression type", 220, 110, 200);
            Place(idp, "Fields", 10, 160, 250);
            Place(idpinuse, "Explanatory variables", 330, 160, 250);
            Place(add, "", 270, 160, 50);
            Place(addAll, "", 270, 195, 50);
            Place(remove, "", 270, 230, 50);
            Place(removeAll, "", 270, 265, 50);
            Place(xc, "X coordinate", 10, 330, 200);
            Place(yc, "Y coordinate", 220, 330, 200);
            Place(timestamp, "Timestamp", 430, 330, 200);
            Place(kt, "Kernel type", 10, 380, 200);
            Place(bm, "Bandwidth method", 220, 380, 200);
            Place(disdecline, "Distance decline", 430, 380, 200);
            Place(MaxDisSpa, "Max spatial distance", 10, 430, 145);
            Place(MaxDisTem, "Max temporal distance", 165, 430, 145);
            Place(MaxNeighbour, "Neighbours", 320, 430, 145);
            Place(TemEffect, "Temporal effect", 475, 430, 145);
            Place(progress, "", 10, 500, 400);
            Place(run, "", 420, 500, 100);
            Place(cancel, "", 530, 500, 100);

            gform.Initialize(kt, bm, rt, disdecline);
            input.TextChanged += (s, e) =>
            {
                // TextChanged fires on every keystroke, and a Browse result also triggers it, so a
                // partly typed path that names no file does nothing.
                if (File.Exists(input.Text))
                {
                    // GTWR_pre gets the path before Initalize2 receives the lists, and this order
                    // is kept on every change of the path.
                    gform.GTWR_pre(input.Text);
                    gform.Initalize2(dp, idp, xc, yc, timestamp, idpinuse);
                    // ProposeOutput overwrites the output box whenever the input or the regression
                    // type changes, so an output path typed before that is replaced.
                    ProposeOutput();
                }
            };
            rt.SelectedIndexChanged += (s, e) => ProposeOutput();
            add.Click += (s, e) => gform.Add(idp, idpinuse);
            addAll.Click += (s, e) => gform.AddAll(idp, idpinuse);
            // Remove reuses Add and AddAll with the two lists swapped.
            remove.Click += (s, e) => gform.Add(idpinuse, idp);
            removeAll.Click += (s, e) => gform.AddAll(idpinuse, idp);
            run.Click += (s, e) => Run();
            // thread is null until the first Run, so Cancel does nothing before then.
            cancel.Click += (s, e) => thread?.cancel();
            timer.Tick += (s, e) => Follow();
        }

        private static ComboBox Choice()
        {
            return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        }

        private static ListBox Fields()
        {
            return new ListBox { SelectionMode = SelectionMode.MultiExtended, Height = 140 };
        }

        private static TextBox Number()
        {
            return new TextBox { Text = "0" };
        }

        /// <summary>
        /// A non-empty caption gets a label at (x, y) and moves the control 20 px down. For
        /// example, input is placed at y 10, so its label sits at 10 and the box at 30.
        /// </summary>
        private void Place(Control control, string caption, int x, int y, int width)
        {
            if (caption != "")
            {
                Controls.Add(new Label { Text = caption, Left = x, Top = y, Width = width });
                y += 20;
            }
            control.Left = x;
            control.Top = y;
            control.Width = width;
            Controls.Add(control);
        }

        private void Browse(TextBox path, FileDialog dialog, int y)
        {
            // With y 10, the button's top is 29, level with the box placed 20 px under its
            // caption. At x 590 it lies right of the 570-wide boxes, which end at 580.
            Button browse = new Button { Text = "...", Left = 590, Top = y + 19, Width = 40 };
            browse.Click += (s, e) =>
            {
                dialog.FileName = path.Text;
                // The dialog opens on the current path, and choosing Cancel leaves the box
                // unchanged.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    path.Text = dialog.FileName;
            };
            Controls.Add(browse);
        }

        private void ProposeOutput()
        {
            if (File.Exists(input.Text))
                output.Text = COMMONMETHOD.OutputResultFileNameWithInputFileName(input.Text, rt.Text);
        }

        private void Run()
        {
            string message = gform.Create_Validate_Process(input.Text, output.Text, dp, idpinuse, xc, yc, timestamp, kt, bm, rt, disdecline, MaxDisTem, MaxDisSpa, MaxNeighbour, TemEffect);
            // Only an empty message lets the run start.
            if (message != "")
            {
                MessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // A new thread is created on each run. Run stays disabled until Follow sees the thread
            // end, so this dialog starts only one run at a time.
            thread = new GTWR_Thread(gform.gpro);
            thread.start();
            run.Enabled = false;
            timer.Start();
        }

        /// <summary>Follows the run; when its thread has ended, adds what it wrote to the map.</summary>
        private void Follow()
        {
            // ProgressBar.Value throws if the value lies outside Minimum..Maximum, which is 0..100
            // here by default.
            progress.Value = COMMONMETHOD.processingbar;
            if (thread._thread.IsAlive)
                return;
            timer.Stop();
            run.Enabled = true;
            // The timer has already stopped, so this point is reached once per run. Clearing the
            // flag keeps a later run from adding these files again unless the flag is set anew.
            if (!COMMONMETHOD.addlayer)
                return;
            IActiveView activeView = ArcMap.Document.ActiveView;
            // The comparison is ordinal, so an extension such as ".SHP" goes to AddCsvfile.
            if (Path.GetExtension(COMMONMETHOD.shpfilename) == ".shp")
                ArcengineRelated.AddShapefile(activeView, COMMONMETHOD.shpfilename);
            else
                ArcengineRelated.AddCsvfile(activeView, COMMONMETHOD.shpfilename);
            // csvname is added whichever branch ran above.
            ArcengineRelated.AddCsvfile(activeView, COMMONMETHOD.csvname);
            COMMONMETHOD.addlayer = false;
        }
    }
}
