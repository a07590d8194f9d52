/*
 * Drives a CAN master card through APIClass and shows each scanned node as a tree of entries, each
 * tagged with a NodeArray whose CommNo picks its page: 0 NMT, 1 SYNC, 2 EMCY, 3 SDO, 4 RxPDO, 5
 * TxPDO, 6 module. Init opens the chosen slot and adds its slot entry, Scan adds node entries
 * under it, and Shutdown closes the slot and removes that entry with everything beneath it.
 * Selecting an entry copies its slot and node into API, loads the entry's stored values into the
 * shared input boxes, and hands ShowPage the single page to show plus the entry's own list boxes.
 * Handlers parse input with ReadBox or ReadHexBytes, store the values back into the selected
 * NodeArray, call API and report through Check. A 500 ms timer drains NMT and EMCY events into the
 * matching node's lists.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace CPMUtility
{
    /// <summary>
    /// Main window: the master bar drives the card, AllTree holds a NodeArray on every entry, and
    /// the right-hand TabControl shows the page of the selected entry.
    /// </summary>
    public class CPMUtility : Form
    {
        /// <summary>
        /// One driver object for the whole program; module pages reach it as MForm.API, and its
        /// SlotNo and NodeNo decide which slot and node later calls that take no node argument, and
        /// module pages, work on.
        /// </summary>
        public APIClass API = new APIClass();
        public TreeView AllTree;
        public TextBox Text_Index;
        public TextBox Text_Subindex;
        public TextBox Text_SDOData;
        public TextBox Text_RxIndex;
        public TextBox Text_RxSubindex;
        public TextBox Text_RxLength;
        public TextBox Text_TxIndex;
        public TextBox Text_TxSubindex;
        public TextBox Text_TxLength;

        private MenuStrip menuStrip1;
        private ToolStripMenuItem Menu_Help;
        private ToolStripMenuItem Menu_About;
        private Panel Panel_Master;
        private ComboBox Combo_Card;
        private ComboBox Combo_Slot;
        private TextBox Text_MasterNode;
        private ComboBox Combo_Baud;
        private Button Btn_Init;
        private Button Btn_Scan;
        private Button Btn_Shutdown;
        private Label Lab_Status;
        private TabControl Tab_Page;
        private Timer Timer_Event;

        private TabPage Page_NMT;
        private ComboBox Combo_NMTCmd;
        private Button Btn_NMTSend;
        private Label Lab_NMTState;
        private TextBox Text_GuardTime;
        private TextBox Text_LifeFactor;
        private Button Btn_Guarding;
        private TextBox Text_Heartbeat;
        private TextBox Text_Consumer;
        private Button Btn_Heartbeat;
        private Label Lab_Protect;

        private TabPage Page_SYNC;
        private TextBox Text_SYNCID;
        private TextBox Text_SYNCTimer;
        private TextBox Text_SYNCTimes;
        private Button Btn_SYNCSend;
        private Button Btn_SYNCChange;
        private ListBox List_SYNC;

        private TabPage Page_EMCY;
        private TextBox Text_EMCYID;
        private Button Btn_EMCYChange;
        private Button Btn_EMCYRead;

        private TabPage Page_SDO;
        private Button Btn_SDORead;
        private Button Btn_SDOWrite;

        private TabPage Page_PDOList;
        private TextBox Text_PDOCobid;
        private TextBox Text_PDONo;
        private Button Btn_PDOInstall;
        private Button Btn_PDORemove;

        private TabPage Page_RxPDO;
        private Button Btn_RxAddEntry;
        private Button Btn_RxRemoveEntry;
        private TextBox Text_RxOffset;
        private TextBox Text_RxData;
        private Button Btn_RxWrite;

        private TabPage Page_TxPDO;
        private Button Btn_TxAddEntry;
        private Button Btn_TxRemoveEntry;
        private TextBox Text_TxType;
        private Button Btn_TxType;
        private TextBox Text_TxTimer;
        private Button Btn_TxTimer;
        private Button Btn_TxRead;
        private Button Btn_TxRemote;

        /// <summary>
        /// The selected entry's list boxes, placed on its page while it is shown.
        /// </summary>
        private Control[] placed = new Control[0];

        /// <summary>
        /// Builds all controls; no card is opened until Init is clicked.
        /// </summary>
        public CPMUtility()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for dialogs and other
        /// COM-based parts.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new CPMUtility());
        }

        /// <summary>
        /// Builds the master bar, the tree on the left and Tab_Page on the right. The page builders
        /// only create the NMT, SYNC, EMCY, SDO and PDO pages; none is added to Tab_Page here, and
        /// ShowPage adds one when an entry is selected. Combo_Baud starts at index 3 ("125K"), and
        /// Btn_Init_Click passes that index straight to InitMaster as the baud code. The event
        /// timer starts enabled, so polling begins before any card is initialised.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new MenuStrip();
            this.Menu_Help = new ToolStripMenuItem();
            this.Menu_About = new ToolStripMenuItem();
            this.Panel_Master = new Panel();
            this.Combo_Card = new ComboBox();
            this.Combo_Slot = new ComboBox();
            this.Text_MasterNode = new TextBox();
            this.Combo_Baud = new ComboBox();
            this.Btn_Init = new Button();
            this.Btn_Scan = new Button();
            this.Btn_Shutdown = new Button();
            this.Lab_Status = new Label();
            this.AllTree = new TreeView();
            this.Tab_Page = new TabControl();
            this.Timer_Event = new Timer();
            this.menuStrip1.SuspendLayout();
            this.Panel_Master.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.Menu_Help.Name = "Menu_Help";
            this.Menu_Help.Text = "Help";
            this.Menu_Help.DropDownItems.Add(this.Menu_About);
            this.Menu_About.Name = "Menu_About";
            this.Menu_About.Text = "About";
            this.Menu_About.Click += new EventHandler(this.Menu_About_Click);
            this.menuStrip1.Items.Add(this.Menu_Help);
            this.menuStrip1.Name = "menuStrip1";
            // 
            // Panel_Master
            // 
            this.Panel_Master.Location = new Point(0, 26);
            this.Panel_Master.Name = "Panel_Master";
            this.Panel_Master.Size = new Size(700, 52);
            Put(this.Panel_Master, new Label(), "Lab_Card", "Card", 5, 2, 60, 15);
            Put(this.Panel_Master, this.Combo_Card, "Combo_Card", "", 5, 18, 70, 21);
            this.Combo_Card.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Combo_Card.Items.AddRange(new object[] { "I8123W", "I87123" });
            this.Combo_Card.SelectedIndex = 0;
            Put(this.Panel_Master, new Label(), "Lab_Slot", "Slot", 85, 2, 40, 15);
            Put(this.Panel_Master, this.Combo_Slot, "Combo_Slot", "", 85, 18, 40, 21);
            this.Combo_Slot.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Combo_Slot.Items.AddRange(new object[] { "0", "1", "2", "3", "4", "5", "6", "7" });
            this.Combo_Slot.SelectedIndex = 0;
            Put(this.Panel_Master, new Label(), "Lab_MasterNode", "Node", 135, 2, 40, 15);
            Put(this.Panel_Master, this.Text_MasterNode, "Text_MasterNode", "1", 135, 18, 40, 21);
            Put(this.Panel_Master, new Label(), "Lab_Baud", "Baud", 185, 2, 60, 15);
            Put(this.Panel_Master, this.Combo_Baud, "Combo_Baud", "", 185, 18, 70, 21);
            this.Combo_Baud.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Combo_Baud.Items.AddRange(new object[] { "10K", "20K", "50K", "125K", "250K", "500K", "800K", "1M" });
            this.Combo_Baud.SelectedIndex = 3;
            Put(this.Panel_Master, this.Btn_Init, "Btn_Init", "Init", 265, 17, 70, 23);
            this.Btn_Init.Click += new EventHandler(this.Btn_Init_Click);
            Put(this.Panel_Master, this.Btn_Scan, "Btn_Scan", "Scan", 340, 17, 70, 23);
            this.Btn_Scan.Click += new EventHandler(this.Btn_Scan_Click);
            Put(this.Panel_Master, this.Btn_Shutdown, "Btn_Shutdown", "Shutdown", 415, 17, 70, 23);
            this.Btn_Shutdown.Click += new EventHandler(this.Btn_Shutdown_Click);
            Put(this.Panel_Master, this.Lab_Status, "Lab_Status", "", 495, 20, 200, 30);
            // 
            // AllTree
            // 
            this.AllTree.HideSelection = false;
            this.AllTree.Location = new Point(5, 82);
            this.AllTree.Name = "AllTree";
            this.AllTree.Size = new Size(250, 372);
            this.AllTree.AfterSelect += new TreeViewEventHandler(this.AllTree_AfterSelect);
            // 
            // Tab_Page
            // 
            this.Tab_Page.Location = new Point(260, 82);
            this.Tab_Page.Name = "Tab_Page";
            this.Tab_Page.Size = new Size(432, 372);
            // 
            // Timer_Event
            // 
            this.Timer_Event.Interval = 500;
            this.Timer_Event.Tick += new EventHandler(this.Timer_Event_Tick);
            this.Timer_Event.Enabled = true;

            InitializeNMTPage();
            InitializeSYNCPage();
            InitializeEMCYPage();
            InitializeSDOPage();
            InitializePDOPages();
            // 
            // CPMUtility
            // 
            this.ClientSize = new Size(700, 460);
            this.Controls.Add(this.Tab_Page);
            this.Controls.Add(this.AllTree);
            this.Controls.Add(this.Panel_Master);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "CPMUtility";
            this.Text = "CPMUtility";
            this.menuStrip1.ResumeLayout(false);
            this.Panel_Master.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Items of Combo_NMTCmd and the page's labels; the node's event list is not built here but
        /// comes from the selected entry's NMTPage and is placed on this page by ShowPage.
        /// </summary>
        private void InitializeNMTPage()
        {
            this.Page_NMT = new TabPage("NMT");
            this.Combo_NMTCmd = new ComboBox();
            this.Btn_NMTSend = new Button();
            this.Lab_NMTState = new Label();
            this.Text_GuardTime = new TextBox();
            this.Text_LifeFactor = new TextBox();
            this.Btn_Guarding = new Button();
            this.Text_Heartbeat = new TextBox();
            this.Text_Consumer = new TextBox();
            this.Btn_Heartbeat = new Button();
            this.Lab_Protect = new Label();
            this.Page_NMT.Name = "Page_NMT";
            Put(this.Page_NMT, new Label(), "Lab_NMTCmd", "Command", 9, 10, 70, 15);
            Put(this.Page_NMT, this.Combo_NMTCmd, "Combo_NMTCmd", "", 80, 7, 150, 21);
            this.Combo_NMTCmd.DropDownStyle = ComboBoxStyle.DropDownList;
            // The order of these items must match the commands array in Btn_NMTSend_Click, which
            // is indexed by SelectedIndex: "Start" at 0 sends 1, "Reset communication" at 4 sends
            // 130.
            this.Combo_NMTCmd.Items.AddRange(new object[] { "Start", "Stop", "Pre-operational", "Reset node", "Reset communication" });
            this.Combo_NMTCmd.SelectedIndex = 0;
            Put(this.Page_NMT, this.Btn_NMTSend, "Btn_NMTSend", "Send", 240, 6, 70, 23);
            this.Btn_NMTSend.Click += new EventHandler(this.Btn_NMTSend_Click);
            // Filled with the node's stored state on selection and after each NMT command.
            Put(this.Page_NMT, this.Lab_NMTState, "Lab_NMTState", "", 9, 38, 300, 15);
            Put(this.Page_NMT, new Label(), "Lab_GuardTime", "Guard time (ms)", 9, 68, 110, 15);
            Put(this.Page_NMT, this.Text_GuardTime, "Text_GuardTime", "", 120, 65, 60, 21);
            Put(this.Page_NMT, new Label(), "Lab_LifeFactor", "Life factor", 190, 68, 70, 15);
            Put(this.Page_NMT, this.Text_LifeFactor, "Text_LifeFactor", "", 260, 65, 40, 21);
            Put(this.Page_NMT, this.Btn_Guarding, "Btn_Guarding", "Guarding", 310, 64, 80, 23);
            this.Btn_Guarding.Click += new EventHandler(this.Btn_Guarding_Click);
            Put(this.Page_NMT, new Label(), "Lab_Heartbeat", "Heartbeat (ms)", 9, 103, 110, 15);
            Put(this.Page_NMT, this.Text_Heartbeat, "Text_Heartbeat", "", 120, 100, 60, 21);
            Put(this.Page_NMT, new Label(), "Lab_Consumer", "Consumer", 190, 103, 70, 15);
            Put(this.Page_NMT, this.Text_Consumer, "Text_Consumer", "", 260, 100, 40, 21);
            Put(this.Page_NMT, this.Btn_Heartbeat, "Btn_Heartbeat", "Heartbeat", 310, 99, 80, 23);
            this.Btn_Heartbeat.Click += new EventHandler(this.Btn_Heartbeat_Click);
            // Shows the protection mode stored in the node's NMTPage, as set by the Guarding and
            // Heartbeat buttons.
            Put(this.Page_NMT, this.Lab_Protect, "Lab_Protect", "", 9, 140, 300, 15);
            Put(this.Page_NMT, new Label(), "Lab_NMTEvent", "Events", 9, 197, 100, 15);
        }

        /// <summary>
        /// Unlike the other pages, the SYNC page owns its list: List_SYNC shows the cyclic SYNC
        /// messages of the current slot, not of one node, and is refilled on every selection and
        /// send.
        /// </summary>
        private void InitializeSYNCPage()
        {
            this.Page_SYNC = new TabPage("SYNC");
            this.Text_SYNCID = new TextBox();
            this.Text_SYNCTimer = new TextBox();
            this.Text_SYNCTimes = new TextBox();
            this.Btn_SYNCSend = new Button();
            this.Btn_SYNCChange = new Button();
            this.List_SYNC = new ListBox();
            this.Page_SYNC.Name = "Page_SYNC";
            Put(this.Page_SYNC, new Label(), "Lab_SYNCID", "COB-ID (hex)", 9, 10, 90, 15);
            Put(this.Page_SYNC, this.Text_SYNCID, "Text_SYNCID", "", 100, 7, 60, 21);
            Put(this.Page_SYNC, this.Btn_SYNCChange, "Btn_SYNCChange", "Change ID", 170, 6, 80, 23);
            this.Btn_SYNCChange.Click += new EventHandler(this.Btn_SYNCChange_Click);
            Put(this.Page_SYNC, new Label(), "Lab_SYNCTimer", "Timer (ms)", 9, 43, 90, 15);
            Put(this.Page_SYNC, this.Text_SYNCTimer, "Text_SYNCTimer", "", 100, 40, 60, 21);
            Put(this.Page_SYNC, new Label(), "Lab_SYNCTimes", "Times", 170, 43, 50, 15);
            Put(this.Page_SYNC, this.Text_SYNCTimes, "Text_SYNCTimes", "", 220, 40, 60, 21);
            Put(this.Page_SYNC, this.Btn_SYNCSend, "Btn_SYNCSend", "Send", 290, 39, 80, 23);
            this.Btn_SYNCSend.Click += new EventHandler(this.Btn_SYNCSend_Click);
            Put(this.Page_SYNC, new Label(), "Lab_SYNCList", "Cyclic SYNC of the slot", 9, 80, 200, 15);
            Put(this.Page_SYNC, this.List_SYNC, "List_SYNC", "", 9, 98, 400, 230);
        }

        /// <summary>
        /// The EMCY event list is per node and is placed here by ShowPage; Btn_EMCYRead_Click and
        /// the timer both add lines to it.
        /// </summary>
        private void InitializeEMCYPage()
        {
            this.Page_EMCY = new TabPage("EMCY");
            this.Text_EMCYID = new TextBox();
            this.Btn_EMCYChange = new Button();
            this.Btn_EMCYRead = new Button();
            this.Page_EMCY.Name = "Page_EMCY";
            Put(this.Page_EMCY, new Label(), "Lab_EMCYID", "COB-ID (hex)", 9, 10, 90, 15);
            Put(this.Page_EMCY, this.Text_EMCYID, "Text_EMCYID", "", 100, 7, 60, 21);
            Put(this.Page_EMCY, this.Btn_EMCYChange, "Btn_EMCYChange", "Change ID", 170, 6, 80, 23);
            this.Btn_EMCYChange.Click += new EventHandler(this.Btn_EMCYChange_Click);
            Put(this.Page_EMCY, this.Btn_EMCYRead, "Btn_EMCYRead", "Read last", 260, 6, 80, 23);
            this.Btn_EMCYRead.Click += new EventHandler(this.Btn_EMCYRead_Click);
        }

        /// <summary>
        /// The SDO log list belongs to each node's SDOPage; the boxes here are refilled from it on
        /// selection and written back before each read or write.
        /// </summary>
        private void InitializeSDOPage()
        {
            this.Page_SDO = new TabPage("SDO");
            this.Text_Index = new TextBox();
            this.Text_Subindex = new TextBox();
            this.Text_SDOData = new TextBox();
            this.Btn_SDORead = new Button();
            this.Btn_SDOWrite = new Button();
            this.Page_SDO.Name = "Page_SDO";
            Put(this.Page_SDO, new Label(), "Lab_Index", "Index (hex)", 9, 10, 80, 15);
            Put(this.Page_SDO, this.Text_Index, "Text_Index", "", 90, 7, 60, 21);
            Put(this.Page_SDO, new Label(), "Lab_Subindex", "Subindex (hex)", 160, 10, 90, 15);
            Put(this.Page_SDO, this.Text_Subindex, "Text_Subindex", "", 250, 7, 40, 21);
            Put(this.Page_SDO, new Label(), "Lab_SDOData", "Data (hex)", 9, 45, 80, 15);
            Put(this.Page_SDO, this.Text_SDOData, "Text_SDOData", "", 90, 42, 200, 21);
            Put(this.Page_SDO, this.Btn_SDORead, "Btn_SDORead", "Read", 90, 77, 80, 23);
            this.Btn_SDORead.Click += new EventHandler(this.Btn_SDORead_Click);
            Put(this.Page_SDO, this.Btn_SDOWrite, "Btn_SDOWrite", "Write", 180, 77, 80, 23);
            this.Btn_SDOWrite.Click += new EventHandler(this.Btn_SDOWrite_Click);
        }

        /// <summary>
        /// Builds three pages: Page_PDOList for the RxPDO and TxPDO entries themselves (CobId 0),
        /// and Page_RxPDO and Page_TxPDO for one PDO entry each.
        /// </summary>
        private void InitializePDOPages()
        {
            this.Page_PDOList = new TabPage("PDO");
            this.Text_PDOCobid = new TextBox();
            this.Text_PDONo = new TextBox();
            this.Btn_PDOInstall = new Button();
            this.Btn_PDORemove = new Button();
            this.Page_PDOList.Name = "Page_PDOList";
            Put(this.Page_PDOList, new Label(), "Lab_PDOCobid", "COB-ID (hex)", 9, 10, 90, 15);
            Put(this.Page_PDOList, this.Text_PDOCobid, "Text_PDOCobid", "", 100, 7, 60, 21);
            Put(this.Page_PDOList, new Label(), "Lab_PDONo", "PDO number", 170, 10, 80, 15);
            Put(this.Page_PDOList, this.Text_PDONo, "Text_PDONo", "", 250, 7, 40, 21);
            Put(this.Page_PDOList, this.Btn_PDOInstall, "Btn_PDOInstall", "Install", 100, 40, 80, 23);
            this.Btn_PDOInstall.Click += new EventHandler(this.Btn_PDOInstall_Click);
            Put(this.Page_PDOList, this.Btn_PDORemove, "Btn_PDORemove", "Remove", 190, 40, 80, 23);
            this.Btn_PDORemove.Click += new EventHandler(this.Btn_PDORemove_Click);
            Put(this.Page_PDOList, new Label(), "Lab_PDOList", "PDOs of the node", 9, 86, 200, 15);

            this.Page_RxPDO = new TabPage("RxPDO");
            this.Text_RxIndex = new TextBox();
            this.Text_RxSubindex = new TextBox();
            this.Text_RxLength = new TextBox();
            this.Btn_RxAddEntry = new Button();
            this.Btn_RxRemoveEntry = new Button();
            this.Text_RxOffset = new TextBox();
            this.Text_RxData = new TextBox();
            this.Btn_RxWrite = new Button();
            this.Page_RxPDO.Name = "Page_RxPDO";
            Put(this.Page_RxPDO, new Label(), "Lab_RxOffset", "Offset", 9, 10, 50, 15);
            // Offset is a byte position in the PDO's data, checked as 0 to 7 in Btn_RxWrite_Click.
            Put(this.Page_RxPDO, this.Text_RxOffset, "Text_RxOffset", "0", 60, 7, 30, 21);
            Put(this.Page_RxPDO, new Label(), "Lab_RxData", "Data (hex)", 9, 42, 70, 15);
            Put(this.Page_RxPDO, this.Text_RxData, "Text_RxData", "", 80, 39, 170, 21);
            Put(this.Page_RxPDO, this.Btn_RxWrite, "Btn_RxWrite", "Write", 100, 6, 70, 23);
            this.Btn_RxWrite.Click += new EventHandler(this.Btn_RxWrite_Click);
            // Rx and Tx pages get the same mapping part; only the name prefix and the boxes passed
            // in differ.
            InitializeMapPart(this.Page_RxPDO, "Rx", this.Text_RxIndex, this.Text_RxSubindex, this.Text_RxLength, this.Btn_RxAddEntry, this.Btn_RxRemoveEntry);

            this.Page_TxPDO = new TabPage("TxPDO");
            this.Text_TxIndex = new TextBox();
            this.Text_TxSubindex = new TextBox();
            this.Text_TxLength = new TextBox();
            this.Btn_TxAddEntry = new Button();
            this.Btn_TxRemoveEntry = new Button();
            this.Text_TxType = new TextBox();
            this.Btn_TxType = new Button();
            this.Text_TxTimer = new TextBox();
            this.Btn_TxTimer = new Button();
            this.Btn_TxRead = new Button();
            this.Btn_TxRemote = new Button();
            this.Page_TxPDO.Name = "Page_TxPDO";
            Put(this.Page_TxPDO, new Label(), "Lab_TxType", "Tx type", 9, 10, 60, 15);
            Put(this.Page_TxPDO, this.Text_TxType, "Text_TxType", "", 70, 7, 40, 21);
            Put(this.Page_TxPDO, this.Btn_TxType, "Btn_TxType", "Set", 115, 6, 40, 23);
            this.Btn_TxType.Click += new EventHandler(this.Btn_TxType_Click);
            Put(this.Page_TxPDO, new Label(), "Lab_TxTimer", "Event timer", 9, 42, 60, 15);
            Put(this.Page_TxPDO, this.Text_TxTimer, "Text_TxTimer", "", 70, 39, 40, 21);
            Put(this.Page_TxPDO, this.Btn_TxTimer, "Btn_TxTimer", "Set", 115, 38, 40, 23);
            this.Btn_TxTimer.Click += new EventHandler(this.Btn_TxTimer_Click);
            Put(this.Page_TxPDO, this.Btn_TxRead, "Btn_TxRead", "Read", 165, 6, 70, 23);
            this.Btn_TxRead.Click += new EventHandler(this.Btn_TxRead_Click);
            Put(this.Page_TxPDO, this.Btn_TxRemote, "Btn_TxRemote", "Remote", 165, 38, 70, 23);
            this.Btn_TxRemote.Click += new EventHandler(this.Btn_TxRemote_Click);
            InitializeMapPart(this.Page_TxPDO, "Tx", this.Text_TxIndex, this.Text_TxSubindex, this.Text_TxLength, this.Btn_TxAddEntry, this.Btn_TxRemoveEntry);
        }

        /// <summary>
        /// The mapping part that the Rx and Tx pages share: the node's map combo sits at (9, 114)
        /// while the page is shown, the entry boxes and buttons below it.
        /// </summary>
        private void InitializeMapPart(TabPage page, string kind, TextBox index, TextBox subindex, TextBox length, Button add, Button remove)
        {
            // Names are built from kind, so the Rx boxes become Text_RxIndex and so on; ReadBox
            // prints the name minus its first five characters, showing "RxIndex" in its message.
            // The parameter, mapping and data lists of the PDO are placed on the page later by
            // ShowPage.
            Put(page, new Label(), "Lab_" + kind + "Para", "Parameters", 260, 6, 100, 15);
            Put(page, new Label(), "Lab_" + kind + "Map", "Mapping", 260, 82, 100, 15);
            Put(page, new Label(), "Lab_" + kind + "Entry", "Mapped entries of the node", 9, 96, 200, 15);
            Put(page, new Label(), "Lab_" + kind + "Index", "Index", 9, 145, 60, 15);
            Put(page, index, "Text_" + kind + "Index", "", 9, 162, 50, 21);
            Put(page, new Label(), "Lab_" + kind + "Subindex", "Sub", 65, 145, 40, 15);
            Put(page, subindex, "Text_" + kind + "Subindex", "", 65, 162, 35, 21);
            Put(page, new Label(), "Lab_" + kind + "Length", "Bits", 106, 145, 40, 15);
            Put(page, length, "Text_" + kind + "Length", "", 106, 162, 35, 21);
            Put(page, add, "Btn_" + kind + "AddEntry", "Add entry", 9, 194, 80, 23);
            // One handler serves both pages; it picks the Rx or Tx boxes from the selected entry's
            // CommNo.
            add.Click += new EventHandler(this.Btn_AddEntry_Click);
            Put(page, remove, "Btn_" + kind + "RemoveEntry", "Remove entry", 95, 194, 90, 23);
            // Shared the same way as the add button.
            remove.Click += new EventHandler(this.Btn_RemoveEntry_Click);
            Put(page, new Label(), "Lab_" + kind + "Data", "Data", 9, 220, 60, 15);
        }

        /// <summary>
        /// Names matter: ReadBox drops the first five characters of an input box's name for its
        /// message, so input boxes take the five-character prefix "Text_".
        /// </summary>
        private static void Put(Control parent, Control control, string name, string text, int x, int y, int width, int height)
        {
            control.Name = name;
            control.Text = text;
            control.Location = new Point(x, y);
            control.Size = new Size(width, height);
            parent.Controls.Add(control);
        }

        /// <summary>
        /// Needs a selected entry; every page handler goes through this, and a page is only shown
        /// after a selection.
        /// </summary>
        private NodeArray Current
        {
            get { return (NodeArray)AllTree.SelectedNode.Tag; }
        }

        /// <summary>
        /// Shows a call's result in the status label; true when the call succeeded.
        /// </summary>
        private bool Check(UInt16 ret)
        {
            // Each call replaces the label, so within one handler the last Check wins; callers
            // that set their own text afterwards, as Btn_Init_Click does, overwrite it.
            Lab_Status.Text = ret == APIClass._00_CPM_NoError ? "OK" : "Error " + ret;
            return ret == APIClass._00_CPM_NoError;
        }

        /// <summary>
        /// Reads a number from an input box; anything else is refused with a message.
        /// </summary>
        private bool ReadBox(TextBox box, bool hex, uint max, out uint value)
        {
            // NumberStyles.None takes plain decimal digits only, no sign or separators; the hex
            // style takes digits without a "0x" prefix, so "7ff" parses and "0x7FF" does not.
            // Empty text fails, and a number over max is refused too: "800" in a hex box with max
            // 0x7FF gives 0x800 and a message.
            if (uint.TryParse(box.Text.Trim(), hex ? NumberStyles.AllowHexSpecifier : NumberStyles.None, null, out value) && value <= max)
                return true;
            // The limit is shown in the box's own base, so a COB-ID box says "up to 7FF" and a
            // guard time box "up to 65535".
            MessageBox.Show("Wrong input in " + box.Name.Substring(5) + ": please input a " + (hex ? "hex" : "decimal") + " number up to " + (hex ? max.ToString("X") : max.ToString()) + "!!");
            return false;
        }

        /// <summary>
        /// Reads hex bytes separated by spaces, as "05 00 1F"; anything else is refused with a
        /// message.
        /// </summary>
        private bool ReadHexBytes(TextBox box, out byte[] data)
        {
            // Runs of spaces are dropped, so "05  1F" gives two bytes, while empty or blank text
            // gives no parts and is refused.
            string[] parts = box.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            bool ok = parts.Length > 0;
            data = new byte[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                ok &= parts[i].Length <= 2 && byte.TryParse(parts[i], NumberStyles.AllowHexSpecifier, null, out data[i]);
            if (ok)
                return true;
            MessageBox.Show("Wrong data: please input hex bytes separated by spaces, as 05 00 1F!!");
            return false;
        }

        private static string Hex(byte[] data, int length)
        {
            // Formats the first length bytes as upper-case two-digit hex joined by spaces, e.g.
            // {0x05, 0x1F} with length 2 gives "05 1F"; Take stops at the end of the array if
            // length is larger.
            return string.Join(" ", data.Take(length).Select(b => b.ToString("X2")).ToArray());
        }

        private static string Now()
        {
            // 24-hour time of day that prefixes event and data lines.
            return DateTime.Now.ToString("HH:mm:ss");
        }

        private static string MapText(uint entry)
        {
            // A mapping entry packs index in the top 16 bits, subindex in the next 8 and bit
            // length in the low 8; 0x62000108 shows as "6200-01:08", with the length in decimal,
            // so 0x10 shows as "16". Btn_AddEntry_Click packs entries the same way.
            return (entry >> 16).ToString("X4") + "-" + ((entry >> 8) & 0xFF).ToString("X2") + ":" + (entry & 0xFF).ToString("D2");
        }

        private static string StateName(byte state)
        {
            // Only 4, 5 and 127, the stopped, operational and pre-operational states of CANopen,
            // get names; any other value is shown as its number.
            switch (state)
            {
                case 4: return "Stopped";
                case 5: return "Operational";
                case 127: return "Pre-operational";
            }
            return state.ToString();
        }

        private TreeNode SlotEntry(byte slot)
        {
            // Searches only top-level entries for the name that Btn_Init_Click gives a slot, e.g.
            // "Slot_2".
            TreeNode[] found = AllTree.Nodes.Find("Slot_" + slot, false);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>
        /// Finds a node's entry by its 9-character name, "Node_" + slot + node in three digits.
        /// </summary>
        private TreeNode NodeEntry(byte slot, byte node)
        {
            // Searches all levels. Slot 0 and node 5 give "Node_0005", the name AddNodeEntries
            // sets.
            TreeNode[] found = AllTree.Nodes.Find("Node_" + slot + node.ToString("D3"), true);
            return found.Length > 0 ? found[0] : null;
        }

        private static TreeNode Child(TreeNode entry, byte communication)
        {
            // Returns the first child whose NodeArray has the given CommNo, or null;
            // AddNodeEntries always adds a CommNo 2 child for EMCY, which the timer relies on.
            foreach (TreeNode child in entry.Nodes)
                if (((NodeArray)child.Tag).CommNo == communication)
                    return child;
            return null;
        }

        private void Menu_About_Click(object sender, EventArgs e)
        {
            // Show is modeless, so each click opens another window.
            new About().Show();
        }

        private void Btn_Init_Click(object sender, EventArgs e)
        {
            uint node;
            UInt16 firmware;
            // The master's own node number, decimal 0 to 255.
            if (!ReadBox(Text_MasterNode, false, 255, out node))
                return;
            // Card combo index 0 selects function type 8123, any other 87123; Scan sets it the
            // same way.
            API.Func_Type = Combo_Card.SelectedIndex == 0 ? 8123 : 87123;
            API.SlotNo = (byte)Combo_Slot.SelectedIndex;
            // Combo indexes are used directly as codes: the slot combo's index is the slot number,
            // the baud combo's index the baud code.
            if (!Check(API.InitMaster((byte)node, (byte)Combo_Baud.SelectedIndex)))
                return;
            // GetVersion returns the version itself rather than an error code, so only the
            // firmware call goes through Check.
            UInt16 version = API.GetVersion();
            if (!Check(API.GetFirmwareVersion(out firmware)))
                return;
            // Both versions are shown as four hex digits, e.g. 0x0102 shows as "Driver 0102".
            Lab_Status.Text = "Driver " + version.ToString("X4") + ", firmware " + firmware.ToString("X4");
            // The slot entry is added once; initialising the same slot again keeps its node
            // entries.
            if (SlotEntry(API.SlotNo) == null)
            {
                TreeNode slot = new TreeNode("Slot " + API.SlotNo);
                slot.Name = "Slot_" + API.SlotNo;
                slot.Tag = new NodeArray(this, API.SlotNo, 0, 0, 0);
                AllTree.Nodes.Add(slot);
            }
        }

        private void Btn_Scan_Click(object sender, EventArgs e)
        {
            // The list is indexed by node number, 0 unused; ScanNode marks a found node with 1.
            byte[] list = new byte[128];
            API.Func_Type = Combo_Card.SelectedIndex == 0 ? 8123 : 87123;
            API.SlotNo = (byte)Combo_Slot.SelectedIndex;
            TreeNode slot = SlotEntry(API.SlotNo);
            // Check runs before the slot test, so the scan is made and reported even when the slot
            // has no entry yet, and then nothing is added.
            if (!Check(API.ScanNode(1, 127, list)) || slot == null)
                return;
            for (byte node = 1; node < 128; node++)
            {
                // A node that is already added keeps its entries.
                if (list[node] == 1 && Check(API.AddNode(node, 0)))
                    slot.Nodes.Add(AddNodeEntries(API.SlotNo, node));
            }
            // Shows the newly added nodes.
            slot.Expand();
        }

        /// <summary>
        /// Builds a node's entries. The module page is made last, while API.SlotNo and API.NodeNo
        /// are this node's, since module pages read their node in their constructor.
        /// </summary>
        private TreeNode AddNodeEntries(byte slot, byte node)
        {
            // API.NodeNo is set first so that anything in the entries reading API.NodeNo works on
            // this node.
            byte[] data = new byte[256];
            uint length;
            API.NodeNo = node;
            // Object 0x1008 sub 0 is the CANopen device name; its result is not checked, and the
            // text is cut to the buffer size with trailing NUL characters trimmed.
            API.SDOReadData(node, 0x1008, 0, out length, data);
            string name = Encoding.ASCII.GetString(data, 0, (int)Math.Min(length, data.Length)).TrimEnd('\0');

            // Name matches the format NodeEntry searches for.
            TreeNode entry = new TreeNode("Node " + node.ToString("D3") + " " + name);
            entry.Name = "Node_" + slot + node.ToString("D3");
            NodeArray nmt = new NodeArray(this, slot, node, 0, 0);
            // The node entry itself carries CommNo 0 and the NMT data; its state, and the SYNC and
            // EMCY COB-IDs below, are read once here and shown later on selection.
            API.NMTGetState(node, out nmt.NMTPage.nmtstate);
            entry.Tag = nmt;

            NodeArray sync = new NodeArray(this, slot, node, 1, 0);
            API.GetSYNCID(node, out sync.SYNCPage.syncid);
            // Children are added in CommNo order: SYNC 1, EMCY 2, SDO 3, RxPDO 4, TxPDO 5, and the
            // module entry 6, which takes the device name both as its text and as an argument.
            entry.Nodes.Add(new TreeNode("SYNC") { Tag = sync });
            NodeArray emcy = new NodeArray(this, slot, node, 2, 0);
            API.GetEMCYID(node, out emcy.EMCYPage.emcyid);
            entry.Nodes.Add(new TreeNode("EMCY") { Tag = emcy });
            entry.Nodes.Add(new TreeNode("SDO") { Tag = new NodeArray(this, slot, node, 3, 0) });
            entry.Nodes.Add(PDOEntries(slot, node, 4));
            entry.Nodes.Add(PDOEntries(slot, node, 5));
            entry.Nodes.Add(new TreeNode(name) { Tag = new NodeArray(this, slot, node, 6, 0, name) });
            return entry;
        }

        private TreeNode PDOEntries(byte slot, byte node, byte communication)
        {
            // The list entry carries CobId 0, which AllTree_AfterSelect uses to show the PDO list
            // page; each child carries its COB-ID, shown as three hex digits, e.g. 0x185 as "185".
            TreeNode entry = new TreeNode(communication == 4 ? "RxPDO" : "TxPDO");
            entry.Tag = new NodeArray(this, slot, node, communication, 0);
            foreach (UInt16 cobid in PDOIds(node, communication))
                entry.Nodes.Add(new TreeNode(cobid.ToString("X3")) { Tag = new NodeArray(this, slot, node, communication, cobid) });
            return entry;
        }

        private UInt16[] PDOIds(byte node, byte communication)
        {
            // Up to 64 IDs are returned; a failed call gives an empty array, so the entry gets no
            // children and the list stays empty.
            byte count;
            UInt16[] ids = new UInt16[64];
            UInt16 ret = communication == 4 ? API.GetRxPDOID(node, out count, ids) : API.GetTxPDOID(node, out count, ids);
            return ret == APIClass._00_CPM_NoError ? ids.Take(count).ToArray() : new UInt16[0];
        }

        private void Btn_Shutdown_Click(object sender, EventArgs e)
        {
            // Only the slot combo is read here; the card type last set by Init or Scan stays in
            // use.
            API.SlotNo = (byte)Combo_Slot.SelectedIndex;
            if (!Check(API.ShutdownMaster()))
                return;
            // Removing the slot entry removes every node entry under it too.
            TreeNode slot = SlotEntry(API.SlotNo);
            if (slot != null)
                slot.Remove();
            // A removed entry's TreeView is null, so if the selection went with the slot, no page
            // is left showing.
            if (AllTree.SelectedNode == null || AllTree.SelectedNode.TreeView == null)
                ShowPage(null, new Control[0]);
        }

        private void AllTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Copying slot and node into API first makes later calls, and module pages, work on
            // this entry's node.
            NodeArray na = (NodeArray)e.Node.Tag;
            API.SlotNo = na.SlotNo;
            API.NodeNo = na.NodeNo;
            switch (na.CommNo)
            {
                case 0:
                    // An entry whose NMTPage is null has no page, so the tab control is emptied.
                    if (na.NMTPage == null)
                    {
                        ShowPage(null, new Control[0]);
                        break;
                    }
                    Lab_NMTState.Text = "State: " + StateName(na.NMTPage.nmtstate);
                    Text_GuardTime.Text = na.NMTPage.guardtime.ToString();
                    Text_LifeFactor.Text = na.NMTPage.lifefactor.ToString();
                    Text_Heartbeat.Text = na.NMTPage.heartbeat.ToString();
                    Text_Consumer.Text = na.NMTPage.consumer.ToString();
                    Lab_Protect.Text = "Protection:" + na.NMTPage.protectstr;
                    ShowPage(Page_NMT, new Control[] { na.NMTPage.nmtevent });
                    break;
                case 1:
                    // COB-IDs are shown in hex without padding, the form ReadBox parses back for a
                    // hex box.
                    Text_SYNCID.Text = na.SYNCPage.syncid.ToString("X");
                    Text_SYNCTimer.Text = na.SYNCPage.timer.ToString();
                    Text_SYNCTimes.Text = na.SYNCPage.times.ToString();
                    // Reads the cyclic SYNC list of API.SlotNo, set just above.
                    RefreshSYNCList();
                    ShowPage(Page_SYNC, new Control[0]);
                    break;
                case 2:
                    Text_EMCYID.Text = na.EMCYPage.emcyid.ToString("X");
                    ShowPage(Page_EMCY, new Control[] { na.EMCYPage.emcyevent });
                    break;
                case 3:
                    Text_Index.Text = na.SDOPage.index.ToString("X4");
                    Text_Subindex.Text = na.SDOPage.subindex.ToString("X2");
                    Text_SDOData.Text = na.SDOPage.writedata;
                    ShowPage(Page_SDO, new Control[] { na.SDOPage.sdolist });
                    break;
                case 4:
                case 5:
                    // CobId 0 marks the RxPDO or TxPDO list entry itself; any other value is one
                    // installed PDO.
                    if (na.CobId == 0)
                    {
                        RefreshPDOList(na);
                        ShowPage(Page_PDOList, new Control[] { (na.CommNo == 4 ? na.RxPDOPage : na.TxPDOPage).pdolist });
                    }
                    else
                    {
                        PDOParaStruct para = na.CommNo == 4 ? na.RxPDOParaPage : na.TxPDOParaPage;
                        // The map combo belongs to the node's NMTPage, not to the PDO, so all PDOs
                        // of one kind on a node share it.
                        ComboBox combo = RefreshPDOPara(na);
                        ShowPage(na.CommNo == 4 ? Page_RxPDO : Page_TxPDO, new Control[] { para.pdoparalist, para.pdomaplist, para.pdodatalist, combo });
                    }
                    break;
                case 6:
                    // The module entry's page is a TabPage of its own and needs no lists moved
                    // onto it.
                    ShowPage(na.module, new Control[0]);
                    break;
            }
        }

        /// <summary>
        /// Shows one page in Tab_Page, with the selected entry's list boxes placed on it.
        /// </summary>
        private void ShowPage(TabPage page, Control[] lists)
        {
            // A control has one parent at a time, and each entry owns its lists, so the previous
            // entry's lists are taken off the page they were placed on; their items stay with the
            // entry for the next selection.
            foreach (Control c in placed)
                if (c.Parent != null)
                    c.Parent.Controls.Remove(c);
            // Kept so the next call can take them off again; with a null page they are recorded
            // but not placed.
            placed = lists;
            if (page != null)
                page.Controls.AddRange(lists);
            // The new page goes in before the old one leaves, so the tab control is never left
            // without the page it had selected.
            if (page != null && !Tab_Page.TabPages.Contains(page))
                Tab_Page.TabPages.Add(page);
            // With a null page nothing is selected and the loop below removes every page.
            Tab_Page.SelectedTab = page;
            // Copied to an array before removing, since the collection cannot change while it is
            // enumerated; afterwards Tab_Page holds at most the one page.
            foreach (TabPage old in Tab_Page.TabPages.Cast<TabPage>().Where(p => p != page).ToArray())
                Tab_Page.TabPages.Remove(old);
        }

        private void Timer_Event_Tick(object sender, EventArgs e)
        {
            byte slot, node, mode;
            byte[] data = new byte[8];
            // Polls the slot in API.SlotNo, the last one selected, initialised or scanned, and
            // takes events until the call stops returning no-error, so all pending events are
            // shown each tick.
            while (API.PollingNMTEvent(0, API.SlotNo, out slot, out node, out mode) == APIClass._00_CPM_NoError)
            {
                TreeNode entry = NodeEntry(slot, node);
                // Events from a node that has no entry are dropped.
                if (entry != null)
                    ((NodeArray)entry.Tag).NMTPage.nmtevent.Items.Add(Now() + (mode == APIClass.CPM_Node_Guarding_Event ? " Node guarding event" : " Heartbeat event"));
            }
            // Each emergency message is shown as its 8 data bytes in hex in the node's EMCY list.
            while (API.PollingEMCYEvent(0, API.SlotNo, out slot, out node, data) == APIClass._00_CPM_NoError)
            {
                TreeNode entry = NodeEntry(slot, node);
                if (entry != null)
                    ((NodeArray)Child(entry, 2).Tag).EMCYPage.emcyevent.Items.Add(Now() + " " + Hex(data, 8));
            }
        }

        private void Btn_NMTSend_Click(object sender, EventArgs e)
        {
            // CANopen NMT command codes, in the order of Combo_NMTCmd: start, stop,
            // pre-operational, reset node, reset communication.
            byte[] commands = { 1, 2, 128, 129, 130 };
            NodeArray na = Current;
            if (!Check(API.NMTChangeState(na.NodeNo, commands[Combo_NMTCmd.SelectedIndex])))
                return;
            // The state is read back rather than assumed, since a reset command may leave the node
            // in another state.
            Check(API.NMTGetState(na.NodeNo, out na.NMTPage.nmtstate));
            Lab_NMTState.Text = "State: " + StateName(na.NMTPage.nmtstate);
        }

        private void Btn_Guarding_Click(object sender, EventArgs e)
        {
            uint time, factor;
            NodeArray na = Current;
            // Guard time is 0 to 65535 ms and life factor 0 to 255; both are stored before the
            // call, so they stay in the node's NMTPage even if the call fails.
            if (!ReadBox(Text_GuardTime, false, 65535, out time) || !ReadBox(Text_LifeFactor, false, 255, out factor))
                return;
            na.NMTPage.guardtime = (ushort)time;
            na.NMTPage.lifefactor = (ushort)factor;
            if (!Check(API.NMTGuarding(na.NodeNo, na.NMTPage.guardtime, (byte)na.NMTPage.lifefactor)))
                return;
            // Guard time 0 counts as no protection; the label only changes when the call
            // succeeded.
            na.NMTPage.protectstr = time == 0 ? " None protect" : " Node guarding";
            Lab_Protect.Text = "Protection:" + na.NMTPage.protectstr;
        }

        private void Btn_Heartbeat_Click(object sender, EventArgs e)
        {
            uint heartbeat, consumer;
            NodeArray na = Current;
            // Both times 0 to 65535 ms, stored before the call as with guarding.
            if (!ReadBox(Text_Heartbeat, false, 65535, out heartbeat) || !ReadBox(Text_Consumer, false, 65535, out consumer))
                return;
            na.NMTPage.heartbeat = (ushort)heartbeat;
            na.NMTPage.consumer = (ushort)consumer;
            if (!Check(API.NMTHeartbeat(na.NodeNo, na.NMTPage.heartbeat, na.NMTPage.consumer)))
                return;
            // Only when both heartbeat and consumer are 0 does the node count as unprotected.
            na.NMTPage.protectstr = heartbeat == 0 && consumer == 0 ? " None protect" : " Heartbeat";
            Lab_Protect.Text = "Protection:" + na.NMTPage.protectstr;
        }

        private void RefreshSYNCList()
        {
            // The driver reports at most five cyclic SYNC messages.
            UInt16[] cobid = new UInt16[5];
            UInt16[] timer = new UInt16[5];
            UInt32[] times = new UInt32[5];
            // Cleared first, so a failed call leaves the list empty.
            List_SYNC.Items.Clear();
            if (!Check(API.GetCyclicSYNCInfo(cobid, timer, times)))
                return;
            // Stops at the first COB-ID of 0, taken as an unused slot; the start time comes from
            // API.SYNCDate for the current slot and position.
            for (int i = 0; i < 5 && cobid[i] != 0; i++)
                List_SYNC.Items.Add(cobid[i].ToString("X3") + "  timer " + timer[i] + " ms  times " + times[i] + "  started " + API.SYNCDate[API.SlotNo, i]);
        }

        private void Btn_SYNCSend_Click(object sender, EventArgs e)
        {
            uint cobid, timer, times;
            NodeArray na = Current;
            // COB-ID limited to 0x7FF, the 11-bit CAN identifier range; times may be any 32-bit
            // value.
            if (!ReadBox(Text_SYNCID, true, 0x7FF, out cobid) || !ReadBox(Text_SYNCTimer, false, 65535, out timer) || !ReadBox(Text_SYNCTimes, false, uint.MaxValue, out times))
                return;
            na.SYNCPage.syncid = (ushort)cobid;
            na.SYNCPage.timer = (ushort)timer;
            na.SYNCPage.times = times;
            UInt16 ret = API.SendSYNCMsg(na.SYNCPage.syncid, na.SYNCPage.timer, na.SYNCPage.times);
            // The list is refreshed before Check, since RefreshSYNCList runs its own Check; this
            // way the send's result is what stays in the status label.
            RefreshSYNCList();
            Check(ret);
        }

        private void Btn_SYNCChange_Click(object sender, EventArgs e)
        {
            uint cobid;
            NodeArray na = Current;
            // Stores the new ID in the entry whether or not the node accepts it.
            if (!ReadBox(Text_SYNCID, true, 0x7FF, out cobid))
                return;
            na.SYNCPage.syncid = (ushort)cobid;
            Check(API.ChangeSYNCID(na.NodeNo, na.SYNCPage.syncid));
        }

        private void Btn_EMCYChange_Click(object sender, EventArgs e)
        {
            uint cobid;
            NodeArray na = Current;
            if (!ReadBox(Text_EMCYID, true, 0x7FF, out cobid))
                return;
            na.EMCYPage.emcyid = (ushort)cobid;
            Check(API.ChangeEMCYID(na.NodeNo, na.EMCYPage.emcyid));
        }

        private void Btn_EMCYRead_Click(object sender, EventArgs e)
        {
            byte isnew;
            byte[] data = new byte[8];
            NodeArray na = Current;
            // Adds a line only on success; a flag of 1 marks data not read before.
            if (Check(API.ReadEMCY(na.NodeNo, out isnew, data)))
                na.EMCYPage.emcyevent.Items.Add(Now() + " " + Hex(data, 8) + (isnew == 1 ? " (new)" : " (old)"));
        }

        /// <summary>
        /// Shared by read and write: parses index 0 to FFFF and subindex 0 to FF in hex and keeps
        /// them in the entry's SDOPage so they reappear on reselection; bad input leaves the stored
        /// values and returns false.
        /// </summary>
        private bool ReadSDOAddress(NodeArray na)
        {
            uint index, subindex;
            if (!ReadBox(Text_Index, true, 0xFFFF, out index) || !ReadBox(Text_Subindex, true, 0xFF, out subindex))
                return false;
            na.SDOPage.index = (ushort)index;
            na.SDOPage.subindex = (byte)subindex;
            return true;
        }

        private void Btn_SDORead_Click(object sender, EventArgs e)
        {
            uint length;
            byte[] data = new byte[256];
            NodeArray na = Current;
            if (!ReadSDOAddress(na))
                return;
            // Up to 256 bytes; on success the log shows length bytes, e.g. "R 6200-01: 05".
            UInt16 ret = API.SDOReadData(na.NodeNo, na.SDOPage.index, na.SDOPage.subindex, out length, data);
            string result = Check(ret) ? Hex(data, (int)length) : "Error " + ret;
            na.SDOPage.sdolist.Items.Add("R " + na.SDOPage.index.ToString("X4") + "-" + na.SDOPage.subindex.ToString("X2") + ": " + result);
        }

        private void Btn_SDOWrite_Click(object sender, EventArgs e)
        {
            byte[] data;
            UInt16 length;
            byte[] answer = new byte[256];
            NodeArray na = Current;
            if (!ReadSDOAddress(na) || !ReadHexBytes(Text_SDOData, out data))
                return;
            // Stores the data in normalised form, so typing "5 1f" stores and logs "05 1F".
            na.SDOPage.writedata = Hex(data, data.Length);
            UInt16 ret = API.SDOWriteData(na.NodeNo, na.SDOPage.index, na.SDOPage.subindex, (UInt16)data.Length, data, out length, answer);
            // A failed write keeps its data between the first two ':', where NodeArray's sdolist
            // handler reads it back.
            na.SDOPage.sdolist.Items.Add("W " + na.SDOPage.index.ToString("X4") + "-" + na.SDOPage.subindex.ToString("X2") + ": " + na.SDOPage.writedata + (Check(ret) ? "" : " : Error " + ret));
        }

        private void RefreshPDOList(NodeArray na)
        {
            UInt16 number, timer;
            byte rxtx, type, count;
            UInt32[] map = new UInt32[8];
            // Each line starts with the COB-ID in three hex digits, which Btn_PDORemove_Click
            // reads back; PDOs whose map info cannot be read get no line.
            ListBox list = (na.CommNo == 4 ? na.RxPDOPage : na.TxPDOPage).pdolist;
            list.Items.Clear();
            foreach (UInt16 cobid in PDOIds(na.NodeNo, na.CommNo))
            {
                if (API.GetPDOMapInfo(cobid, out number, out rxtx, out type, out timer, out count, map) == APIClass._00_CPM_NoError)
                    list.Items.Add(cobid.ToString("X3") + "  PDO " + number + "  type " + type + "  timer " + timer + "  entries " + count);
            }
        }

        private void Btn_PDOInstall_Click(object sender, EventArgs e)
        {
            uint cobid, number;
            NodeArray na = Current;
            // PDO number is decimal 0 to 512.
            if (!ReadBox(Text_PDOCobid, true, 0x7FF, out cobid) || !ReadBox(Text_PDONo, false, 512, out number))
                return;
            // CommNo minus 4 gives 0 for Rx and 1 for Tx, the same value RefreshPDOPara reads back
            // as rxtx.
            if (!Check(API.InstallPDO(na.NodeNo, (UInt16)cobid, (byte)(na.CommNo - 4), (UInt16)number)))
                return;
            // This page is only shown for a list entry, so the new PDO entry goes under the
            // selected RxPDO or TxPDO entry.
            AllTree.SelectedNode.Nodes.Add(new TreeNode(cobid.ToString("X3")) { Tag = new NodeArray(this, na.SlotNo, na.NodeNo, na.CommNo, (UInt16)cobid) });
            RefreshPDOList(na);
        }

        private void Btn_PDORemove_Click(object sender, EventArgs e)
        {
            NodeArray na = Current;
            ListBox list = (na.CommNo == 4 ? na.RxPDOPage : na.TxPDOPage).pdolist;
            if (list.SelectedIndex == -1)
                return;
            // The first three characters of the list line are the COB-ID, e.g. "185  PDO 1 ..."
            // gives 0x185.
            UInt16 cobid = UInt16.Parse(list.Text.Substring(0, 3), NumberStyles.AllowHexSpecifier);
            // Passes 0 as the last argument, where Btn_RemoveEntry_Click passes a mapping entry
            // number from 1.
            if (!Check(API.RemovePDO(na.NodeNo, cobid, 0)))
                return;
            // Removes only the first child with that COB-ID, then the list is read again from the
            // driver.
            foreach (TreeNode child in AllTree.SelectedNode.Nodes)
            {
                if (((NodeArray)child.Tag).CobId == cobid)
                {
                    child.Remove();
                    break;
                }
            }
            RefreshPDOList(na);
        }

        /// <summary>
        /// Fills one PDO's parameter and mapping lists, and the node's map combo of that kind with
        /// every entry mapped in the node's PDOs of that kind.
        /// </summary>
        private ComboBox RefreshPDOPara(NodeArray na)
        {
            UInt16 number, timer;
            byte rxtx, type, count;
            UInt32[] map = new UInt32[8];
            // Lists are cleared first, so a failed read leaves them empty while the combo below is
            // still refilled.
            PDOParaStruct para = na.CommNo == 4 ? na.RxPDOParaPage : na.TxPDOParaPage;
            para.pdoparalist.Items.Clear();
            para.pdomaplist.Items.Clear();
            if (Check(API.GetPDOMapInfo(na.CobId, out number, out rxtx, out type, out timer, out count, map)))
            {
                para.pdoparalist.Items.Add("PDO " + number + (rxtx == 0 ? " Rx" : " Tx"));
                para.pdoparalist.Items.Add("Tx type " + type);
                para.pdoparalist.Items.Add("Event timer " + timer);
                for (int i = 0; i < count; i++)
                    para.pdomaplist.Items.Add(MapText(map[i]));
                // The type and timer boxes sit on the Tx page but are filled for Rx PDOs too.
                Text_TxType.Text = type.ToString();
                Text_TxTimer.Text = timer.ToString();
            }
            // The node entry is looked up again because the combos live in the node's NMTPage.
            NMTStruct nmt = ((NodeArray)NodeEntry(na.SlotNo, na.NodeNo).Tag).NMTPage;
            ComboBox combo = na.CommNo == 4 ? nmt.rxmapcombo : nmt.txmapcombo;
            combo.Items.Clear();
            foreach (UInt16 cobid in PDOIds(na.NodeNo, na.CommNo))
            {
                if (API.GetPDOMapInfo(cobid, out number, out rxtx, out type, out timer, out count, map) != APIClass._00_CPM_NoError)
                    continue;
                for (int i = 0; i < count; i++)
                    if (!combo.Items.Contains(MapText(map[i])))
                        combo.Items.Add(MapText(map[i]));
            }
            return combo;
        }

        private void Btn_AddEntry_Click(object sender, EventArgs e)
        {
            uint index, subindex, bits;
            NodeArray na = Current;
            bool rx = na.CommNo == 4;
            if (!ReadBox(rx ? Text_RxIndex : Text_TxIndex, true, 0xFFFF, out index) || !ReadBox(rx ? Text_RxSubindex : Text_TxSubindex, true, 0xFF, out subindex) || !ReadBox(rx ? Text_RxLength : Text_TxLength, false, 64, out bits))
                return;
            // The new entry goes after the last mapped one: with two entries listed it becomes
            // entry 3.
            byte entry = (byte)((rx ? na.RxPDOParaPage : na.TxPDOParaPage).pdomaplist.Items.Count + 1);
            // Index 0x6200, sub 1 and 8 bits pack to 0x62000108, the form MapText shows as
            // "6200-01:08".
            Check(API.DynamicPDO(na.NodeNo, na.CobId, (byte)(na.CommNo - 4), entry, index << 16 | subindex << 8 | bits));
            RefreshPDOPara(na);
        }

        private void Btn_RemoveEntry_Click(object sender, EventArgs e)
        {
            NodeArray na = Current;
            ListBox map = (na.CommNo == 4 ? na.RxPDOParaPage : na.TxPDOParaPage).pdomaplist;
            if (map.SelectedIndex == -1)
                return;
            // List positions count from 0 and entry numbers from 1, so the top row removes entry
            // 1.
            Check(API.RemovePDO(na.NodeNo, na.CobId, (byte)(map.SelectedIndex + 1)));
            RefreshPDOPara(na);
        }

        private void Btn_RxWrite_Click(object sender, EventArgs e)
        {
            uint offset;
            byte[] data;
            NodeArray na = Current;
            // Offset 0 to 7 within the PDO's data; the number of bytes written is the number
            // typed.
            if (!ReadBox(Text_RxOffset, false, 7, out offset) || !ReadHexBytes(Text_RxData, out data))
                return;
            // The result is logged in the PDO's data list with the time, success or not.
            UInt16 ret = API.PDOWrite(na.CobId, (byte)offset, (byte)data.Length, data);
            na.RxPDOParaPage.pdodatalist.Items.Add(Now() + " Write " + Hex(data, data.Length) + (Check(ret) ? "" : " Error " + ret));
        }

        private void Btn_TxType_Click(object sender, EventArgs e)
        {
            uint type;
            NodeArray na = Current;
            // Type is 0 to 255; the parameters are read again only after a successful set.
            if (ReadBox(Text_TxType, false, 255, out type) && Check(API.PDOTxType(na.CobId, (byte)type)))
                RefreshPDOPara(na);
        }

        private void Btn_TxTimer_Click(object sender, EventArgs e)
        {
            uint timer;
            NodeArray na = Current;
            // Timer 0 to 65535, read back the same way.
            if (ReadBox(Text_TxTimer, false, 65535, out timer) && Check(API.PDOEventTimer(na.CobId, (UInt16)timer)))
                RefreshPDOPara(na);
        }

        private void Btn_TxRead_Click(object sender, EventArgs e)
        {
            byte isnew, length;
            byte[] data = new byte[8];
            NodeArray na = Current;
            // Returns the last data the card holds for this PDO, length bytes of at most 8, with a
            // flag of 1 for data not read before.
            UInt16 ret = API.GetPDOLastData(na.CobId, out isnew, out length, data);
            na.TxPDOParaPage.pdodatalist.Items.Add(Now() + " Read " + (Check(ret) ? Hex(data, length) + (isnew == 1 ? " (new)" : " (old)") : "Error " + ret));
        }

        private void Btn_TxRemote_Click(object sender, EventArgs e)
        {
            byte length;
            byte[] data = new byte[8];
            NodeArray na = Current;
            // Sends a remote request for the PDO and logs the bytes returned.
            UInt16 ret = API.PDORemote(na.CobId, out length, data);
            na.TxPDOParaPage.pdodatalist.Items.Add(Now() + " Remote " + (Check(ret) ? Hex(data, length) : "Error " + ret));
        }
    }
}
