/*
 * Runs a fixed Open Protocol test against tool 1. It first finds the tool and the connection for
 * the tool's port, and checks that the current connection type is a tool controller. It then
 * subscribes to tightening results, selects parameter set 3, reads three results, disables the
 * tool twice and unsubscribes. Next it subscribes again, selects set 1, enables the tool and reads
 * three more results. Every command goes through SendGet, which sends one MID and consumes exactly
 * one reply, while WaitForTightening only consumes a reply. All helpers read the connection field
 * that Test assigns, so none of them may run before Test has set it.
 */
using OpenProtocolInterpreter;
using OpenProtocolInterpreter.ParameterSet;
using OpenProtocolInterpreter.Tightening;
using OpenProtocolInterpreter.Tool;
using System;

namespace GuideMaster
{
    public class Bribevo
    {
        private bool subscriptionActive = false;
        private Connection connection;

        public void Test()
        {
            GmTool tool = Global.GetTool(1);
            if (tool == null)
            {
                MyDebug.MyDbg.WriteLine(ConsoleColor.Red, "Tool 1 not found");
                return;
            }

            // The connection is looked up before the controller check, and every helper below
            // sends and reads through this field.
            connection = Global.connectionRepository.GetConnection(tool.Port);
            if (connection == null)
            {
                MyDebug.MyDbg.WriteLine(ConsoleColor.Red, $"connection to port {tool.Port} not found");
                return;
            }

            if (!Global.IsToolController(Global.currentConnectionType))
            {
                MyDebug.MyDbg.WriteLine(ConsoleColor.Red, $"not connected to Controller, but {Global.currentConnectionType}");
                return;
            }

            Subscribe();
            PsetSelect(3);

            // Each call consumes one reply, so these three lines read the next three messages in
            // order. A null or non-0061 reply is logged and still counts as one of the three.
            WaitForTightening();
            WaitForTightening();
            WaitForTightening();

            DisableTool();
            DisableTool();

            Unsubscribe();

            Subscribe();
            PsetSelect(1);
            EnableTool();

            WaitForTightening();
            WaitForTightening();
            WaitForTightening();

        }

        /// <summary>
        /// Sends nothing. It takes the next reply and reports it, even when null, to the main
        /// menu's success indicator. It casts to Mid0061 only after the header MID is 61, then logs
        /// the set, job, status and batch fields.
        /// </summary>
        private void WaitForTightening()
        {
            MyDebug.MyDbg.WriteLine("waiting for Mid0061...");
            var mid = connection.GetReply();
            MyDebug.MyDbg.WriteLine("  got reply");
            Global.menuMain.UpdateSuccessIndicator(mid, "WaitForTightening");
            if (mid == null)
            {
                MyDebug.MyDbg.WriteLine("  mid == null");
                return;
            }
            if ( mid == null || mid.HeaderData.Mid != 61)
            {
                MyDebug.MyDbg.WriteLine($"  received wrong mid {mid.HeaderData.Mid}");
                return;
            }
            MyDebug.MyDbg.WriteLine($"  received mid {mid.HeaderData.Mid}");

            Mid0061 mid0061 = (Mid0061)mid;
            MyDebug.MyDbg.WriteLine($"  PsetId: {mid0061.ParameterSetId}  JobId: {mid0061.JobId}  Status: {mid0061.TighteningStatus}");
            MyDebug.MyDbg.WriteLine($"  BatchSize: {mid0061.BatchSize}  BatchCounter: {mid0061.BatchCounter}  BatchStatus: {mid0061.BatchStatus}");
        }

        private void PsetSelect(int pset)
        {
            MyDebug.MyDbg.WriteLine($"Pset Select {pset}");
            Mid0018 psetSelect = new Mid0018(pset);
            SendGet(psetSelect);
            MyDebug.MyDbg.WriteLine("Pset Select done");
        }

        private void Subscribe()
        {
            MyDebug.MyDbg.WriteLine($"Subscribe");
            Mid0060 subscribeTightening = new Mid0060(3, 0);
            SendGet(subscribeTightening);
            MyDebug.MyDbg.WriteLine("Subscribe done");
        }

        private void Unsubscribe()
        {
            MyDebug.MyDbg.WriteLine($"Unsubscribe");
            Mid0063 unsubscribeTightening = new Mid0063();
            SendGet(unsubscribeTightening);
            MyDebug.MyDbg.WriteLine("Unsubscribe done");
        }

        //Mid0042
        private void DisableTool()
        {
            MyDebug.MyDbg.WriteLine($"DisableTool");
            Mid0042 disableTool = new Mid0042();
            SendGet(disableTool);
            MyDebug.MyDbg.WriteLine("DisableTool done");
        }

        private void EnableTool()
        {
            MyDebug.MyDbg.WriteLine($"EnableTool");
            Mid0043 enableTool = new Mid0043();
            SendGet(enableTool);
            MyDebug.MyDbg.WriteLine("EnableTool done");
        }

        /// <summary>
        /// returns mid0005 if ok and null when an error occured
        /// </summary>
        /// <param name="mid"></param>
        /// <returns></returns>
        private Mid SendGet(Mid mid)
        {
            // Returns the reply only when its header MID is 5, the Open Protocol command-accepted
            // reply; an error reply or null gives null. The helpers in this class discard the
            // result, so a rejected command shows only through the success indicator.
            connection.SendMid(mid);
            mid = connection.GetReply();

            Global.menuMain.UpdateSuccessIndicator(mid, "SendGet");

            if (mid != null && mid.HeaderData.Mid == 5)
            {
                return mid;
            }

            return null;
        }
    }
}
