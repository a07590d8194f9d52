/*
 * Runs APIClass against a bus described in a temp text file. Each test builds an instance through
 * Master, initialises one or two slots, drives node, NMT, EMCY or SYNC calls, then checks return
 * codes, per-slot arrays and polled events before shutting the slots down.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace CPMUtility.Tests
{
    /// <summary>
    /// APIClass's own rules, through the driver stand-in.
    /// </summary>
    public class APIClassTests
    {
        /// <summary>
        /// Gives each slot its own file and sets CPM_BUS before the instance exists; bus lines name
        /// a node, or give a node's emcy with eight hex bytes.
        /// </summary>
        static APIClass Master(byte slot, string bus, int type = 8123)
        {
            string file = Path.Combine(Path.GetTempPath(), "cpm-api-" + slot + ".txt");
            File.WriteAllText(file, bus);
            Environment.SetEnvironmentVariable("CPM_BUS", file);
            APIClass api = new APIClass { Func_Type = type, SlotNo = slot };
            return api;
        }

        [Fact]
        public void InitMasterSetsTheSlotsDelayTimeFromTheBaudCode()
        {
            APIClass api = Master(6, "");
            Assert.Equal(0, api.InitMaster(1, 0));
            Assert.Equal(15, api.DelayTime[6]);
            api.ShutdownMaster();
            Assert.Equal(0, api.InitMaster(1, 4));
            Assert.Equal(1, api.DelayTime[6]);
            api.ShutdownMaster();
            // Code 9 returns the config error, and DelayTime[6] keeps the 1 from the code-4
            // initialisation.
            Assert.Equal(APIClass._05_CPM_ConfigErr, api.InitMaster(1, 9));
            Assert.Equal(1, api.DelayTime[6]);
        }

        [Fact]
        public void EachSlotKeepsItsCallbacksWhenAnotherSlotIsInitialised()
        {
            APIClass api = Master(5, "node 3 A\nemcy 3 01 02 03 04 05 06 07 08\n");
            Assert.Equal(0, api.InitMaster(1, 3));
            api.SlotNo = 6;
            Assert.Equal(0, api.InitMaster(1, 3));
            // Two collections with finalizers between them mean the EMCY poll below passes only if
            // slot 5's callback is still reachable after slot 6 is initialised.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // Slot 5's EMCY callback, installed by the first InitMaster, is called by AddNode.
            api.SlotNo = 5;
            Assert.Equal(0, api.AddNode(3, 0));
            byte slot, node;
            Assert.Equal(0, api.PollingEMCYEvent(0, 5, out slot, out node, new byte[8]));
            Assert.Equal(new byte[] { 5, 3 }, new[] { slot, node });
            api.ShutdownMaster();
            api.SlotNo = 6;
            api.ShutdownMaster();
        }

        [Fact]
        public void NMTAndEMCYRingsGiveEventsInOrderThenDataEmpty()
        {
            APIClass api = Master(7, "node 3 A\nemcy 3 01 02 03 04 05 06 07 08\nnode 4 B\nemcy 4 11 12 13 14 15 16 17 18\n");
            Assert.Equal(0, api.InitMaster(1, 3));
            api.AddNode(4, 0);
            api.AddNode(3, 0);
            api.NMTGuarding(3, 100, 3);
            api.NMTHeartbeat(4, 0, 500);
            api.NMTChangeState(4, 129);
            api.NMTChangeState(3, 130);

            byte slot, node, mode;
            byte[] data = new byte[8];
            // Node 4's heartbeat comes before node 3's guarding event, the order of the
            // NMTChangeState calls rather than of the guarding and heartbeat setup.
            Assert.Equal(0, api.PollingNMTEvent(0, 7, out slot, out node, out mode));
            Assert.Equal(new byte[] { 7, 4, APIClass.CPM_Heartbeat_Event }, new[] { slot, node, mode });
            Assert.Equal(0, api.PollingNMTEvent(0, 7, out slot, out node, out mode));
            Assert.Equal(new byte[] { 7, 3, APIClass.CPM_Node_Guarding_Event }, new[] { slot, node, mode });
            Assert.Equal(APIClass._15_CPM_DataEmpty, api.PollingNMTEvent(0, 7, out slot, out node, out mode));
            Assert.Equal(new byte[] { 0, 0, 0 }, new[] { slot, node, mode });

            // Node 4 was added first, so its bytes 11 to 18 come out before node 3's.
            Assert.Equal(0, api.PollingEMCYEvent(0, 7, out slot, out node, data));
            Assert.Equal(new byte[] { 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 }, data);
            Assert.Equal(0, api.PollingEMCYEvent(0, 7, out slot, out node, data));
            Assert.Equal(3, node);
            // On an empty ring only data[0] is cleared, so bytes 02 to 08 from node 3's event stay
            // in the buffer.
            Assert.Equal(APIClass._15_CPM_DataEmpty, api.PollingEMCYEvent(0, 7, out slot, out node, data));
            Assert.Equal(new byte[] { 0, 2, 3, 4, 5, 6, 7, 8 }, data);
            api.ShutdownMaster();
        }

        [Fact]
        public void SendSYNCMsgStampsNewEntriesAndShiftsTimesOnRemoval()
        {
            APIClass api = Master(7, "", 87123);
            Assert.Equal(0, api.InitMaster(1, 3));
            Assert.Equal(0, api.SendSYNCMsg(0x80, 1000, 0));
            string first = api.SYNCDate[7, 0];
            // The pause lets the second entry get a different stamp from the first.
            Thread.Sleep(1100);
            Assert.Equal(0, api.SendSYNCMsg(0x81, 1000, 0));
            string second = api.SYNCDate[7, 1];
            Assert.NotEqual(first, second);

            // Period 0 removes an entry: removing 0x80 moves 0x81's stamp to index 0, and removing
            // 0x81 leaves index 0 empty.
            Assert.Equal(0, api.SendSYNCMsg(0x80, 0, 0));
            Assert.Equal(second, api.SYNCDate[7, 0]);
            Assert.Equal(0, api.SendSYNCMsg(0x81, 0, 0));
            Assert.Equal("", api.SYNCDate[7, 0]);
            api.ShutdownMaster();
        }

        [Fact]
        public void FuncTypeOtherThan8123ChoosesTheI87123Driver()
        {
            APIClass api = Master(4, "", 87123);
            Assert.Equal(0, api.InitMaster(1, 3));
            api.Func_Type = 0;
            // Func_Type 0 also picks the I87123 driver, where slot 4 is already initialised, so it
            // fails.
            Assert.Equal(APIClass._06_CPM_MasterInitErr, api.InitMaster(1, 3));
            api.Func_Type = 8123;
            // The 8123 driver never initialised slot 4; Func_Type 2 reaches the I87123 master and
            // shuts it down.
            Assert.Equal(APIClass._07_CPM_MasterNotInit, api.ShutdownMaster());
            api.Func_Type = 2;
            Assert.Equal(0, api.ShutdownMaster());
        }
    }
}
