// Replaces: OpenProtocolInterpreter (NuGet package, not served here), class MidInterpreter,
// enum InterpreterMode and the registration extensions UseAllMessages / UseCustomMessage.
// Written from the callers in ControllerCore766 and GuideMaster.
using System;
using System.Collections.Generic;

namespace OpenProtocolInterpreter
{
    /// <summary>
    /// Which side's messages an interpreter shall know; the callers only use Both (messages of
    /// controller and integrator).
    /// </summary>
    public enum InterpreterMode
    {
        Both,
    }

    /// <summary>
    /// Turns a received frame into an instance of the class registered for its MID number.
    /// </summary>
    public class MidInterpreter
    {
        private readonly Dictionary<int, Type> _messages = new Dictionary<int, Type>();

        /// <summary>
        /// Registers (or replaces) the class for a MID number. The class needs a public
        /// parameterless constructor.
        /// </summary>
        internal void Register(int mid, Type type)
        {
            if (type == null || !typeof(Mid).IsAssignableFrom(type))
                throw new ArgumentException($"Type for MID {mid} must derive from Mid", nameof(type));
            if (type.GetConstructor(Type.EmptyTypes) == null)
                throw new ArgumentException($"Type {type.Name} for MID {mid} has no public parameterless constructor", nameof(type));
            _messages[mid] = type;
        }

        /// <summary>
        /// Parses a frame (a trailing NUL is allowed) into the class registered for its MID.
        /// Throws for frames that are too short or of a MID nobody registered.
        /// </summary>
        public Mid Parse(string package)
        {
            if (package == null || package.TrimEnd('\0').Length < Header.HEADER_LENGTH)
                throw new ArgumentException("Not an Open Protocol frame", nameof(package));
            int mid = int.Parse(package.Substring(4, 4));
            if (!_messages.TryGetValue(mid, out var type))
                throw new NotSupportedException($"MID {mid:D4} is not registered");
            var instance = (Mid)Activator.CreateInstance(type);
            return instance.Parse(package);
        }
    }

    /// <summary>
    /// Registration of messages on a <see cref="MidInterpreter"/>.
    /// </summary>
    public static class MidInterpreterMessagesExtensions
    {
        /// <summary>
        /// Registers every standard message of this library (those of both sides; Both is the only
        /// mode).
        /// </summary>
        public static MidInterpreter UseAllMessages(this MidInterpreter interpreter, InterpreterMode mode = InterpreterMode.Both)
        {
            foreach (var kv in StandardMessages.All)
                interpreter.Register(kv.Key, kv.Value);
            return interpreter;
        }

        /// <summary>
        /// Registers the given custom messages (MID number to class); they replace standard ones of
        /// the same number.
        /// </summary>
        public static MidInterpreter UseCustomMessage(this MidInterpreter interpreter, IDictionary<int, Type> messages)
        {
            foreach (var kv in messages)
                interpreter.Register(kv.Key, kv.Value);
            return interpreter;
        }
    }
}
