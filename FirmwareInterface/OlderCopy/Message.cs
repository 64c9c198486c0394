/*
 * Builds and parses the text frames exchanged with the firmware. A Message holds a name, a
 * two-digit ID, a type and an ordered parameter list. ToString writes '#', two length letters, two
 * ID digits, the name, comma-separated parameters in parentheses and a newline. FromString
 * reverses this and reports a MessageErrorCodes value through an out argument. Debug frames start
 * with '>' and carry neither length nor ID. The static tables map the reserved names ACK, NACK,
 * DONE and ERROR to and from their MessageTypes.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace FirmwareInterface
{
    /// <summary>
    /// Normal is given to any name that is missing from messageNameTypes.
    /// </summary>
    public enum MessageTypes
    {
        Normal = 0,
        Ack = 100,
        Nack = 110,
        Done = 101,
        Error = 102,
    }

    /// <summary>
    /// For NACK and ERROR replies, FromString takes the code from the reply's first integer
    /// parameter. A value not listed here becomes Undefined.
    /// </summary>
    public enum MessageErrorCodes
    {
        None = 0,          //No error, only for ACK
        Undefined = 1,     //Error, but no error code in instrument
        UnknownName = 10,  // Error messages from FW
        TooLong = 11,
        NameTooLong = 12,
        NameMissing = 13,
        LengthMismatch = 14,
        InvalidFormat = 15,
        UnknownParameterType = 16,
        MissingParameterType = 17,
        ParameterTooLong = 18,
        InvalidParameterFormat = 19,
        ParameterMissing = 20,
        NameNotImplemented = 21,
    }

    public class Message
    {
        #region Standard Messages
        /// <summary>
        /// Plain frames start with this character and debug frames with StartDebugCharacter.
        /// Formatting, FromString and TryParseID all compare against these fields, so changing them
        /// changes both directions at once.
        /// </summary>
        public static char StartCharacter = '#';
        public static char StartDebugCharacter = '>';
        public static char EndCharacter = '\n';

        public static string AckName = "ACK";
        public static string NackName = "NACK";
        public static string ErrorName = "ERROR";
        public static string DoneName = "DONE";

        /// <summary>
        /// The static constructor fills both tables with the four reserved names. Normal has no
        /// entry, which is why the constructors and FromString fall back to it.
        /// </summary>
        public static Dictionary<MessageTypes, string> messageTypeNames;
        public static Dictionary<string, MessageTypes> messageNameTypes;

        static Message()
        {
            messageNameTypes = new Dictionary<string, MessageTypes>();
            messageTypeNames = new Dictionary<MessageTypes, string>();
            messageNameTypes.Add(Message.AckName, MessageTypes.Ack);
            messageNameTypes.Add(Message.NackName, MessageTypes.Nack);
            messageNameTypes.Add(Message.DoneName, MessageTypes.Done);
            messageNameTypes.Add(Message.ErrorName, MessageTypes.Error);
            messageTypeNames.Add(MessageTypes.Ack, Message.AckName);
            messageTypeNames.Add(MessageTypes.Nack, Message.NackName);
            messageTypeNames.Add(MessageTypes.Done, Message.DoneName);
            messageTypeNames.Add(MessageTypes.Error, Message.ErrorName);
        }

        #endregion

        #region Public Accessors

        public MessageInterface MessageInterface { get; set; }
        public string Name;
        /// <summary>
        /// Only FromString sets this, so every message built through a constructor is formatted as
        /// a plain frame with length and ID.
        /// </summary>
        public bool IsDebug { get; private set; }
        /// <summary>
        /// ToString writes this as exactly two decimal digits, so frames carry IDs 0 to 99.
        /// </summary>
        public int ID { get; set; }
        public MessageTypes MessageType { get; set; }
        private List<MessageParameter> parameters = new List<MessageParameter>();
        public List<MessageParameter> Parameters { get { return parameters; } }

        #endregion

        #region Constructors

        public Message() { }

        /// <summary>
        /// Uses ID -1. For MessageTypes.Normal no name is set, because the type table has no entry
        /// for it.
        /// </summary>
        public Message(MessageTypes type)
            : this(type, -1)
        {
        }

        public Message(MessageTypes type, int id)
        {
            MessageType = type;
            if (messageTypeNames.ContainsKey(type))
                Name = messageTypeNames[type];
            ID = id;
        }

        public Message(MessageTypes type, int id, MessageParameter param)
            : this(type, id)
        {
            Parameters.Add(param);
        }

        /// <summary>
        /// The name must not be null, because Dictionary.TryGetValue throws on a null key. The ID
        /// keeps its default of 0.
        /// </summary>
        public Message(string name)
        {
            Name = name;
            if (messageNameTypes.TryGetValue(name, out MessageTypes type))
                MessageType = type;
            else
                MessageType = MessageTypes.Normal;
        }

        #endregion

        #region Functions

        /// <summary>
        /// For plain frames, two letters inserted at index 1 encode the finished length in base 26.
        /// Example: ID 7, name echo and no parameters give '#07echo()\n', 10 characters. The two
        /// letters make 12, encoded as 'A' (12 / 26 = 0) and 'M' (12 % 26 = 12), so the result is
        /// '#AM07echo()\n'.
        /// </summary>
        public override string ToString()
        {
            StringBuilder Out = new StringBuilder();
            Out.Append(IsDebug ? StartDebugCharacter : StartCharacter);
            if (!IsDebug)
            {
                Out.Append((char)((ID / 10) + '0'));
                Out.Append((char)((ID % 10) + '0'));
            }
            Out.Append(Name);
            Out.Append("(");

            bool first = true;
            foreach (MessageParameter p in parameters)
            {
                if (!first) Out.Append(',');
                first = false;

                // The type prefix goes before each value so the receiver can pick the parameter
                // type from the first character.
                Out.Append(p.Prefix);
                Out.Append(p);
            }
            Out.Append(")");

            Out.Append(EndCharacter);
            if (!IsDebug)
            {
                // The +2 counts the two length letters about to be inserted, so the encoded length
                // matches the finished frame.
                int len = Out.Length + 2;

                Out.Insert(1, ((char)((len / 26) + 'A')).ToString());
                Out.Insert(2, ((char)((len % 26) + 'A')).ToString());
            }

            return Out.ToString();
        }


        /// <summary>
        /// Reads the ID digits at indices 3 and 4, after '#' and the two length letters. This
        /// overload checks no length, so the buffer must hold at least five characters.
        /// </summary>
        public static int TryParseID(char[] messageBuffer)
        {
            if (messageBuffer[0] == StartDebugCharacter)  //Debug message
                return -1;  //Debug messages can't have IDs
            else if (messageBuffer[0] == StartCharacter) //Starts with ID in buffer
                return (messageBuffer[3] - '0') * 10 + (messageBuffer[4] - '0');
            return -1;  //No recognized leading character
        }

        /// <summary>
        /// Works like the array overload, but returns -1 for strings shorter than five characters
        /// instead of reading past them.
        /// </summary>
        public static int TryParseID(string message)
        {
            if (message.Length == 0) return -1;

            if (message[0] == StartDebugCharacter)  //Debug message
                return -1;  //Debug messages can't have IDs
            else if (message[0] == StartCharacter) //Starts with ID in buffer
            {
                if (message.Length >= 5)
                    return (message[3] - '0') * 10 + (message[4] - '0');
                else
                    return -1;
            }
            return -1;  //No recognized leading character
        }

        /// <summary>
        /// On any format failure it returns null, with errorCode giving the reason. messageID is
        /// set as soon as the ID digits are read, so the caller gets the ID even when a later step
        /// fails.
        /// </summary>
        public static Message FromString(string message, out int messageID, out MessageErrorCodes errorCode)
        {
            Message Out = new Message();
            int nameStart = 1;
            messageID = -1;
            if (message.Length == 0)
            {
                errorCode = MessageErrorCodes.InvalidFormat;
                return null;
            }
            if (message[0] == StartDebugCharacter)
            {
                Out.IsDebug = true;
            }
            else if (message[0] != StartCharacter)
            {
                errorCode = MessageErrorCodes.InvalidFormat;
                return null;
            }

            if (!Out.IsDebug)  //Check ID
            {
                // In plain frames the name starts after '#', two length letters and two ID digits.
                // The length letters are skipped without being checked.
                nameStart = 5;

                if (message.Length < 5)
                {
                    errorCode = MessageErrorCodes.InvalidFormat;
                    return null;
                }

                Out.ID = (message[3] - '0') * 10 + (message[4] - '0');
            }
            else
                Out.ID = -1;

            messageID = Out.ID;

            // Only the first '(' and the first ')' count, so the parameter text ends at the first
            // closing parenthesis.
            int parameterStart = message.IndexOf('(');
            int parameterEnd = message.IndexOf(')');

            if (parameterStart < 0 || parameterEnd < 0)
            {
                errorCode = MessageErrorCodes.ParameterMissing;
                return null;
            }

            if (parameterStart - nameStart <= 0)
            {
                errorCode = MessageErrorCodes.NameMissing;
                return null;
            }

            Out.Name = message.Substring(nameStart, parameterStart - nameStart);

            if (messageNameTypes.TryGetValue(Out.Name, out MessageTypes msgType))  //Predefined type
                Out.MessageType = msgType;
            else
                Out.MessageType = MessageTypes.Normal;

            // Empty parentheses: a NACK or ERROR without a code reports Undefined, and any other
            // name reports None.
            if (parameterEnd - parameterStart <= 1)
            {
                if (Out.MessageType == MessageTypes.Nack || Out.MessageType == MessageTypes.Error)
                    errorCode = MessageErrorCodes.Undefined;
                else
                    errorCode = MessageErrorCodes.None;
                return Out;
            }

            string[] parameters = message.Substring(parameterStart + 1, parameterEnd - parameterStart - 1).Split(',');

            MessageParameter param = null;
            foreach (string parameter in parameters)
            {
                // Every parameter needs a type character plus at least one character of value.
                if (parameter.Length < 2)
                {
                    errorCode = MessageErrorCodes.InvalidParameterFormat;
                    return null;
                }

                char type = parameter[0];
                // ParameterTypes maps the type character to an instance whose Parse builds the
                // real parameter from the remaining text. A null result means the value text was
                // rejected.
                if (!MessageParameter.ParameterTypes.TryGetValue(type, out param))
                {
                    errorCode = MessageErrorCodes.UnknownParameterType;
                    return null;
                }

                param = param.Parse(parameter.Substring(1));
                if (param == null)
                {
                    errorCode = MessageErrorCodes.InvalidParameterFormat;
                    return null;
                }
                Out.Parameters.Add(param);
            }
            // For NACK and ERROR, a first parameter of type IntParameter is taken as the firmware
            // error code. For example, 14 gives LengthMismatch and 99 gives Undefined.
            if (Out.MessageType == MessageTypes.Nack || Out.MessageType == MessageTypes.Error)
            {
                if (Out.Parameters.Count > 0 && Out.Parameters[0] is IntParameter)
                {
                    int code = (Out.Parameters[0] as IntParameter).Value;
                    if (Enum.IsDefined(typeof(MessageErrorCodes), code))
                        errorCode = (MessageErrorCodes)code;
                    else
                        errorCode = MessageErrorCodes.Undefined;
                }
                else
                    errorCode = MessageErrorCodes.Undefined;
            }
            else
                errorCode = MessageErrorCodes.None;

            return Out;

        }
        #endregion
    }
}
