using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CPMUtility.Tests
{
    /// <summary>
    /// Drives the main window as a user does: a bus file for the driver stand-in, the master bar,
    /// the tree and the buttons of the page shown.
    /// </summary>
    public sealed class Ui : IDisposable
    {
        public readonly CPMUtility Form = new CPMUtility();
        public readonly byte Slot;

        public Ui(byte slot, string bus, int card = 0)
        {
            string file = Path.Combine(Path.GetTempPath(), "cpm-bus-" + slot + ".txt");
            File.WriteAllText(file, bus);
            Environment.SetEnvironmentVariable("CPM_BUS", file);
            Slot = slot;
            Form.Show();
            Find<ComboBox>("Combo_Card").SelectedIndex = card;
            Find<ComboBox>("Combo_Slot").SelectedIndex = slot;
            Click("Btn_Init");
            Click("Btn_Scan");
        }

        public T Find<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        public void Click(string name)
        {
            Find<Button>(name).PerformClick();
            Pump(0);
        }

        public string Status
        {
            get { return Find<Label>("Lab_Status").Text; }
        }

        public TreeNode NodeEntry(byte node)
        {
            return Form.AllTree.Nodes.Find("Node_" + Slot + node.ToString("D3"), true).Single();
        }

        /// <summary>
        /// Selects a node's entry, or the child under it whose text is given (a path "RxPDO/205").
        /// </summary>
        public NodeArray Select(byte node, string path = null)
        {
            TreeNode entry = NodeEntry(node);
            if (path != null)
                foreach (string part in path.Split('/'))
                    entry = entry.Nodes.Cast<TreeNode>().Single(n => n.Text == part);
            Form.AllTree.SelectedNode = entry;
            Pump(0);
            return (NodeArray)entry.Tag;
        }

        public TabPage Shown
        {
            get { return Find<TabControl>("Tab_Page").TabPages.Cast<TabPage>().Single(); }
        }

        public byte[] Read(byte node, ushort index, byte sub)
        {
            byte[] data = new byte[64];
            uint length;
            Assert.Equal(0, Form.API.SDOReadData(node, index, sub, out length, data));
            return data.Take((int)length).ToArray();
        }

        /// <summary>
        /// Runs the window's message loop for a while, so its timers tick.
        /// </summary>
        public static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            } while (DateTime.Now < end);
        }

        /// <summary>
        /// Clicks a button that should refuse its input with a message box, closes the box and
        /// returns its text.
        /// </summary>
        public string Refused(Control root, string button)
        {
            string text = null;
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                if (box == null)
                    return;
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            closer.Start();
            ((Button)root.Controls.Find(button, true).Single()).PerformClick();
            closer.Stop();
            return text;
        }

        public void Dispose()
        {
            Find<ComboBox>("Combo_Slot").SelectedIndex = Slot;
            Click("Btn_Shutdown");
            Form.Dispose();
        }
    }
}
