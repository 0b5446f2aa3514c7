/*
 * The constructor stores the path of GTWR_Help.txt, beside the loaded assembly, in the static
 * COMMONMETHOD.helpfile. Each click reads that file again into a read-only monospace window, so
 * ReadAllLines throws if the file is missing. The button is enabled only while ArcMap.Application
 * is not null.
 */
using System.IO;
using System.Windows.Forms;

namespace GTWR_a
{
    /// <summary>
    /// The add-in's help button: shows the help document shipped beside GTWR_a.dll.
    /// </summary>
    public class ShowHelp : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        public ShowHelp()
        {
            global::GTWR.COMMONMETHOD.helpfile = Path.Combine(Path.GetDirectoryName(typeof(ShowHelp).Assembly.Location), "GTWR_Help.txt");
        }

        protected override void OnClick()
        {
            Form help = new Form { Text = "GTWR help", Width = 700, Height = 560 };
            help.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9), Lines = File.ReadAllLines(global::GTWR.COMMONMETHOD.helpfile) });
            help.Show();
        }

        protected override void OnUpdate()
        {
            Enabled = ArcMap.Application != null;
        }
    }
}
