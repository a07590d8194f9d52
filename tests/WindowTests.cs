using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CPMUtility.Tests
{
    public class WindowTests
    {
        const string Bus = "node 5 CAN-2054C\nod 5 6200 1 03\nnode 9 CAN-2060C\n";

        [Fact]
        public void InitAndScanBuildTheTreeAndShutdownEmptiesIt()
        {
            using (Ui ui = new Ui(1, Bus))
            {
                TreeNode slot = ui.Form.AllTree.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("Slot 1", slot.Text);
                Assert.Equal(new[] { "Node 005 CAN-2054C", "Node 009 CAN-2060C" }, slot.Nodes.Cast<TreeNode>().Select(n => n.Text));
                TreeNode node = ui.NodeEntry(5);
                Assert.Equal("Node_1005", node.Name);
                Assert.Equal(new[] { "SYNC", "EMCY", "SDO", "RxPDO", "TxPDO", "CAN-2054C" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "205", "305", "405", "505" }, node.Nodes[3].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "185", "285", "385", "485" }, node.Nodes[4].Nodes.Cast<TreeNode>().Select(n => n.Text));
                NodeArray module = (NodeArray)node.Nodes[5].Tag;
                Assert.Equal(new byte[] { 1, 5, 6 }, new[] { module.SlotNo, module.NodeNo, module.CommNo });
                Assert.Equal((ushort)0x305, ((NodeArray)node.Nodes[3].Nodes[1].Tag).CobId);

                ui.Click("Btn_Init");
                Assert.Equal("Error 6", ui.Status);

                ui.Click("Btn_Shutdown");
                Assert.Empty(ui.Form.AllTree.Nodes);
                ui.Click("Btn_Init");
            }
        }

        [Fact]
        public void SelectingAModuleEntryShowsThatNodesPage()
        {
            using (Ui ui = new Ui(2, Bus))
            {
                NodeArray module = ui.Select(9, "CAN-2060C");
                Assert.Same(module.module, ui.Shown);
                Assert.IsType<CAN2060>(ui.Shown);
                Assert.Equal(9, ui.Form.API.NodeNo);
                ui.Select(5, "CAN-2054C");
                Assert.IsType<CAN2054>(ui.Shown);
                Assert.Equal(5, ui.Form.API.NodeNo);
                Assert.Equal("off", ui.Find<Button>("btn_DO1").Text);

                // Leaving a page whose input grid is filling must not break the tab control.
                ui.Click("Btn_SendCANMsg");
                Ui.Pump(1200);
                ui.Select(9, "CAN-2060C");
                Assert.IsType<CAN2060>(ui.Shown);
                ui.Select(5, "CAN-2054C");
                ui.Click("Btn_SendStopMsg");
            }
        }
    }
}
