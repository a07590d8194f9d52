/*
 * Wraps two native CANopen master drivers behind one set of instance methods: each wrapper checks
 * Func_Type, calls the I8123W.dll import when it equals 8123 and the I87123.dll import otherwise,
 * and passes the instance's SlotNo and BlockMode along with the caller's arguments. Each driver
 * wrapper catches any exception from the native call and shows a message box; all but the void
 * SetFunctionTimeout then return _01_CPM_DriverError, so callers deal only in numeric codes.
 * InitMaster must run first for a slot: it sets the slot's DelayTime, which EDS_Load and AddNode
 * later pass on, and on success installs the NMT-error and EMCY callbacks. Those callbacks copy
 * event details from the driver into two in-memory ring buffers, which PollingNMTEvent and
 * PollingEMCYEvent drain. SendSYNCMsg compares the driver's cyclic SYNC table before and after a
 * send to keep a start time for each entry in SYNCDate.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace CPMUtility
{
    public class APIClass
    {

        /// <summary>
        /// Selects the driver for every wrapper: exactly 8123 routes calls to the I8123_ imports,
        /// and any other value, including the default 0, routes them to the I87123_ imports. It is
        /// also spliced into the error message text. Set it before the first call, because nothing
        /// here checks that it matches the hardware actually present.
        /// </summary>
        public int Func_Type;
        /// <summary>
        /// Slot passed as the first argument of nearly every driver call. It also indexes
        /// DelayTime, KeptNMTHandle, KeptEMCYHandle and the first dimension of SYNCDate, all sized
        /// 8, so it must stay below 8. A higher value throws IndexOutOfRangeException, and in
        /// InitMaster's switch that happens before the try block, so the exception reaches the
        /// caller.
        /// </summary>
        public byte SlotNo;
        public byte NodeNo;
        public UInt16 CobID;
        public byte Communication;
        /// <summary>
        /// Passed only to I87123_InitMaster as its port argument; the I8123 path never reads it.
        /// </summary>
        public IntPtr Port_Handle;
        public UInt16 Fun_Timeout;
        /// <summary>
        /// Read position of the NMT-error ring buffer. Because it is a byte and the buffers hold
        /// 256 entries, incrementing past 255 wraps to 0 and lands exactly on the first slot again.
        /// </summary>
        byte NMTErr_S_Flag;
        /// <summary>
        /// Write position of the NMT-error ring buffer. The buffer is empty when it equals
        /// NMTErr_S_Flag. UserNMTErrISR advances it, and PollingNMTEvent advances the read
        /// position.
        /// </summary>
        byte NMTErr_E_Flag;
        /// <summary>
        /// Read and write positions of the EMCY ring buffer. They follow the same byte-wrapping
        /// scheme as the NMT-error pair but are kept separately, so the two event streams never
        /// overwrite each other.
        /// </summary>
        byte EMCY_S_Flag;
        byte EMCY_E_Flag;
        /// <summary>
        /// Holds the delegates handed to native code as ISR callbacks. The native side keeps only a
        /// function pointer. Without a managed reference, the garbage collector could reclaim the
        /// delegate while the driver still calls it. The delegates must stay referenced for as long
        /// as the ISRs are installed, one pair for each slot, sized 8 like DelayTime.
        /// </summary>
        NMTErrISR[] KeptNMTHandle = new NMTErrISR[8];
        EMCYISR[] KeptEMCYHandle = new EMCYISR[8];

        //Return Code
        public const Int32 _00_CPM_NoError = 0;
        /// <summary>
        /// Returned by every driver wrapper whose native call throws, for example when the DLL or
        /// one of its entry points cannot be loaded, in addition to any code the driver itself may
        /// return.
        /// </summary>
        public const Int32 _01_CPM_DriverError = 1;
        public const Int32 _03_CPM_SlotNumberErr = 3;
        public const Int32 _05_CPM_ConfigErr = 5;
        public const Int32 _06_CPM_MasterInitErr = 6;
        public const Int32 _07_CPM_MasterNotInit = 7;
        public const Int32 _08_CPM_ListenMode = 8;
        public const Int32 _09_CPM_NodeErr = 9;
        public const Int32 _10_CPM_NodeExist = 10;
        public const Int32 _11_CPM_AddModeErr = 11;
        public const Int32 _12_CPM_TxBusy = 12;
        public const Int32 _13_CPM_UnknowCmd = 13;
        public const Int32 _14_CPM_CmdReceErr = 14;
        /// <summary>
        /// Returned by PollingNMTEvent and PollingEMCYEvent when their ring buffer holds no unread
        /// entry.
        /// </summary>
        public const Int32 _15_CPM_DataEmpty = 15;
        public const Int32 _16_CPM_MemAllocErr = 16;
        public const Int32 _17_CPM_SendCycMsgErr = 17;
        public const Int32 _18_CPM_StatusErr = 18;
        public const Int32 _20_CPM_SetGuardErr = 20;
        public const Int32 _21_CPM_SetHbeatErr = 21;
        public const Int32 _22_CPM_SegLenErr = 22;
        public const Int32 _23_CPM_SegToggleErr = 23;
        public const Int32 _24_CPM_SegWriteErr = 24;
        public const Int32 _25_CPM_Abort = 25;
        public const Int32 _26_CPM_PDOLenErr = 26;
        public const Int32 _27_CPM_COBIDErr = 27;
        public const Int32 _28_CPM_PDOInstErr = 28;
        public const Int32 _29_CPM_PDODynaErr = 29;
        public const Int32 _30_CPM_PDONumErr = 30;
        public const Int32 _31_CPM_PDOSetErr = 31;
        public const Int32 _32_CPM_PDOEntryErr = 32;
        public const Int32 _33_CPM_SetCobIdErr = 33;
        public const Int32 _34_CPM_CycFullErr = 34;
        public const Int32 _35_CPM_Timeout = 35;
        public const Int32 _36_CPM_DataLenErr = 36;
        public const Int32 _40_CPM_Wait = 40;
        public const Int32 _41_CPM_Processing = 41;
        public const Int32 _50_CPM_LoadEDSErr = 50;
        public const Int32 _51_CPM_EDSFormatErr = 51;
        /// <summary>
        /// These two values are event kinds, a separate set from the return codes above; the value
        /// 1 coincides with _01_CPM_DriverError, so only the context where a number is read tells
        /// which meaning applies.
        /// </summary>
        public const Int32 CPM_Node_Guarding_Event = 1;
        public const Int32 CPM_Heartbeat_Event = 2;

        //API DLL I8123W.dll
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetVersion();
        [DllImport("I8123W.dll")]
        public static extern void I8123_SetFunctionTimeout(Byte SlotNo, UInt16 FunTimeout);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetCANStatus(Byte SlotNo, out Byte bStatus);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_InitMaster(Byte SlotNo, Byte Node, Byte BaudRate, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_ShutdownMaster(Byte SlotNo);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_MasterSendBootupMsg(Byte SlotNo, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_SetMasterMode(Byte SlotNo, Byte Mode, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetMasterMode(Byte SlotNo, out Byte Mode, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetFirmwareVersion(Byte SlotNo, out UInt16 Fir_Ver, Byte BlockMode);
        /// <summary>
        /// The string path is marshalled with the default DllImport character set, which for C# is
        /// ANSI, so the driver receives a narrow, null-terminated copy of FilePath.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_EDS_Load(Byte SlotNo, Byte Node, string FilePath, UInt16 DelayTime, UInt16 ResTimeout, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_AddNode(Byte SlotNo, Byte Node, Byte AddMode, UInt16 DelayTime, UInt16 ResTimeout, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemoveNode(Byte SlotNo, Byte Node, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemoveAndResetNode(Byte SlotNo, Byte Node, Byte BlockMode);
        /// <summary>
        /// Parameters marked LPArray, In, Out pass a pointer to the first element of the caller's
        /// array, and whatever the driver writes there is visible after the call. The native side
        /// receives no length, so the caller must allocate an array large enough for everything the
        /// driver may write.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_ScanNode(Byte SlotNo, Byte S_Node, Byte E_Node, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] NodeList, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetNodeList(Byte SlotNo, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] NodeList, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_NMTChangeState(Byte SlotNo, Byte Node, Byte State, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_NMTGetState(Byte SlotNo, Byte Node, out Byte State, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_NMTGuarding(Byte SlotNo, Byte Node, UInt16 GuardTime, Byte LiftTime, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_NMTHeartbeat(Byte SlotNo, Byte Node, UInt16 ProduceTime, UInt16 ConsumeTime, Byte BlockMode);
        /// <summary>
        /// RDLen comes back as the number of bytes the driver placed in RData. RData must already
        /// be allocated large enough, because only its address crosses the boundary.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_SDOReadData(Byte SlotNo, Byte Node, UInt16 Index, Byte SubIndex, out UInt32 RDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] RData, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_SDOReadFile(Byte SlotNo, Byte Node, UInt16 Index, Byte SubIndex, UInt32 Start, UInt32 Len, out UInt32 RDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] RData);
        /// <summary>
        /// Sends TDLen bytes from TData and returns the reply length in RDLen and its bytes in
        /// RData, so the caller supplies both buffers. The public SDOWriteData wrapper takes TDLen
        /// as UInt16 and widens it to this UInt32.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_SDOWriteData(Byte SlotNo, Byte Node, UInt16 Index, Byte SubIndex, UInt32 TDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] TData, out UInt16 RDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] RData, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_SDOAbortTransmit(Byte SlotNo, Byte Node, UInt16 Index, Byte SubIndex, UInt32 TData, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_PDOWrite(Byte SlotNo, UInt16 Cobid, Byte Offset, Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data, Byte BlockMode);
        /// <summary>
        /// The _Fast variants take no BlockMode argument, and none of the instance wrappers below
        /// call them; code that needs them calls these static imports directly.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_PDOWrite_Fast(Byte SlotNo, UInt16 Cobid, Byte Offset, Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_PDORemote(Byte SlotNo, UInt16 Cobid, out Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_PDORemote_Fast(Byte SlotNo, UInt16 Cobid);
        /// <summary>
        /// PDOCnt tells the driver how many COB-IDs to read from the Cobid array, so the array must
        /// hold at least PDOCnt entries.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_SetPDORemotePolling(Byte SlotNo, Byte PDOCnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Cobid, UInt16 PollingTime, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetPDOLastData(Byte SlotNo, UInt16 Cobid, out Byte IsNew, out Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetPDOLastData_Fast(Byte SlotNo, UInt16 Cobid, out Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetMultiPDOData(Byte SlotNo, Byte PDOCnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Cobid, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] IsNew, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetMultiPDOData_Fast(Byte SlotNo, Byte PDOCnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Cobid, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetRxPDOID(Byte SlotNo, Byte Node, out Byte PDO_Cnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Id_List, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetTxPDOID(Byte SlotNo, Byte Node, out Byte PDO_Cnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Id_List, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_InstallPDO(Byte SlotNo, Byte Node, UInt16 Cobid, Byte RxTx, UInt16 PDO_No, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_DynamicPDO(Byte SlotNo, Byte Node, UInt16 Cobid, Byte RxTx, Byte Entry, UInt32 EntryData, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemovePDO(Byte SlotNo, Byte Node, UInt16 Cobid, Byte Entry, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_ChangePDOID(Byte SlotNo, UInt16 Old_Cobid, UInt16 New_Cobid, Byte BlockMode);
        /// <summary>
        /// Several results return through separate out parameters, while the mapping entries are
        /// written into the caller's Map_Data array; Entry_Cnt is the count the driver reports for
        /// them.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetPDOMapInfo(Byte SlotNo, UInt16 Cobid, out UInt16 PDONo, out Byte RxTx, out Byte Tx_Type, out UInt16 Event_Timer, out Byte Entry_Cnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt32[] Map_Data, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_InstallPDO_List(Byte SlotNo, Byte Node, UInt16 Cobid, Byte RxTx, UInt16 PDO_No, Byte Tx_Type, UInt16 Event_Timer, Byte EntryUse, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt32[] EntryData, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemovePDO_List(Byte SlotNo, Byte Node, UInt16 Cobid, Byte Entry, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_PDOUseEntry(Byte SlotNo, UInt16 Cobid, Byte Entry, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_PDOTxType(Byte SlotNo, UInt16 Cobid, Byte Tx_Type, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_PDOEventTimer(Byte SlotNo, UInt16 Cobid, UInt16 Timer, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_ChangeSYNCID(Byte SlotNo, Byte Node, UInt16 Cobid, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_SetSYNC_List(Byte SlotNo, Byte Node, UInt16 Cobid, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetSYNCID(Byte SlotNo, Byte Node, out UInt16 Cobid, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_SendSYNCMsg(Byte SlotNo, UInt16 Cobid, UInt16 Timer, UInt32 Times, Byte BlockMode);
        /// <summary>
        /// Fills three parallel caller-owned arrays, one position per cyclic SYNC entry.
        /// SendSYNCMsg relies on this layout and passes arrays of 5.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetCyclicSYNCInfo(Byte SlotNo, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Cobid, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Timer, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt32[] Times, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_ChangeEMCYID(Byte SlotNo, Byte Node, UInt16 Cobid, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_SetEMCY_List(Byte SlotNo, Byte Node, UInt16 Cobid, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetEMCYID(Byte SlotNo, Byte Node, out UInt16 Cobid, Byte BlockMode);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_ReadLastEMCY(Byte SlotNo, Byte Node, out Byte IsNew, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data, Byte BlockMode);
        /// <summary>
        /// These event getters take no slot input; the driver reports through out parameters which
        /// slot and node the pending event belongs to. The ISR handlers here call GetNMTError and
        /// GetEMCYData this way.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetBootUpNodeAfterAdd(out Byte SlotNo, out Byte Node);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetEMCYData(out Byte SlotNo, out Byte Node, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetNMTError(out Byte SlotNo, out Byte Node, out Byte NMTErrMode);
        /// <summary>
        /// The delegate is marshalled as a native function pointer, and the driver keeps only that
        /// pointer. Whatever delegate is passed must stay referenced from managed code for as long
        /// as it is installed, as InitMaster ensures with KeptNMTHandle and KeptEMCYHandle.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_InstallBootUpISR(Byte SlotNo, BOOTISR My_BOOTISR);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemoveBootUpISR(Byte SlotNo);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_InstallEMCYISR(Byte SlotNo, EMCYISR My_EMCYISR);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemoveEMCYISR(Byte SlotNo);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_InstallNMTErrISR(Byte SlotNo, NMTErrISR My_NMTErrISR);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemoveNMTErrISR(Byte SlotNo);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetMasterReadSDOEvent(out Byte SlotNo, out UInt16 Index, out Byte SubIndex);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetMasterWriteSDOEvent(out Byte SlotNo, out UInt16 Index, out Byte SubIndex, out Byte WLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] WData);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_ResponseMasterSDO(Byte SlotNo, Byte ResType, UInt16 Index, Byte SubIndex, Byte Len, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetMasterRemotePDOEvent(out Byte SlotNo, out UInt16 CobId);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_GetMasterRxPDOEvent(out Byte SlotNo, out UInt16 CobId, out Byte WLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] WData);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_ResponseMasterPDO(Byte SlotNo, UInt16 CobId, Byte Len, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_InstallReadSDOISR(Byte SlotNo, ReadSDOISR My_ReadSDOISR);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemoveReadSDOISR(Byte SlotNo);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_InstallWriteSDOISR(Byte SlotNo, WriteSDOISR My_WriteSDOISR);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemoveWriteSDOISR(Byte SlotNo);
        /// <summary>
        /// These two installers take the general Delegate type instead of RxPDOISR or RemotePDOISR,
        /// so the compiler checks no signature; the same keep-alive rule as for the other ISR
        /// installers applies to whatever delegate is passed.
        /// </summary>
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_InstallRxPDOISR(Byte SlotNo, Delegate RxPDOISR);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemoveRxPDOISR(Byte SlotNo);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_InstallRemotePDOISR(Byte SlotNo, Delegate RemotePDOISR);
        [DllImport("I8123W.dll")]
        public static extern UInt16 I8123_RemoveRemotePDOISR(Byte SlotNo);

        //API DLL I87123.dll
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetVersion();
        /// <summary>
        /// The I87123.dll imports mirror the I8123W.dll set one for one, with the same parameters
        /// and order, so each wrapper can swap the prefix based on Func_Type alone.
        /// </summary>
        [DllImport("I87123.dll")]
        public static extern void I87123_SetFunctionTimeout(Byte SlotNo, UInt16 FunTimeout);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetCANStatus(Byte SlotNo, out Byte bStatus);
        /// <summary>
        /// InitMaster is the only I87123 import whose signature differs from its I8123 counterpart:
        /// it takes an extra IntPtr port argument, which the wrapper fills from Port_Handle.
        /// </summary>
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_InitMaster(Byte SlotNo, IntPtr ComPort0, Byte Node, Byte BaudRate, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_ShutdownMaster(Byte SlotNo);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_MasterSendBootupMsg(Byte SlotNo, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_SetMasterMode(Byte SlotNo, Byte Mode, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetMasterMode(Byte SlotNo, out Byte Mode, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetFirmwareVersion(Byte SlotNo, out UInt16 Fir_Ver, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_EDS_Load(Byte SlotNo, Byte Node, string FilePath, UInt16 DelayTime, UInt16 ResTimeout, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_AddNode(Byte SlotNo, Byte Node, Byte AddMode, UInt16 DelayTime, UInt16 ResTimeout, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemoveNode(Byte SlotNo, Byte Node, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemoveAndResetNode(Byte SlotNo, Byte Node, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_ScanNode(Byte SlotNo, Byte S_Node, Byte E_Node, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] NodeList, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetNodeList(Byte SlotNo, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] NodeList, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_NMTChangeState(Byte SlotNo, Byte Node, Byte State, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_NMTGetState(Byte SlotNo, Byte Node, out Byte State, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_NMTGuarding(Byte SlotNo, Byte Node, UInt16 GuardTime, Byte LiftTime, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_NMTHeartbeat(Byte SlotNo, Byte Node, UInt16 ProduceTime, UInt16 ConsumeTime, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_SDOReadData(Byte SlotNo, Byte Node, UInt16 Index, Byte SubIndex, out UInt32 RDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] RData, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_SDOReadFile(Byte SlotNo, Byte Node, UInt16 Index, Byte SubIndex, UInt32 Start, UInt32 Len, out UInt32 RDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] RData);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_SDOWriteData(Byte SlotNo, Byte Node, UInt16 Index, Byte SubIndex, UInt32 TDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] TData, out UInt16 RDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] RData, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_SDOAbortTransmit(Byte SlotNo, Byte Node, UInt16 Index, Byte SubIndex, UInt32 TData, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_PDOWrite(Byte SlotNo, UInt16 Cobid, Byte Offset, Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_PDOWrite_Fast(Byte SlotNo, UInt16 Cobid, Byte Offset, Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_PDORemote(Byte SlotNo, UInt16 Cobid, out Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_PDORemote_Fast(Byte SlotNo, UInt16 Cobid);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_SetPDORemotePolling(Byte SlotNo, Byte PDOCnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Cobid, UInt16 PollingTime, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetPDOLastData(Byte SlotNo, UInt16 Cobid, out Byte IsNew, out Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetPDOLastData_Fast(Byte SlotNo, UInt16 Cobid, out Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetMultiPDOData(Byte SlotNo, Byte PDOCnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Cobid, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] IsNew, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetMultiPDOData_Fast(Byte SlotNo, Byte PDOCnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Cobid, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetRxPDOID(Byte SlotNo, Byte Node, out Byte PDO_Cnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Id_List, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetTxPDOID(Byte SlotNo, Byte Node, out Byte PDO_Cnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Id_List, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_InstallPDO(Byte SlotNo, Byte Node, UInt16 Cobid, Byte RxTx, UInt16 PDO_No, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_DynamicPDO(Byte SlotNo, Byte Node, UInt16 Cobid, Byte RxTx, Byte Entry, UInt32 EntryData, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemovePDO(Byte SlotNo, Byte Node, UInt16 Cobid, Byte Entry, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_ChangePDOID(Byte SlotNo, UInt16 Old_Cobid, UInt16 New_Cobid, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetPDOMapInfo(Byte SlotNo, UInt16 Cobid, out UInt16 PDONo, out Byte RxTx, out Byte Tx_Type, out UInt16 Event_Timer, out Byte Entry_Cnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt32[] Map_Data, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_InstallPDO_List(Byte SlotNo, Byte Node, UInt16 Cobid, Byte RxTx, UInt16 PDO_No, Byte Tx_Type, UInt16 Event_Timer, Byte EntryUse, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt32[] EntryData, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemovePDO_List(Byte SlotNo, Byte Node, UInt16 Cobid, Byte Entry, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_PDOUseEntry(Byte SlotNo, UInt16 Cobid, Byte Entry, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_PDOTxType(Byte SlotNo, UInt16 Cobid, Byte Tx_Type, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_PDOEventTimer(Byte SlotNo, UInt16 Cobid, UInt16 Timer, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_ChangeSYNCID(Byte SlotNo, Byte Node, UInt16 Cobid, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_SetSYNC_List(Byte SlotNo, Byte Node, UInt16 Cobid, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetSYNCID(Byte SlotNo, Byte Node, out UInt16 Cobid, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_SendSYNCMsg(Byte SlotNo, UInt16 Cobid, UInt16 Timer, UInt32 Times, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetCyclicSYNCInfo(Byte SlotNo, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Cobid, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Timer, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt32[] Times, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_ChangeEMCYID(Byte SlotNo, Byte Node, UInt16 Cobid, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_SetEMCY_List(Byte SlotNo, Byte Node, UInt16 Cobid, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetEMCYID(Byte SlotNo, Byte Node, out UInt16 Cobid, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_ReadLastEMCY(Byte SlotNo, Byte Node, out Byte IsNew, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data, Byte BlockMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetBootUpNodeAfterAdd(out Byte SlotNo, out Byte Node);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetEMCYData(out Byte SlotNo, out Byte Node, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetNMTError(out Byte SlotNo, out Byte Node, out Byte NMTErrMode);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_InstallBootUpISR(Byte SlotNo, BOOTISR My_BOOTISR);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemoveBootUpISR(Byte SlotNo);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_InstallEMCYISR(Byte SlotNo, EMCYISR My_EMCYISR);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemoveEMCYISR(Byte SlotNo);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_InstallNMTErrISR(Byte SlotNo, NMTErrISR My_NMTErrISR);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemoveNMTErrISR(Byte SlotNo);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetMasterReadSDOEvent(out Byte SlotNo, out UInt16 Index, out Byte SubIndex);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetMasterWriteSDOEvent(out Byte SlotNo, out UInt16 Index, out Byte SubIndex, out Byte WLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] WData);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_ResponseMasterSDO(Byte SlotNo, Byte ResType, UInt16 Index, Byte SubIndex, Byte Len, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetMasterRemotePDOEvent(out Byte SlotNo, out UInt16 CobId);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_GetMasterRxPDOEvent(out Byte SlotNo, out UInt16 CobId, out Byte WLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] WData);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_ResponseMasterPDO(Byte SlotNo, UInt16 CobId, Byte Len, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_InstallReadSDOISR(Byte SlotNo, ReadSDOISR My_ReadSDOISR);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemoveReadSDOISR(Byte SlotNo);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_InstallWriteSDOISR(Byte SlotNo, WriteSDOISR My_WriteSDOISR);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemoveWriteSDOISR(Byte SlotNo);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_InstallRxPDOISR(Byte SlotNo, Delegate RxPDOISR);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemoveRxPDOISR(Byte SlotNo);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_InstallRemotePDOISR(Byte SlotNo, Delegate RemotePDOISR);
        [DllImport("I87123.dll")]
        public static extern UInt16 I87123_RemoveRemotePDOISR(Byte SlotNo);

        //API DLL I8120.dll
        [DllImport("I8120.dll")]
        public static extern UInt16 I8120_GetDllVersion();

        //API CLASS INCLUDE CLASS DEFINITION
        public delegate void BOOTISR();
        /// <summary>
        /// All ISR delegates are parameterless and return nothing, so a callback only learns that
        /// an event occurred. UserNMTErrISR and UserEMCYISR then fetch the details with the
        /// matching driver getter.
        /// </summary>
        public delegate void EMCYISR();
        public delegate void NMTErrISR();
        public delegate void ReadSDOISR();
        public delegate void WriteSDOISR();
        public delegate void RxPDOISR();
        public delegate void RemotePDOISR();

        /// <summary>
        /// Takes the single character at index 5 of str and parses it as a decimal byte, so a
        /// string whose sixth character is 3 gives slot 3. A string shorter than 6 characters
        /// throws ArgumentOutOfRangeException, and a non-digit throws FormatException; neither is
        /// caught here.
        /// </summary>
        public Byte GetSlot(string str)
        {
            return Convert.ToByte(str.Substring(5, 1));
        }
        /// <summary>
        /// Parses the three characters at indexes 6 to 8 as a decimal byte, so "012" in that
        /// position gives 12. The string needs at least 9 characters. Values above 255 throw
        /// OverflowException, and non-numeric text throws FormatException; neither is caught here.
        /// </summary>
        public Byte GetNode(string str)
        {
            return Convert.ToByte(str.Substring(6, 3));
        }
        /// <summary>
        /// The result is the driver's version value on success. If the import throws, the catch
        /// shows a box and returns _01_CPM_DriverError, which is the numeric value 1.
        /// </summary>
        public UInt16 GetVersion()
        {
            // The bare catch handles every exception type, including DllNotFoundException and
            // EntryPointNotFoundException, which are thrown on the first call when the selected
            // DLL or export cannot be found.
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetVersion();
                else
                    return I87123_GetVersion();
            }
            catch
            {
                // The message and caption are built from Func_Type, so any value other than 8123
                // names that number in the DLL text, even though the I87123 imports were the ones
                // called.
                MessageBox.Show("Function I" + Func_Type + "_GetVersion broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Applies to the slot in the SlotNo field. The imports return nothing, so the only sign of
        /// failure is the message box shown by the catch; the caller gets no code back.
        /// </summary>
        public void SetFunctionTimeout(UInt16 FunTimeout)
        {
            try
            {
                if (Func_Type == 8123)
                    I8123_SetFunctionTimeout(SlotNo, FunTimeout);
                else
                    I87123_SetFunctionTimeout(SlotNo, FunTimeout);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "SetFunctionTimeout broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Default final argument for most wrappers. EDS_Load, AddNode and ScanNode ignore it and
        /// always pass 0, so changing this field does not affect those three calls.
        /// </summary>
        public Byte BlockMode = 1;
        /// <summary>
        /// One delay value per slot, filled by InitMaster's BaudRate switch and passed to EDS_Load
        /// and AddNode. Until InitMaster runs for a slot, its entry stays 0.
        /// </summary>
        public UInt16[] DelayTime = new UInt16[8];
        /// <summary>
        /// Passed unchanged as the response timeout to EDS_Load and AddNode; other wrappers do not
        /// use it.
        /// </summary>
        public UInt16 ResTimeout = 200;
        /// <summary>
        /// Three parallel 256-entry rings indexed by NMTErr_E_Flag on write and NMTErr_S_Flag on
        /// read, so one index addresses the slot, node and mode of the same event. Because a byte
        /// index can reach exactly 256 positions, no bounds check is needed.
        /// </summary>
        byte[] NMTErr_Slot = new byte[256];
        byte[] NMTErr_Node = new byte[256];
        byte[] NMTErr_Mode = new byte[256];
        /// <summary>
        /// EMCY rings laid out like the NMT-error rings. EMCY_Data keeps the 8 payload bytes of
        /// each event in the row selected by the shared index.
        /// </summary>
        byte[] EMCY_Slot = new byte[256];
        byte[] EMCY_Node = new byte[256];
        byte[,] EMCY_Data = new byte[256, 8];

        /// <summary>
        /// Installed as the NMT-error callback by InitMaster. Each call asks the driver for the
        /// pending error's slot, node and mode and appends them to the NMT-error ring. Entries are
        /// never removed here; PollingNMTEvent consumes them.
        /// </summary>
        private void UserNMTErrISR()
        {
            try
            {
                Byte _Slot;
                Byte _Node;
                Byte _Mode;
                // The getter is chosen by Func_Type like every wrapper. Its return code is not
                // checked, so the values the driver writes to the out parameters are queued
                // whatever the result.
                if (Func_Type == 8123)
                    I8123_GetNMTError(out _Slot, out _Node, out _Mode);
                else
                    I87123_GetNMTError(out _Slot, out _Node, out _Mode);
                // Writes go to the current write position before it advances, so the entry at the
                // old NMTErr_E_Flag holds the newest event.
                NMTErr_Slot[NMTErr_E_Flag] = _Slot;
                NMTErr_Node[NMTErr_E_Flag] = _Node;
                NMTErr_Mode[NMTErr_E_Flag] = _Mode;
                // The byte increment wraps from 255 to 0, which is why the rings are exactly 256
                // long.
                NMTErr_E_Flag++;
                // If the write position has caught up with the read position, the ring is full:
                // advancing the read position drops the oldest unread entry, so at most 255 events
                // are kept. For example, with S=0 and 255 events stored, E=255; a 256th event
                // writes at 255, E wraps to 0, equals S, and S moves to 1.
                if (NMTErr_S_Flag == NMTErr_E_Flag)
                    NMTErr_S_Flag++;
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "GetNMTError broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Installed as the EMCY callback by InitMaster. Each call fetches the slot, node and 8
        /// data bytes of the pending EMCY message and appends them to the EMCY ring, with the same
        /// full-buffer rule as UserNMTErrISR.
        /// </summary>
        private void UserEMCYISR()
        {
            Byte _Slot;
            Byte _Node;
            // A new 8-byte buffer is allocated each time, and the driver fills it through the
            // array pointer. Only these 8 bytes are copied into EMCY_Data.
            Byte[] _Data = new byte[8];
            try
            {
                if (Func_Type == 8123)
                    I8123_GetEMCYData(out _Slot, out _Node, _Data);
                else
                    I87123_GetEMCYData(out _Slot, out _Node, _Data);
                EMCY_Slot[EMCY_E_Flag] = _Slot;
                EMCY_Node[EMCY_E_Flag] = _Node;
                // Copies the payload into the row at the current write position. The position
                // advances only after all 8 bytes are in place, so a row is always complete before
                // it counts as written.
                for (UInt16 i = 0; i < 8; i++)
                    EMCY_Data[EMCY_E_Flag, i] = _Data[i];
                EMCY_E_Flag++;
                // Full ring: the oldest unread EMCY entry is dropped so the write position never
                // sits on an unread entry, keeping at most 255 entries.
                if (EMCY_S_Flag == EMCY_E_Flag)
                    EMCY_S_Flag++;
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetEMCYData broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Must be called before the other wrappers for this slot. It records the slot's DelayTime
        /// from BaudRate, then initialises the master through the driver chosen by Func_Type. Only
        /// when that returns _00_CPM_NoError are the NMT-error and EMCY callbacks installed. The
        /// method returns the initialisation code; the results of the two install calls are not
        /// included.
        /// </summary>
        public UInt16 InitMaster(Byte Node, Byte BaudRate)
        {
            UInt16 _Ret;

            // Maps the BaudRate code to a delay, with lower codes getting longer delays: 0 gives
            // 15, 1 gives 7, 2 gives 3, 3 and 4 give 1, and 5 to 7 give 0. Any other code leaves
            // the slot's previous DelayTime unchanged.
            switch (BaudRate)
            {
                case 0:
                    DelayTime[SlotNo] = 15;
                    break;
                case 1:
                    DelayTime[SlotNo] = 7;
                    break;
                case 2:
                    DelayTime[SlotNo] = 3;
                    break;
                case 3:
                    DelayTime[SlotNo] = 1;
                    break;
                case 4:
                    DelayTime[SlotNo] = 1;
                    break;
                case 5:
                    DelayTime[SlotNo] = 0;
                    break;
                case 6:
                    DelayTime[SlotNo] = 0;
                    break;
                case 7:
                    DelayTime[SlotNo] = 0;
                    break;
            }

            // The switch runs outside this try, so only the driver and callback calls below are
            // guarded by the message box and the _01_CPM_DriverError return.
            try
            {
                if (Func_Type == 8123)
                {
                    _Ret = I8123_InitMaster(SlotNo, Node, BaudRate, BlockMode);

                    // Callbacks are installed only after a successful init, so a failed init
                    // leaves the slot with no NMT-error or EMCY handler from this class.
                    if (_Ret == _00_CPM_NoError)
                    {
                        // The method groups are turned into delegates and stored before
                        // installation. The array reference keeps each delegate alive while the
                        // driver holds only its native pointer; reinitialising the slot replaces
                        // the stored pair.
                        KeptNMTHandle[SlotNo] = UserNMTErrISR;
                        KeptEMCYHandle[SlotNo] = UserEMCYISR;
                        I8123_InstallNMTErrISR(SlotNo, KeptNMTHandle[SlotNo]);
                        I8123_InstallEMCYISR(SlotNo, KeptEMCYHandle[SlotNo]);
                    }
                    return _Ret;
                }
                else
                {
                    // Same sequence as the I8123 branch, except that the port handle is passed as
                    // the extra second argument.
                    _Ret = I87123_InitMaster(SlotNo, Port_Handle, Node, BaudRate, BlockMode);

                    if (_Ret == _00_CPM_NoError)
                    {
                        KeptNMTHandle[SlotNo] = UserNMTErrISR;
                        KeptEMCYHandle[SlotNo] = UserEMCYISR;
                        I87123_InstallNMTErrISR(SlotNo, KeptNMTHandle[SlotNo]);
                        I87123_InstallEMCYISR(SlotNo, KeptEMCYHandle[SlotNo]);
                    }
                    return _Ret;
                }
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_InitMaster broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Removes the oldest NMT-error event from the ring and returns it through Slot, Node and
        /// Mode. It returns _15_CPM_DataEmpty when the ring is empty. The ring collects events from
        /// every slot the callback is installed on, so the returned Slot identifies the source.
        /// </summary>
        public UInt16 PollingNMTEvent(Int32 Type, Byte SlotNo, out Byte Slot, out Byte Node, out Byte Mode)
        {
            // All out parameters get 0 before the empty check, so the empty path returns defined
            // values and satisfies C#'s rule that out parameters are assigned before returning.
            Slot = 0;
            Node = 0;
            Mode = 0;
            // Equal read and write positions mean no unread entry, because the ISR's full-buffer
            // rule prevents them from meeting while data remains.
            if (NMTErr_E_Flag == NMTErr_S_Flag)
                return _15_CPM_DataEmpty;
            Slot = NMTErr_Slot[NMTErr_S_Flag];
            Node = NMTErr_Node[NMTErr_S_Flag];
            Mode = NMTErr_Mode[NMTErr_S_Flag];
            // Advancing the read position consumes the entry; the byte wraps from 255 to 0 in step
            // with the write side.
            NMTErr_S_Flag++;
            return _00_CPM_NoError;
        }
        /// <summary>
        /// Dequeues the oldest EMCY event into Slot, Node and the caller's Data array, or returns
        /// _15_CPM_DataEmpty. Data must be non-null and hold at least 8 bytes, since it is indexed
        /// without a check and no exception is caught here.
        /// </summary>
        public UInt16 PollingEMCYEvent(Int32 Type, Byte SlotNo, out Byte Slot, out Byte Node, Byte[] Data)
        {
            Slot = 0;
            Node = 0;
            // On the empty path only Data[0] is reset; bytes 1 to 7 keep whatever the caller's
            // array held.
            Data[0] = 0;
            if (EMCY_E_Flag == EMCY_S_Flag)
                return _15_CPM_DataEmpty;
            Slot = EMCY_Slot[EMCY_S_Flag];
            Node = EMCY_Node[EMCY_S_Flag];
            // Copies the stored 8-byte payload of the entry at the read position before that
            // position advances.
            for (UInt16 i = 0; i < 8; i++)
                Data[i] = EMCY_Data[EMCY_S_Flag, i];
            EMCY_S_Flag++;
            return _00_CPM_NoError;
        }
        /// <summary>
        /// Shuts down the master on SlotNo. KeptNMTHandle and KeptEMCYHandle keep their delegates
        /// afterwards, so they stay referenced until InitMaster replaces them or the instance is
        /// collected.
        /// </summary>
        public UInt16 ShutdownMaster()
        {

            try
            {
                if (Func_Type == 8123)
                    return I8123_ShutdownMaster(SlotNo);
                else
                    return I87123_ShutdownMaster(SlotNo);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_ShutdownMaster broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Passes Mode and BlockMode to the selected driver for SlotNo and returns its code
        /// unchanged, or _01_CPM_DriverError if the call throws.
        /// </summary>
        public UInt16 SetMasterMode(Byte Mode)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_SetMasterMode(SlotNo, Mode, BlockMode);
                else
                    return I87123_SetMasterMode(SlotNo, Mode, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_SetMasterMode broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Reads the master mode of SlotNo into Mode.
        /// </summary>
        public UInt16 GetMasterMode(out Byte Mode)
        {
            // Mode is set before the call so it has a defined value (0) when the catch path
            // returns without the driver writing it. The other wrappers with out parameters preset
            // them for the same reason.
            Mode = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetMasterMode(SlotNo, out Mode, BlockMode);
                else
                    return I87123_GetMasterMode(SlotNo, out Mode, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetMasterMode broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Reads the firmware version of SlotNo into Fir_Ver, which stays 0 if the call throws.
        /// </summary>
        public UInt16 GetFirmwareVersion(out UInt16 Fir_Ver)
        {
            Fir_Ver = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetFirmwareVersion(SlotNo, out Fir_Ver, BlockMode);
                else
                    return I87123_GetFirmwareVersion(SlotNo, out Fir_Ver, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetFirmwareVersion broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Loads an EDS file for Node, passing the slot's DelayTime from InitMaster and the
        /// ResTimeout field. The block-mode argument is always 0 here, whatever BlockMode holds.
        /// </summary>
        public UInt16 EDS_Load(Byte Node, string FilePath)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_EDS_Load(SlotNo, Node, FilePath, DelayTime[SlotNo], ResTimeout, 0);
                else
                    return I87123_EDS_Load(SlotNo, Node, FilePath, DelayTime[SlotNo], ResTimeout, 0);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_EDS_Load broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Adds Node in AddMode with the same fixed arguments as EDS_Load: the slot's DelayTime,
        /// ResTimeout and a block-mode argument of 0. Calling it before InitMaster passes a
        /// DelayTime of 0.
        /// </summary>
        public UInt16 AddNode(Byte Node, Byte AddMode)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_AddNode(SlotNo, Node, AddMode, DelayTime[SlotNo], ResTimeout, 0);
                else
                    return I87123_AddNode(SlotNo, Node, AddMode, DelayTime[SlotNo], ResTimeout, 0);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_AddNode broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Removes Node from SlotNo using the shared BlockMode.
        /// </summary>
        public UInt16 RemoveNode(Byte Node)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_RemoveNode(SlotNo, Node, BlockMode);
                else
                    return I87123_RemoveNode(SlotNo, Node, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_RemoveNode broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Scans nodes S_Node through E_Node, always with block mode 0. The driver writes its
        /// results into the caller's NodeList, which must be large enough for that range. The
        /// MarshalAs and In/Out attributes on this managed method have no marshalling effect; they
        /// matter only on the import it forwards to.
        /// </summary>
        public UInt16 ScanNode(Byte S_Node, Byte E_Node, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] NodeList)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_ScanNode(SlotNo, S_Node, E_Node, NodeList, 0);
                else
                    return I87123_ScanNode(SlotNo, S_Node, E_Node, NodeList, 0);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_ScanNode broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Fills the caller's NodeList with the driver's list for SlotNo; as with ScanNode, the
        /// caller chooses the array size.
        /// </summary>
        public UInt16 GetNodeList([MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] NodeList)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetNodeList(SlotNo, NodeList, BlockMode);
                else
                    return I87123_GetNodeList(SlotNo, NodeList, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetNodeList broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Asks the driver to move Node to State on SlotNo and returns the driver's code.
        /// </summary>
        public UInt16 NMTChangeState(Byte Node, Byte State)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_NMTChangeState(SlotNo, Node, State, BlockMode);
                else
                    return I87123_NMTChangeState(SlotNo, Node, State, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_NMTChangeState broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Reads Node's state into State, which stays 0 if the call throws.
        /// </summary>
        public UInt16 NMTGetState(Byte Node, out Byte State)
        {
            State = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_NMTGetState(SlotNo, Node, out State, BlockMode);
                else
                    return I87123_NMTGetState(SlotNo, Node, out State, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_NMTGetState broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Forwards GuardTime and LiftTime for Node unchanged; no range is checked here.
        /// </summary>
        public UInt16 NMTGuarding(Byte Node, UInt16 GuardTime, Byte LiftTime)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_NMTGuarding(SlotNo, Node, GuardTime, LiftTime, BlockMode);
                else
                    return I87123_NMTGuarding(SlotNo, Node, GuardTime, LiftTime, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_NMTGuarding broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Forwards ProduceTime and ConsumeTime for Node unchanged; no range is checked here.
        /// </summary>
        public UInt16 NMTHeartbeat(Byte Node, UInt16 ProduceTime, UInt16 ConsumeTime)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_NMTHeartbeat(SlotNo, Node, ProduceTime, ConsumeTime, BlockMode);
                else
                    return I87123_NMTHeartbeat(SlotNo, Node, ProduceTime, ConsumeTime, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_NMTHeartbeat broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Reads the object at Index and SubIndex of Node into RData and reports the byte count in
        /// RDLen. RData must be allocated by the caller, large enough for the reply.
        /// </summary>
        public UInt16 SDOReadData(Byte Node, UInt16 Index, Byte SubIndex, out UInt32 RDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] RData)
        {
            RDLen = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_SDOReadData(SlotNo, Node, Index, SubIndex, out RDLen, RData, BlockMode);
                else
                    return I87123_SDOReadData(SlotNo, Node, Index, SubIndex, out RDLen, RData, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_SDOReadData broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Writes TDLen bytes of TData to Index and SubIndex of Node. Any reply comes back in
        /// RData, with its length in RDLen, which is 0 if the call throws.
        /// </summary>
        public UInt16 SDOWriteData(Byte Node, UInt16 Index, Byte SubIndex, UInt16 TDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] TData, out UInt16 RDLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] RData)
        {
            RDLen = 0;
            try
            {
                // TDLen is widened from UInt16 to the UInt32 the import expects, so no value can
                // be lost in this conversion.
                if (Func_Type == 8123)
                    return I8123_SDOWriteData(SlotNo, Node, Index, SubIndex, TDLen, TData, out RDLen, RData, BlockMode);
                else
                    return I87123_SDOWriteData(SlotNo, Node, Index, SubIndex, TDLen, TData, out RDLen, RData, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_SDOWriteData broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Passes TData as the 32-bit value sent with the abort for Index and SubIndex of Node.
        /// </summary>
        public UInt16 SDOAbortTransmit(Byte Node, UInt16 Index, Byte SubIndex, UInt32 TData)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_SDOAbortTransmit(SlotNo, Node, Index, SubIndex, TData, BlockMode);
                else
                    return I87123_SDOAbortTransmit(SlotNo, Node, Index, SubIndex, TData, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_SDOAbortTransmit broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Writes DLen bytes of Data for Cobid starting at Offset, using the blocking form of the
        /// driver call with BlockMode.
        /// </summary>
        public UInt16 PDOWrite(UInt16 Cobid, Byte Offset, Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_PDOWrite(SlotNo, Cobid, Offset, DLen, Data, BlockMode);
                else
                    return I87123_PDOWrite(SlotNo, Cobid, Offset, DLen, Data, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_PDOWrite broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Requests the PDO on Cobid and returns its length in DLen and its bytes in the caller's
        /// Data array.
        /// </summary>
        public UInt16 PDORemote(UInt16 Cobid, out Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data)
        {
            DLen = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_PDORemote(SlotNo, Cobid, out DLen, Data, BlockMode);
                else
                    return I87123_PDORemote(SlotNo, Cobid, out DLen, Data, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_PDORemote broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Returns the last data the driver holds for Cobid; the driver sets IsNew and DLen and
        /// fills Data.
        /// </summary>
        public UInt16 GetPDOLastData(UInt16 Cobid, out Byte IsNew, out Byte DLen, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data)
        {
            IsNew = 0;
            DLen = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetPDOLastData(SlotNo, Cobid, out IsNew, out DLen, Data, BlockMode);
                else
                    return I87123_GetPDOLastData(SlotNo, Cobid, out IsNew, out DLen, Data, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetPDOLastData broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// The driver writes PDO_Cnt COB-IDs into Id_List, which the caller allocates without
        /// knowing the count in advance, so it must be sized for the largest possible count.
        /// </summary>
        public UInt16 GetRxPDOID(Byte Node, out Byte PDO_Cnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Id_List)
        {
            PDO_Cnt = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetRxPDOID(SlotNo, Node, out PDO_Cnt, Id_List, BlockMode);
                else
                    return I87123_GetRxPDOID(SlotNo, Node, out PDO_Cnt, Id_List, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetRxPDOID broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Counterpart of GetRxPDOID for Node's transmit PDOs, with the same sizing rule for
        /// Id_List.
        /// </summary>
        public UInt16 GetTxPDOID(Byte Node, out Byte PDO_Cnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Id_List)
        {
            PDO_Cnt = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetTxPDOID(SlotNo, Node, out PDO_Cnt, Id_List, BlockMode);
                else
                    return I87123_GetTxPDOID(SlotNo, Node, out PDO_Cnt, Id_List, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetTxPDOID broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Installs PDO number PDO_No on Cobid for Node; RxTx selects the direction as the driver
        /// defines it.
        /// </summary>
        public UInt16 InstallPDO(Byte Node, UInt16 Cobid, Byte RxTx, UInt16 PDO_No)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_InstallPDO(SlotNo, Node, Cobid, RxTx, PDO_No, BlockMode);
                else
                    return I87123_InstallPDO(SlotNo, Node, Cobid, RxTx, PDO_No, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_InstallPDO broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Sets mapping entry Entry of the PDO on Cobid to EntryData, forwarded unchanged as a
        /// 32-bit value.
        /// </summary>
        public UInt16 DynamicPDO(Byte Node, UInt16 Cobid, Byte RxTx, Byte Entry, UInt32 EntryData)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_DynamicPDO(SlotNo, Node, Cobid, RxTx, Entry, EntryData, BlockMode);
                else
                    return I87123_DynamicPDO(SlotNo, Node, Cobid, RxTx, Entry, EntryData, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_DynamicPDO broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Removes Entry from the PDO on Cobid for Node.
        /// </summary>
        public UInt16 RemovePDO(Byte Node, UInt16 Cobid, Byte Entry)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_RemovePDO(SlotNo, Node, Cobid, Entry, BlockMode);
                else
                    return I87123_RemovePDO(SlotNo, Node, Cobid, Entry, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_RemovePDO broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Moves the PDO from Old_Cobid to New_Cobid on SlotNo.
        /// </summary>
        public UInt16 ChangePDOID(UInt16 Old_Cobid, UInt16 New_Cobid)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_ChangePDOID(SlotNo, Old_Cobid, New_Cobid, BlockMode);
                else
                    return I87123_ChangePDOID(SlotNo, Old_Cobid, New_Cobid, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_ChangePDOID broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// All five scalar out parameters are zeroed first, so every one has a defined value on the
        /// catch path. Map_Data receives Entry_Cnt entries and must be sized by the caller.
        /// </summary>
        public UInt16 GetPDOMapInfo(UInt16 Cobid, out UInt16 PDONo, out Byte RxTx, out Byte Tx_Type, out UInt16 Event_Timer, out Byte Entry_Cnt, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt32[] Map_Data)
        {
            PDONo = 0;
            RxTx = 0;
            Tx_Type = 0;
            Event_Timer = 0;
            Entry_Cnt = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetPDOMapInfo(SlotNo, Cobid, out PDONo, out RxTx, out Tx_Type, out Event_Timer, out Entry_Cnt, Map_Data, BlockMode);
                else
                    return I87123_GetPDOMapInfo(SlotNo, Cobid, out PDONo, out RxTx, out Tx_Type, out Event_Timer, out Entry_Cnt, Map_Data, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetPDOMapInfo broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Installs a PDO together with its transmission type, event timer and mapping entries in
        /// one call. EntryUse and the caller's EntryData array are forwarded together, so the array
        /// must hold the entries that EntryUse refers to.
        /// </summary>
        public UInt16 InstallPDO_List(Byte Node, UInt16 Cobid, Byte RxTx, UInt16 PDO_No, Byte Tx_Type, UInt16 Event_Timer, Byte EntryUse, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt32[] EntryData)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_InstallPDO_List(SlotNo, Node, Cobid, RxTx, PDO_No, Tx_Type, Event_Timer, EntryUse, EntryData, BlockMode);
                else
                    return I87123_InstallPDO_List(SlotNo, Node, Cobid, RxTx, PDO_No, Tx_Type, Event_Timer, EntryUse, EntryData, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_InstallPDO_List broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// List form of RemovePDO, with the same arguments.
        /// </summary>
        public UInt16 RemovePDO_List(Byte Node, UInt16 Cobid, Byte Entry)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_RemovePDO_List(SlotNo, Node, Cobid, Entry, BlockMode);
                else
                    return I87123_RemovePDO_List(SlotNo, Node, Cobid, Entry, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_RemovePDO_List broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Sets the number of mapping entries in use for the PDO on Cobid.
        /// </summary>
        public UInt16 PDOUseEntry(UInt16 Cobid, Byte Entry)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_PDOUseEntry(SlotNo, Cobid, Entry, BlockMode);
                else
                    return I87123_PDOUseEntry(SlotNo, Cobid, Entry, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_PDOUseEntry broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Sets the transmission type of the PDO on Cobid.
        /// </summary>
        public UInt16 PDOTxType(UInt16 Cobid, Byte Tx_Type)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_PDOTxType(SlotNo, Cobid, Tx_Type, BlockMode);
                else
                    return I87123_PDOTxType(SlotNo, Cobid, Tx_Type, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_PDOTxType broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Sets the event timer of the PDO on Cobid to Timer.
        /// </summary>
        public UInt16 PDOEventTimer(UInt16 Cobid, UInt16 Timer)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_PDOEventTimer(SlotNo, Cobid, Timer, BlockMode);
                else
                    return I87123_PDOEventTimer(SlotNo, Cobid, Timer, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_PDOEventTimer broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Sets the SYNC COB-ID used by Node to Cobid.
        /// </summary>
        public UInt16 ChangeSYNCID(Byte Node, UInt16 Cobid)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_ChangeSYNCID(SlotNo, Node, Cobid, BlockMode);
                else
                    return I87123_ChangeSYNCID(SlotNo, Node, Cobid, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_ChangeSYNCID broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// List form of ChangeSYNCID, with the same arguments.
        /// </summary>
        public UInt16 SetSYNC_List(Byte Node, UInt16 Cobid)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_SetSYNC_List(SlotNo, Node, Cobid, BlockMode);
                else
                    return I87123_SetSYNC_List(SlotNo, Node, Cobid, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_SetSYNC_List broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Reads Node's SYNC COB-ID into Cobid, which is 0 if the call throws.
        /// </summary>
        public UInt16 GetSYNCID(Byte Node, out UInt16 Cobid)
        {
            Cobid = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetSYNCID(SlotNo, Node, out Cobid, BlockMode);
                else
                    return I87123_GetSYNCID(SlotNo, Node, out Cobid, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetSYNCID broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }

        /// <summary>
        /// Start time, as "HH:mm:ss" text, of each cyclic SYNC entry for each slot: rows are slots
        /// 0 to 7 and columns are the five table positions returned by GetCyclicSYNCInfo. Cells
        /// start as null; SendSYNCMsg writes times, moves them when entries shift, and writes an
        /// empty string when the last entry disappears.
        /// </summary>
        public string[,] SYNCDate = new string[8, 5];
        /// <summary>
        /// Sends a SYNC message through the driver and then updates SYNCDate so each timestamp
        /// stays next to its table entry. It reads the cyclic SYNC table before and after the send
        /// and compares them position by position. Any non-zero code from the first read, the send
        /// or the second read is returned at once, and the remaining steps, including the SYNCDate
        /// update, are skipped.
        /// </summary>
        public UInt16 SendSYNCMsg(UInt16 Cobid, UInt16 Timer, UInt32 Times)
        {
            UInt16 _Ret;
            // The first snapshot is taken before the send, so the comparison can tell whether the
            // send added, kept or removed an entry. Five elements match the five SYNCDate columns.
            UInt16[] IniCobid = new UInt16[5];
            UInt16[] IniTimer = new UInt16[5];
            UInt32[] IniTimes = new UInt32[5];

            UInt16[] CurCobid = new UInt16[5];
            UInt16[] CurTimer = new UInt16[5];
            UInt32[] CurTimes = new UInt32[5];
            // If the first read fails, the SYNC message is never sent.
            _Ret = GetCyclicSYNCInfo(IniCobid, IniTimer, IniTimes);
            if (_Ret != APIClass._00_CPM_NoError)
                return _Ret;
            try
            {
                // Only the send itself is inside a try; the two GetCyclicSYNCInfo calls have their
                // own catch and return _01_CPM_DriverError themselves.
                if (Func_Type == 8123)
                    _Ret = I8123_SendSYNCMsg(SlotNo, Cobid, Timer, Times, BlockMode);
                else
                    _Ret = I87123_SendSYNCMsg(SlotNo, Cobid, Timer, Times, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_SendSYNCMsg broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
            if (_Ret != APIClass._00_CPM_NoError)
                return _Ret;
            // The time is taken after a successful send and before the second snapshot, so it is
            // the one recorded as the entry's start time.
            string Now = System.DateTime.Now.ToString("HH:mm:ss");
            _Ret = GetCyclicSYNCInfo(CurCobid, CurTimer, CurTimes);
            if (_Ret != APIClass._00_CPM_NoError)
                return _Ret;
            // Walks the positions until the first difference or the end of the list. Each branch
            // below ends the loop once it has made its single SYNCDate change, so at most one of
            // the add, refresh, clear or shift cases applies per call.
            for (UInt16 i = 0; i < 5; i++)
            {
                // Same COB-ID at this position before and after: either the sent COB-ID is already
                // here, or the loop has not yet reached the change.
                if (IniCobid[i] == CurCobid[i])
                {
                    // The sent COB-ID kept its place, so its timestamp is refreshed. For example,
                    // with IniCobid {A, B, 0, 0, 0} equal to CurCobid and Cobid B, the loop
                    // continues at position 0 and writes Now into column 1.
                    if (CurCobid[i] == Cobid)
                    {
                        SYNCDate[SlotNo, i] = Now;
                        break;
                    }
                    else
                    {
                        // Both snapshots end here with no difference, so the table did not change
                        // shape and nothing is recorded.
                        if (CurCobid[i] == 0)
                            break;
                        else
                            continue;
                    }
                }
                else
                {
                    // An empty position that is now filled means a new entry was appended at
                    // position i, so it receives the new time. For example, IniCobid {A, 0, ...}
                    // and CurCobid {A, B, ...} stamp column 1.
                    if (IniCobid[i] == 0)
                    {
                        SYNCDate[SlotNo, i] = Now;
                        break;
                    }
                    else
                    {
                        // A filled position that is now empty means the table got shorter from its
                        // end, so that position's time is cleared to an empty string.
                        if (CurCobid[i] == 0)
                        {
                            SYNCDate[SlotNo, i] = "";
                            break;
                        }
                        else
                        {
                            // An entry vanished from the middle and later ones moved up by one, so
                            // the times move up with them. For example, IniCobid {A, B, C, 0, 0}
                            // and CurCobid {A, C, 0, 0, 0}: at i=1, column 1 takes column 2's
                            // time, column 2 takes column 3's, and the loop stops at j=3 because
                            // IniCobid[3] is 0. The bound j < 4 keeps j+1 inside the five columns.
                            for (UInt16 j = i; j < 4; j++)
                            {
                                if (IniCobid[j] == 0)
                                    break;
                                else
                                    SYNCDate[SlotNo, j] = SYNCDate[SlotNo, j + 1];
                            }
                            // After a shift the comparison stops, because later positions are
                            // already offset by one and would no longer line up.
                            break;
                        }
                    }
                }
            }
            // At this point _Ret holds the successful result of the second table read, so a
            // completed update returns _00_CPM_NoError.
            return _Ret;
        }
        /// <summary>
        /// Fills the three parallel caller arrays with the driver's cyclic SYNC table for SlotNo.
        /// Each array must be long enough for what the driver writes; SendSYNCMsg passes 5-element
        /// arrays.
        /// </summary>
        public UInt16 GetCyclicSYNCInfo([MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Cobid, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt16[] Timer, [MarshalAs(UnmanagedType.LPArray), In, Out] UInt32[] Times)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetCyclicSYNCInfo(SlotNo, Cobid, Timer, Times, BlockMode);
                else
                    return I87123_GetCyclicSYNCInfo(SlotNo, Cobid, Timer, Times, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetCyclicSYNCInfo broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Sets the EMCY COB-ID of Node to Cobid.
        /// </summary>
        public UInt16 ChangeEMCYID(Byte Node, UInt16 Cobid)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_ChangeEMCYID(SlotNo, Node, Cobid, BlockMode);
                else
                    return I87123_ChangeEMCYID(SlotNo, Node, Cobid, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_ChangeEMCYID broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// List form of ChangeEMCYID, with the same arguments.
        /// </summary>
        public UInt16 SetEMCY_List(Byte Node, UInt16 Cobid)
        {
            try
            {
                if (Func_Type == 8123)
                    return I8123_SetEMCY_List(SlotNo, Node, Cobid, BlockMode);
                else
                    return I87123_SetEMCY_List(SlotNo, Node, Cobid, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_SetEMCY_List broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Reads Node's EMCY COB-ID into Cobid, which is 0 if the call throws.
        /// </summary>
        public UInt16 GetEMCYID(Byte Node, out UInt16 Cobid)
        {
            Cobid = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_GetEMCYID(SlotNo, Node, out Cobid, BlockMode);
                else
                    return I87123_GetEMCYID(SlotNo, Node, out Cobid, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_GetEMCYID broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
        /// <summary>
        /// Reads the driver's last stored EMCY message for one Node directly into Data, with IsNew
        /// set by the driver. It works independently of the ring that UserEMCYISR fills, so reading
        /// here does not consume anything that PollingEMCYEvent returns.
        /// </summary>
        public UInt16 ReadEMCY(Byte Node, out Byte IsNew, [MarshalAs(UnmanagedType.LPArray), In, Out] Byte[] Data)
        {
            IsNew = 0;
            try
            {
                if (Func_Type == 8123)
                    return I8123_ReadLastEMCY(SlotNo, Node, out IsNew, Data, BlockMode);
                else
                    return I87123_ReadLastEMCY(SlotNo, Node, out IsNew, Data, BlockMode);
            }
            catch
            {
                MessageBox.Show("Function I" + Func_Type + "_ReadLastEMCY broken!", "I" + Func_Type + ".dll Driver Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return _01_CPM_DriverError;
            }
        }
    }
}
