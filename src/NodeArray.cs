/*
 * Per-node state for a CANopen utility: each NodeArray stands for one slot, node and communication
 * number, and the first constructor builds only the page matching that number (NMT, SYNC, EMCY,
 * SDO, or an Rx/Tx PDO list or parameter page) and positions its WinForms controls. The second
 * constructor handles communication 6 by choosing a TabPage module from a name string. The NMT
 * combo boxes and the SDO list get handlers that split the selected text and copy the pieces into
 * text boxes on the main form held in MForm. Both constructors set MForm first, so the handlers
 * and module constructors can use it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CPMUtility
{
    /// <summary>
    /// Defaults are guardtime 1000, lifefactor 3, heartbeat 1000 and consumer 3000; its controls
    /// are created here but placed only by the NodeArray constructor.
    /// </summary>
    public class NMTStruct
    {
        public byte nmtstate;
        public ushort guardtime = 1000;
        public ushort lifefactor = 3;
        public ushort heartbeat = 1000;
        public ushort consumer = 3000;
        public string protectstr = " None protect";

        public ListBox nmtevent = new ListBox();

        /// <summary>
        /// Both combos get the same location, and their text is split on '-' and ':' into index,
        /// subindex and length, so each entry needs at least three parts.
        /// </summary>
        public ComboBox rxmapcombo = new ComboBox();
        public ComboBox txmapcombo = new ComboBox();
    }

    public class SYNCStruct
    {
        public ushort syncid;
        public uint times;
        public ushort timer = 1000;
    }

    public class EMCYStruct
    {
        public ushort emcyid;

        public ListBox emcyevent = new ListBox();
    }

    /// <summary>
    /// Starts at index 0x1000, subindex 0, with a four-byte zero string as the data to write.
    /// </summary>
    public class SDOStruct
    {
        public byte subindex;
        public ushort index = 0x1000;
        public string writedata = "00 00 00 00";

        public ListBox sdolist = new ListBox();
    }

    /// <summary>
    /// One list shape serves both the Rx and Tx overview pages, used when the COB-ID is 0.
    /// </summary>
    public class PDOStruct
    {
        public ListBox pdolist = new ListBox();
    }

    /// <summary>
    /// Used when the COB-ID is nonzero: parameters top right, mapping below them, data along the
    /// bottom.
    /// </summary>
    public class PDOParaStruct
    {
        public ListBox pdoparalist = new ListBox();
        public ListBox pdomaplist = new ListBox();
        public ListBox pdodatalist = new ListBox();
    }

    /// <summary>
    /// At most one page field is filled per instance, chosen by CommNo and, for PDOs, CobId; the
    /// rest stay null.
    /// </summary>
    public class NodeArray
    {
        public byte SlotNo;
        public byte NodeNo;
        public byte CommNo;
        public ushort CobId;
        public NMTStruct NMTPage;
        public SYNCStruct SYNCPage;
        public EMCYStruct EMCYPage;
        public SDOStruct SDOPage;
        public PDOStruct RxPDOPage;
        public PDOStruct TxPDOPage;
        public PDOParaStruct RxPDOParaPage;
        public PDOParaStruct TxPDOParaPage;

        public TabPage module;
        
        /// <summary>
        /// Needed by the event handlers to fill the main form's text boxes and passed to each
        /// module constructor.
        /// </summary>
        private CPMUtility MForm; // Visual C# Issue: use properties by this class must add this line for define main windows form class

        public string name = "";

        /// <summary>
        /// CANopen communication object array constructor
        /// </summary>
        public NodeArray(CPMUtility main_form, byte slot, byte node, byte communication, ushort cobid)
        {
            MForm = main_form;

            SlotNo = slot;
            NodeNo = node;
            CommNo = communication;
            CobId = cobid;

            // NMT requires a nonzero node, so node 0 with communication 0 matches no branch and
            // builds no page.
            if ((node != 0) && (communication == 0)) // Create NMT communication object
            {
                NMTPage = new NMTStruct();

                NMTPage.nmtevent.Location = new Point(9, 215);
                NMTPage.nmtevent.Size = new Size(400, 114);

                NMTPage.rxmapcombo.Location = new Point(9, 114); ;
                NMTPage.rxmapcombo.Size = new Size(121, 23);
                NMTPage.txmapcombo.Location = new Point(9, 114); ;
                NMTPage.txmapcombo.Size = new Size(121, 23);

                // Handlers are attached only after NMTPage exists, because they read its combo
                // text.
                NMTPage.rxmapcombo.SelectedIndexChanged += new EventHandler(rxmapcombo_SelectedIndexChanged);
                NMTPage.txmapcombo.SelectedIndexChanged += new EventHandler(txmapcombo_SelectedIndexChanged);
            }

            else if (communication == 1) // Create SYNC communication object
            {
                SYNCPage = new SYNCStruct();
            }

            else if (communication == 2) // Create EMCY communication object
            {
                EMCYPage = new EMCYStruct();

                EMCYPage.emcyevent.Location = new Point(9, 56);
                EMCYPage.emcyevent.Size = new Size(400, 274);
            }

            else if (communication == 3) // Create SDO communication object
            {
                SDOPage = new SDOStruct();

                SDOPage.sdolist.SelectedIndexChanged += new EventHandler(sdolist_SelectedIndexChanged);
                SDOPage.sdolist.Location = new Point(9, 114);
                SDOPage.sdolist.Size = new Size(400, 210);
            }

            else if (communication == 4) // Create Rx-PDO communication object
            {
                // A COB-ID of 0 selects the list page; any other value selects the parameter page
                // with its three lists.
                if (cobid == 0)
                {
                    RxPDOPage = new PDOStruct();

                    RxPDOPage.pdolist.Location = new Point(9, 104);
                    RxPDOPage.pdolist.Size = new Size(400, 226);
                }
                else
                {
                    RxPDOParaPage = new PDOParaStruct();

                    RxPDOParaPage.pdodatalist.Location = new Point(9, 236);
                    RxPDOParaPage.pdodatalist.Size = new Size(400, 98);

                    RxPDOParaPage.pdomaplist.Location = new Point(260, 100);
                    RxPDOParaPage.pdomaplist.Size = new Size(149, 130);

                    RxPDOParaPage.pdoparalist.Location = new Point(260, 24);
                    RxPDOParaPage.pdoparalist.Size = new Size(149, 50);
                }
            }

            else if (communication == 5) // Create Tx-PDO communication object
            {
                // Same split as the Rx branch, filling the Tx fields instead.
                if (cobid == 0)
                {
                    TxPDOPage = new PDOStruct();

                    TxPDOPage.pdolist.Location = new Point(9, 104);
                    TxPDOPage.pdolist.Size = new Size(400, 226);
                }
                else
                {
                    TxPDOParaPage = new PDOParaStruct();

                    TxPDOParaPage.pdodatalist.Location = new Point(9, 236);
                    TxPDOParaPage.pdodatalist.Size = new Size(400, 98);

                    TxPDOParaPage.pdomaplist.Location = new Point(260, 100);
                    TxPDOParaPage.pdomaplist.Size = new Size(149, 130);

                    TxPDOParaPage.pdoparalist.Location = new Point(260, 24);
                    TxPDOParaPage.pdoparalist.Size = new Size(149, 50);
                }
            }
        }

        /// <summary>
        /// CANopen module array constructor
        /// </summary>
        public NodeArray(CPMUtility main_form, byte slot, byte node, byte communication, ushort cobid, string module_name)
        {
            MForm = main_form;

            SlotNo = slot;
            NodeNo = node;
            CommNo = communication;
            CobId = cobid;
            name = module_name;

            // Only communication 6 builds a module; other values leave module null while still
            // storing the name.
            if (communication == 6) // Create CANopen module
            {
                // Names are compared exactly and case-sensitively; any name not listed yields a
                // Not_support page, which is built without MForm.
                if (name == "CAN-2088C")
                {
                    module = new CAN2088(MForm);
                }
                else if (name == "CAN-2015C")
                {
                    module = new CAN2015(MForm);
                }
                else if (name == "CAN-2017C")
                {
                    module = new CAN2017(MForm);
                }
                else if (name == "CAN-2018C")
                {
                    module = new CAN2018(MForm);
                }
                else if (name == "CAN-2019C")
                {
                    module = new CAN2019(MForm);
                }
                else if (name == "CAN-2024C")
                {
                    module = new CAN2024(MForm);
                }
                else if (name == "CAN-2026C")
                {
                    module = new CAN2026(MForm);
                }
                else if (name == "CAN-2053C")
                {
                    module = new CAN2053(MForm);
                }
                else if (name == "CAN-2054C")
                {
                    module = new CAN2054(MForm);
                }
                else if (name == "CAN-2055C")
                {
                    module = new CAN2055(MForm);
                }
                else if (name == "CAN-2057C")
                {
                    module = new CAN2057(MForm);
                }
                else if (name == "CAN-2060C")
                {
                    module = new CAN2060(MForm);
                }
                else
                {
                    module = new Not_support();
                }
            }
        }

        private void rxmapcombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            char[] delimiter = { '-', ':' };
            string[] parameter;

            // For example "2000-01:08" splits into "2000", "01" and "08" for index, subindex and
            // length.
            parameter = NMTPage.rxmapcombo.Text.Split(delimiter);

            MForm.Text_RxIndex.Text = parameter[0];
            MForm.Text_RxSubindex.Text = parameter[1];
            MForm.Text_RxLength.Text = parameter[2];
        }

        private void txmapcombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            char[] delimiter = { '-', ':' };
            string[] parameter;

            // Same parsing as the Rx handler, writing into the Tx index, subindex and length
            // boxes.
            parameter = NMTPage.txmapcombo.Text.Split(delimiter);

            MForm.Text_TxIndex.Text = parameter[0];
            MForm.Text_TxSubindex.Text = parameter[1];
            MForm.Text_TxLength.Text = parameter[2];
        }

        private void sdolist_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, so nothing is parsed then.
            if (((ListBox)sender).SelectedIndex != -1)
            {
                char[] delimiter = { ' ', '-', ':' };

                string sdo_string = ((ListBox)sender).Text;
                // The space delimiter makes the first token the prefix before the first space,
                // which is why index and subindex are parts 1 and 2; "W 2000-01: 11 22" gives "W",
                // "2000", "01", then data tokens.
                string[] parameter = sdo_string.Split(delimiter);

                MForm.Text_Index.Text = parameter[1];
                MForm.Text_Subindex.Text = parameter[2];

                // Only entries whose text starts with "W" carry data to copy; other entries update
                // index and subindex alone.
                if (sdo_string.Substring(0, 1) == "W")
                {
                    // Splitting on ':' alone keeps the data with its spaces; part 1 is the text
                    // between the first and second colon, trimmed, so "W 2000-01: 11 22" yields
                    // "11 22".
                    string[] sdo_parameter = (sdo_string.Split(new char[] { ':' }));
                    MForm.Text_SDOData.Text = sdo_parameter[1].Trim();
                }
            }
        }
    }
}
