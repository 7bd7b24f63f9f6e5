/*
 * Maps numeric message numbers used by the controller protocol to readable names. A small enum
 * gives symbolic names to the numbers the code refers to directly. A static dictionary holds the
 * full table that GetName reads.
 */
using System.Collections.Generic;

namespace ControllerCore766
{

    public static class MidNames
    {
        /// <summary>
        /// Each member's value equals its key in midNames, so casting a member to int and passing
        /// it to GetName returns the matching text. For example, Last_Tightening_Result_Data is 61,
        /// which gives "Last tightening result data".
        /// </summary>
        public enum midName : int { Communication_Start_Acknowledge = 2,
            Command_Error = 4, Command_Accepted = 5, Parameter_Set_Data = 13, Last_Tightening_Result_Data = 61, Read_Time_Upload_Reply = 81 };

    
        /// <summary>
        /// The keys are sparse rather than a continuous range: 7 and 21 to 29, among others, are
        /// absent, and the table runs up to 9999. Because this is a public static field, any code
        /// can add or replace entries, and GetName sees the change at once.
        /// </summary>
        public static Dictionary<int, string> midNames = new Dictionary<int, string>
        {

            {1, "Communication start" },
            {2, "Communication start acknowledge" },
            {3, "Communication stop" },
            {4, "Command error" },
            {5, "Command accepted" },
            {6, "Application data message request" },
            {8, "Application data message subscription" },
            {9, "Application Data Message unsubscribe" },
            {10, "Parameter set ID upload request" },
            {11, "Parameter set ID upload reply" },
            {12, "Parameter set data upload request" },
            {13, "Parameter set data upload reply" },
            {14, "Parameter set selected subscribe" },
            {15, "Parameter set selected" },
            {16, "Parameter set selected acknowledge" },
            {17, "Parameter set selected unsubscribe" },
            {18, "Select Parameter set" },
            {19, "Set Parameter set batch size" },
            {20, "Reset Parameter set batch counter" },
            {30, "Job ID upload request" },
            {31, "Job ID upload reply" },
            {32, "Job data upload request" },
            {33, "Job data upload reply" },
            {34, "Job info subscribe" },
            {35, "Job info" },
            {36, "Job info acknowledge" },
            {37, "Job info unsubscribe" },
            {38, "Select Job" },
            {39, "Job restart" },
            {40, "Tool data upload request" },
            {41, "Tool data upload reply" },
            {42, "Disable tool" },
            {43, "Enable tool" },
            {50, "Vehicle ID Number download request" },
            {51, "Vehicle ID Number subscribe" },
            {54, "Vehicle ID Number unsubscribe" },
            {60, "Last tightening result data subscribe" },
            {61, "Last tightening result data" },
            {62, "Last tightening result data acknowledge" },
            {63, "Last tightening result data unsubscribe" },
            {64, "Old tightening result upload request" },
            {65, "Old tightening result upload reply" },
            {70, "Alarm subscribe" },
            {71, "Alarm" },
            {72, "Alarm acknowledge" },
            {73, "Alarm unsubscribe" },
            {74, "Alarm acknowledged on controller" },
            {75, "Alarm acknowledged on controller acknowledge" },
            {76, "Alarm status" },
            {77, "Alarm status acknowledge" },
            {78, "Acknowledge alarm remotely on controller" },
            {80, "Read time upload request" },
            {81, "Read time upload reply" },
            {82, "Set Time" },
            {110, "Display user text on compact" },
            {111, "Display user text on graph" },
            {113, "Flash green light on tool" },
            {127, "Abort job" },
            {150, "Identifier download request" },
            {240, "User data download" },
            {242, "User data" },
            {270, "Controller reboot request" },
            {701, "Tool list upload reply" },
            {4201, "System info upload request" },
            {4202, "System info upload reply" },
            {4203, "Set integrator information" },
            {4204, "Parameter set extended data upload request" },
            {4205, "Parameter set extended data upload reply" },
            {4206, "Settings upload request" },
            {4207, "Settings upload reply" },
            {4208, "Set settings entry" },
            {4209, "Delete job" },
            {4210, "License info upload request" },
            {4211, "License info upload reply" },
            {4212, "Set network settings" },
            {4213, "Set USB power" },
            {4214, "Set/Get auto reboot time" },
            {9999, "Keep alive message" }
        };

        /// <summary>
        /// Looks up a name without throwing for numbers that are not in the table.
        /// </summary>
        public static string GetName(int midNum)
        {
            // Checking ContainsKey before the indexer avoids KeyNotFoundException, so any number
            // not in the table, such as 7 or a negative value, yields "???".
            return midNames.ContainsKey(midNum) ? midNames[midNum] : "???";
        }

    }
}
