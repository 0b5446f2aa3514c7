// Stand-in for ArcMap, the program that loads this add-in. It creates the application, its document and
// focus map (of the ArcObjects stand-in), loads the add-in as its Config.esriaddinx declares it (the
// [StartupObject] class is initialized with the application as hook, and each <Button> becomes a toolbar
// button whose click calls OnClick), and lists the map's layers and tables instead of drawing them.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;

namespace ArcMap
{
    public class ArcMapForm : Form, IApplication, IMxApplication
    {
        private static readonly XNamespace AddIns = "http://schemas.esri.com/Desktop/AddIns";
        public readonly ToolStrip Toolbar = new ToolStrip();
        public readonly ListBox Contents = new ListBox { Dock = DockStyle.Fill };
        private readonly Timer timer = new Timer { Interval = 500 };

        public object Document { get; } = new MxDocumentClass();

        /// <param name="addInFolder">The folder that holds Config.esriaddinx and the add-in's library.</param>
        public ArcMapForm(string addInFolder)
        {
            Text = "ArcMap";
            Width = 480;
            Controls.Add(Contents);
            Controls.Add(Toolbar);
            XElement addIn = XDocument.Load(Path.Combine(addInFolder, "Config.esriaddinx")).Descendants(AddIns + "AddIn").Single();
            Assembly library = Assembly.LoadFrom(Path.Combine(addInFolder, (string)addIn.Attribute("library")));
            AddInEntryPoint startup = (AddInEntryPoint)Activator.CreateInstance(library.GetTypes().Single(t => t.IsDefined(typeof(StartupObjectAttribute), false)));
            Call(startup, typeof(AddInEntryPoint), "Initialize", this);
            FormClosed += (s, e) => Call(startup, typeof(AddInEntryPoint), "Shutdown");
            foreach (XElement element in addIn.Descendants(AddIns + "Button"))
            {
                Type type = library.GetType((string)addIn.Attribute("namespace") + "." + (string)element.Attribute("class"), true);
                ESRI.ArcGIS.Desktop.AddIns.Button button = (ESRI.ArcGIS.Desktop.AddIns.Button)Activator.CreateInstance(type);
                ToolStripButton item = new ToolStripButton((string)element.Attribute("caption")) { Tag = button, ToolTipText = (string)element.Attribute("tip") };
                item.Click += (s, e) => Call(button, typeof(ESRI.ArcGIS.Desktop.AddIns.Button), "OnClick");
                Toolbar.Items.Add(item);
            }
            timer.Tick += (s, e) => UpdateView();
            timer.Start();
            UpdateView();
        }

        /// <summary>Asks each button whether it is enabled, and lists the focus map's layers and tables.</summary>
        public void UpdateView()
        {
            foreach (ToolStripItem item in Toolbar.Items)
            {
                Call(item.Tag, typeof(ESRI.ArcGIS.Desktop.AddIns.Button), "OnUpdate");
                item.Enabled = (bool)Call(item.Tag, typeof(ESRI.ArcGIS.Desktop.AddIns.Button), "get_Enabled");
            }
            IMap map = ((IMxDocument)Document).FocusMap;
            IStandaloneTableCollection tables = (IStandaloneTableCollection)map;
            string[] contents = Enumerable.Range(0, map.LayerCount).Select(i => "Layer: " + map.get_Layer(i).Name)
                .Concat(Enumerable.Range(0, tables.StandaloneTableCount).Select(i => tables.get_StandaloneTable(i))
                    .Select(t => "Table: " + t.Name + " (" + t.Table.RowCount(null) + " rows)")).ToArray();
            if (!contents.SequenceEqual(Contents.Items.Cast<string>()))
            {
                Contents.Items.Clear();
                Contents.Items.AddRange(contents);
            }
        }

        /// <summary>Calls a protected member of the add-in framework, as ArcMap does.</summary>
        private static object Call(object target, Type declaring, string method, params object[] arguments)
        {
            return declaring.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
        }

        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new ArcMapForm(args[0]));
        }
    }
}
