using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CPMUtility.Tests
{
    public class CommunicationPageTests
    {
        const string Bus = "node 5 CAN-2054C\nod 5 6000 1 05\nnode 9 CAN-2060C\nemcy 9 00 10 01 00 00 00 00 00\n";

        static string[] Items(ListBox list)
        {
            return list.Items.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        [Fact]
        public void NMTCommandsGuardingAndHeartbeat()
        {
            using (Ui ui = new Ui(3, Bus))
            {
                NodeArray na = ui.Select(5);
                Assert.Equal("State: Operational", ui.Find<Label>("Lab_NMTState").Text);
                ui.Find<ComboBox>("Combo_NMTCmd").SelectedIndex = 1;
                ui.Click("Btn_NMTSend");
                Assert.Equal("State: Stopped", ui.Find<Label>("Lab_NMTState").Text);

                ui.Click("Btn_Guarding");
                Assert.Equal(" Node guarding", na.NMTPage.protectstr);
                ui.Find<ComboBox>("Combo_NMTCmd").SelectedIndex = 3;
                ui.Click("Btn_NMTSend");
                Assert.Equal("State: Pre-operational", ui.Find<Label>("Lab_NMTState").Text);
                Ui.Pump(700);
                Assert.EndsWith(" Node guarding event", Items(na.NMTPage.nmtevent).Single());

                ui.Click("Btn_Heartbeat");
                Assert.Equal(" Heartbeat", na.NMTPage.protectstr);
                ui.Find<TextBox>("Text_Heartbeat").Text = "0";
                ui.Find<TextBox>("Text_Consumer").Text = "0";
                ui.Click("Btn_Heartbeat");
                Assert.Equal("Protection: None protect", ui.Find<Label>("Lab_Protect").Text);
            }
        }

        [Fact]
        public void EventsReachTheListsOfTheirOwnNode()
        {
            using (Ui ui = new Ui(4, Bus))
            {
                NodeArray five = ui.Select(5);
                ui.Click("Btn_Guarding");
                NodeArray nine = ui.Select(9);
                ui.Click("Btn_Heartbeat");
                ui.Find<ComboBox>("Combo_NMTCmd").SelectedIndex = 4;
                ui.Click("Btn_NMTSend");
                Ui.Pump(700);
                Assert.Empty(five.NMTPage.nmtevent.Items);
                Assert.EndsWith(" Heartbeat event", Items(nine.NMTPage.nmtevent).Single());

                Assert.Empty(ui.Select(5, "EMCY").EMCYPage.emcyevent.Items);
                NodeArray emcy = ui.Select(9, "EMCY");
                Assert.EndsWith(" 00 10 01 00 00 00 00 00", Items(emcy.EMCYPage.emcyevent).Single());
                Assert.Equal("89", ui.Find<TextBox>("Text_EMCYID").Text);
                ui.Click("Btn_EMCYRead");
                ui.Click("Btn_EMCYRead");
                Assert.Equal(new[] { " 00 10 01 00 00 00 00 00 (new)", " 00 10 01 00 00 00 00 00 (old)" }, Items(emcy.EMCYPage.emcyevent).Skip(1).Select(s => s.Substring(8)));
            }
        }

        [Fact]
        public void CyclicSYNCIsListedWithItsStartTimeAndRemovedWithTimerZero()
        {
            using (Ui ui = new Ui(5, Bus))
            {
                NodeArray na = ui.Select(5, "SYNC");
                Assert.Equal("80", ui.Find<TextBox>("Text_SYNCID").Text);
                ui.Find<TextBox>("Text_SYNCTimer").Text = "100";
                ui.Click("Btn_SYNCSend");
                ListBox list = ui.Find<ListBox>("List_SYNC");
                Assert.Equal("080  timer 100 ms  times 0  started " + ui.Form.API.SYNCDate[5, 0], Items(list).Single());
                Assert.Equal(8, ui.Form.API.SYNCDate[5, 0].Length);
                Assert.Equal((ushort)100, na.SYNCPage.timer);

                ui.Find<TextBox>("Text_SYNCTimer").Text = "0";
                ui.Click("Btn_SYNCSend");
                Assert.Empty(list.Items);
            }
        }

        [Fact]
        public void SDOWriteThenReadAreListedAndAnEntryFillsTheBoxes()
        {
            using (Ui ui = new Ui(6, Bus))
            {
                NodeArray na = ui.Select(5, "SDO");
                Assert.Equal("1000", ui.Form.Text_Index.Text);
                ui.Form.Text_Index.Text = "6200";
                ui.Form.Text_Subindex.Text = "01";
                ui.Form.Text_SDOData.Text = "05";
                ui.Click("Btn_SDOWrite");
                ui.Click("Btn_SDORead");
                ui.Form.Text_Index.Text = "2000";
                ui.Form.Text_Subindex.Text = "0";
                ui.Click("Btn_SDORead");
                Assert.Equal(new[] { "W 6200-01: 05", "R 6200-01: 05", "R 2000-00: Error 25" }, Items(na.SDOPage.sdolist));
                Assert.Equal("Error 25", ui.Status);

                na.SDOPage.sdolist.SelectedIndex = 0;
                Assert.Equal(new[] { "6200", "01", "05" }, new[] { ui.Form.Text_Index.Text, ui.Form.Text_Subindex.Text, ui.Form.Text_SDOData.Text });

                ui.Form.Text_SDOData.Text = "0G";
                Assert.Contains("hex bytes", ui.Refused(ui.Form, "Btn_SDOWrite"));
                Assert.Equal(3, na.SDOPage.sdolist.Items.Count);
                Assert.Equal(new byte[] { 5 }, ui.Read(5, 0x6200, 1));
            }
        }

        [Fact]
        public void PDOListInstallsAndRemovesAPDO()
        {
            using (Ui ui = new Ui(7, Bus))
            {
                NodeArray na = ui.Select(5, "RxPDO");
                ListBox list = na.RxPDOPage.pdolist;
                Assert.Equal(new[] { "205  PDO 1  type 255  timer 0  entries 8", "305  PDO 2  type 255  timer 0  entries 4", "405  PDO 3  type 255  timer 0  entries 4", "505  PDO 4  type 255  timer 0  entries 4" }, Items(list));

                ui.Find<TextBox>("Text_PDOCobid").Text = "225";
                ui.Find<TextBox>("Text_PDONo").Text = "5";
                ui.Click("Btn_PDOInstall");
                Assert.Equal("225  PDO 5  type 255  timer 0  entries 0", Items(list).Last());
                Assert.Equal("225", ui.NodeEntry(5).Nodes[3].Nodes[4].Text);

                list.SelectedIndex = 1;
                ui.Click("Btn_PDORemove");
                Assert.Equal(new[] { "205", "405", "505", "225" }, ui.NodeEntry(5).Nodes[3].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(4, list.Items.Count);
            }
        }

        [Fact]
        public void OnePDOMapsEntriesWritesAndReads()
        {
            using (Ui ui = new Ui(0, Bus, card: 1))
            {
                NodeArray rx = ui.Select(5, "RxPDO/305");
                PDOParaStruct para = rx.RxPDOParaPage;
                Assert.Equal(new[] { "6411-01:16", "6411-02:16", "6411-03:16", "6411-04:16" }, Items(para.pdomaplist));
                para.pdomaplist.SelectedIndex = 2;
                ui.Click("Btn_RxRemoveEntry");
                Assert.Equal(2, para.pdomaplist.Items.Count);

                ComboBox combo = ui.Form.AllTree.Nodes.Find("Node_0005", true).Select(n => ((NodeArray)n.Tag).NMTPage.rxmapcombo).Single();
                Assert.Same(ui.Shown, combo.Parent);
                Assert.Contains("6200-08:08", Items(combo.Items));
                combo.SelectedItem = "6411-05:16";
                Assert.Equal(new[] { "6411", "05", "16" }, new[] { ui.Form.Text_RxIndex.Text, ui.Form.Text_RxSubindex.Text, ui.Form.Text_RxLength.Text });
                ui.Click("Btn_RxAddEntry");
                Assert.Equal("6411-05:16", Items(para.pdomaplist).Last());

                ui.Find<TextBox>("Text_RxData").Text = "34 12";
                ui.Click("Btn_RxWrite");
                Assert.EndsWith(" Write 34 12", Items(para.pdodatalist).Single());
                Assert.Equal(new byte[] { 0x34, 0x12 }, ui.Read(5, 0x6411, 1));

                NodeArray tx = ui.Select(5, "TxPDO/185");
                ui.Find<TextBox>("Text_TxTimer").Text = "100";
                ui.Click("Btn_TxTimer");
                Assert.Contains("Event timer 100", Items(tx.TxPDOParaPage.pdoparalist));
                Ui.Pump(250);
                ui.Click("Btn_TxRead");
                Assert.EndsWith(" Read 05 00 00 00 00 00 00 00 (new)", Items(tx.TxPDOParaPage.pdodatalist).Single());
            }
        }

        static string[] Items(ComboBox.ObjectCollection items)
        {
            return items.Cast<object>().Select(o => o.ToString()).ToArray();
        }
    }
}
