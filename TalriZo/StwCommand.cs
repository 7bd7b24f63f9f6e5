using System;

namespace TalriZo
{
    /// <summary>
    /// Base of all wrench, base station and RF module commands. The command line is
    /// CommandString (default: the class name after "Command_"), sent through
    /// SerialCore.SendGet; the reply is kept in ResultString and parsed by ParseResultFromSet
    /// (the line carries arguments) or ParseResultFromGet (bare command).
    /// </summary>
    public abstract class StwCommand : IStwCommand
    {
        public enum CommandTypes
        {
            GetValues,
            SetValues,
        }

        /// <summary>
        /// Status field of the joint commands (JNT, JNA, JTA, JAT); the reply's integer is cast to it.
        /// </summary>
        public enum TighteningResultStatus
        {
            NoJoint,
            MS_NoStatus,
            MS_Pass,
            MS_Fail,
            MS_FALSE_PASS,
            Ok,
            Low,
            High,
        }

        protected SerialCore serialCore;
        protected CommandTypes commandType = CommandTypes.GetValues;
        private string commandString;

        /// <summary>
        /// Class name after "Command_", e.g. "JNT" or "_MC".
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The line sent (without serial number and CR). A line with arguments (a comma) makes
        /// the command a set command.
        /// </summary>
        public string CommandString
        {
            get => commandString;
            set
            {
                commandString = value;
                if (value != null && value.Contains(',')) commandType = CommandTypes.SetValues;
            }
        }

        /// <summary>
        /// The reply of the last ExecuteCommand, null if none came.
        /// </summary>
        public string ResultString { get; protected set; }


        protected StwCommand(SerialCore serialCore)
        {
            this.serialCore = serialCore;
            string typeName = GetType().Name;
            Name = typeName.StartsWith("Command_") ? typeName.Substring("Command_".Length) : typeName;
            CommandString = Name;
        }


        /// <summary>
        /// Sends CommandString to the unit with the serial number (0: no prefix) and parses the reply.
        /// </summary>
        /// <returns>true if the reply was parsed as success</returns>
        public virtual bool ExecuteCommand(int serNum = 0)
        {
            return ExecuteCommand(serNum, true);
        }


        /// <summary>
        /// As ExecuteCommand(serNum); verbose false keeps the exchange out of the debug log.
        /// </summary>
        public bool ExecuteCommand(int serNum, bool verbose)
        {
            ResultString = serialCore.SendGet(CommandString, serNum, verbose);
            return ParseResult(ResultString);
        }


        /// <summary>
        /// No reply is a failure; otherwise the set or get parser decides.
        /// </summary>
        protected virtual bool ParseResult(string result)
        {
            if (result == null) return false;
            if (commandType == CommandTypes.SetValues) return ParseResultFromSet(result);
            return ParseResultFromGet(result);
        }


        /// <summary>
        /// A set command succeeds on the reply "OK".
        /// </summary>
        protected virtual bool ParseResultFromSet(string result)
        {
            return (result == "OK");
        }


        /// <summary>
        /// A command without values to read (LCK, UCK, ...) answers like a set command.
        /// </summary>
        protected virtual bool ParseResultFromGet(string result)
        {
            return ParseResultFromSet(result);
        }
    }


    /// <summary>
    /// The same command base under the name the commands derive from.
    /// </summary>
    public abstract class AlredorCommand : StwCommand, IAlredorCommand
    {
        protected AlredorCommand(SerialCore serialCore) : base(serialCore) { }
    }
}
