using System;
using System.Text;
using System.Collections.Generic;

namespace FirmwareInterface
{
	public class MessageEventArgs : EventArgs
	{
		public Message Message;
		
		public MessageEventArgs(Message m)
		{
			this.Message = m;
		}
	}


	/// <summary>
	/// Normal frame: '#', two length letters, two ID digits, name, '(' comma-separated parameters
	/// ')', '\n'. Debug frame: '&gt;', name, parameters, '\n'. Debug frames have no length and no
	/// ID.
	/// </summary>
	public class Message
	{
		public static char StartCharacter = '#';
		public static char StartDebugCharacter = '>';
        public static char EndCharacter = '\n';
		
		// keywords for special messages that is, the core functionality of the protocol itself...
		public static string AckName = "ACK";
		public static string NackName = "NACK";
		public static string ErrorName = "ERROR";
		public static string DoneName = "DONE";

		public static Dictionary<MessageTypes, string> messageTypeNames; // a dictionary to go from message type to name
		public static Dictionary<string, MessageTypes> messageNameTypes; // the reverse dictionary
		
		public MessageInterface MessageInterface { get; set; }
		
		public bool IsDebug { get; private set; }
		public int ID { get; set; }
		
		public string Name;
		public MessageTypes MessageType { get; set; }

		private List<MessageParameter> parameters = new List<MessageParameter>();
		public List<MessageParameter> Parameters { get { return parameters; } }

		static Message()
		{
			// build information that doesn't change
			messageNameTypes = new Dictionary<string, MessageTypes>();
			messageTypeNames = new Dictionary<MessageTypes, string>();
			
			messageNameTypes.Add(AckName, MessageTypes.Ack);
			messageNameTypes.Add(NackName, MessageTypes.Nack);
			messageNameTypes.Add(DoneName, MessageTypes.Done);
			messageNameTypes.Add(ErrorName, MessageTypes.Error);
			
			messageTypeNames.Add(MessageTypes.Ack, AckName);
			messageTypeNames.Add(MessageTypes.Nack, NackName);
			messageTypeNames.Add(MessageTypes.Done, DoneName);
			messageTypeNames.Add(MessageTypes.Error, ErrorName);
		}

		public Message()
		{

		}
		
		public Message(MessageTypes type) : this(type, -1)
		{

		}

		public Message(MessageTypes type, int id)
		{
			MessageType = type;
			if(messageTypeNames.ContainsKey(type))
				Name = messageTypeNames[type];
			ID = id;
		}

		public Message(MessageTypes type, int id, MessageParameter param) : this(type, id)
		{
			Parameters.Add(param);
		}
		
		public Message(string name)
		{
			Name = name;
			MessageTypes t;
			if(messageNameTypes.TryGetValue(name, out t))
				MessageType = t;
			else MessageType = MessageTypes.Normal;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(this.IsDebug ? StartDebugCharacter : StartCharacter); // mark the start
			if(!this.IsDebug)
			{
				// Only IDs 0 to 99 fit into the two digit characters. Any other value produces
				// characters that are not digits.
				sb.Append((char)(this.ID / 10 + '0')); // tens digit of id
				sb.Append((char)(this.ID % 10 + '0')); // units digit of id
			}
			sb.Append(Name);
			sb.Append("(");
			bool first = true;
			foreach(MessageParameter par in parameters)
			{
				if(!first) sb.Append(',');
				first = false;
				sb.Append(par.Prefix);
				sb.Append(par);
			}
			sb.Append(")");
			sb.Append(EndCharacter); // mark the end

			if(!this.IsDebug)
			{
				// The length counts the two letters that are inserted next. It is base 26 with 'A'
				// as 0. For example, "#05echo()\n" has 10 characters, so len is 12, giving 'A'
				// then 'M', and the frame becomes "#AM05echo()\n". Only lengths up to 675 stay
				// within 'A' to 'Z'.
				int len = sb.Length + 2;
				// Inserting at positions 1 and 2 pushes the ID digits to positions 3 and 4, where
				// the parsers read them.
				sb.Insert(1, (char)((char)(len / 26) + 'A'));
				sb.Insert(2, (char)((char)(len % 26) + 'A'));
			}

			return sb.ToString();
		}
		
		/// <summary>
		/// There is no length check here, so the buffer must hold at least 5 characters when it
		/// starts with '#'.
		/// </summary>
		public static int TryParseID(char[] messageBuffer)
		{
			// input buffer should have the form (IsDebug): ">CC(P1,P2,P3,...)\n" OR (IsNormal) "#MNC(P1,P2,P3,...)\n"
			// this means the length is at least 6 characters for a debug message or 8 for a a well formed normal message
			if (messageBuffer[0] == StartDebugCharacter) return -1;
			else if (messageBuffer[0] == StartCharacter) 
				return (messageBuffer[3] - '0')*10 + (messageBuffer[4] - '0');
			else return -1;
		}
		
		public static int TryParseID(string message)
		{
			// input buffer should have the form (IsDebug): ">CC(P1,P2,P3,...)\n" OR (IsNormal) "#MNC(P1,P2,P3,...)\n"
			// this means the length is at least 6 characters for a debug message or 8 for a a well formed normal message
			
			if(message.Length == 0) return -1;
			
			if (message[0] == StartDebugCharacter) return -1;
			else if (message[0] == StartCharacter)
			{
				// Fewer than 5 characters cannot contain the two ID digits.
				if(message.Length >= 5)
					return (message[3] - '0')*10 + (message[4] - '0');
				else return -1;
			}
			else return -1;
		}
		
		/// <summary>
		/// Returns null with errorCode set when the frame or a parameter is malformed. Nack and
		/// Error messages are still returned, with errorCode carrying the device's code. messageID
		/// is filled in before the name and parameters are checked, so a caller can tie a parse
		/// failure to a command.
		/// </summary>
		public static Message FromString(string message, out int messageID, out MessageErrorCodes errorCode)
		{
			// input buffer should have the form (IsDebug): ">CC(P1,P2,P3,...)\n" OR (IsNormal) "#MNC(P1,P2,P3,...)\n"
			// this means the length is at least 6 characters for a debug message or 8 for a a well formed normal message
			
			Message m = new Message();
			int len = -1;
			int index = 1; // starting index for the message name in the string, this changes for each message type
			messageID = -1;
			
			if(message.Length == 0)
			{
				errorCode = MessageErrorCodes.InvalidFormat;
				return null;
			}
			
			if (message[0] == StartDebugCharacter)
				m.IsDebug = true;
			else if (message[0] == StartCharacter)
				m.IsDebug = false;
			else
			{
				errorCode = MessageErrorCodes.InvalidFormat;
				return null;
			}

			if(!m.IsDebug)
			{
				index = 5;
				if(message.Length < 5)
				{
					errorCode = MessageErrorCodes.InvalidFormat;
					return null;
				}
				m.ID = (message[3] - '0')*10 + (message[4] - '0');
				len = (message[1] - 'A')*26 + (message[2] - 'A');
			}
			else m.ID = -1; // debug messages don't have IDs
			messageID = m.ID;
			
			// Only the first '(' and the first ')' are used, and parameters are split on ','. A
			// character parameter of ')' or ',' therefore cannot be parsed back.
			int parenStartIndex = message.IndexOf('(');
			int parenEndIndex = message.IndexOf(')');
			
			if(parenStartIndex < 0 || parenEndIndex < 0) // either one index was not found
			{
				// if there is no paren or just one, the message is not correct
				errorCode = MessageErrorCodes.ParameterMissing;
				return null;
			}
			else if (parenStartIndex - index <= 0) // it's not a debugmessage so must have the name first
			{
				// The name must have at least one character between the header and '('.
				errorCode = MessageErrorCodes.NameMissing;
				return null;
			}
			else // everything seems to be ok, parse the message name
			{
				// at this point we are sure that the length is at least 6 so the substring is inside the message
				m.Name = message.Substring(index, parenStartIndex - index);
				
				MessageTypes type;
				if(messageNameTypes.TryGetValue(m.Name, out type))
				{
					m.MessageType = type;
				}
				else m.MessageType = MessageTypes.Normal;	// normal message with some user strings, this is the only message that
															// can have parameters
				
				if(parenEndIndex - parenStartIndex <= 1) // just the parens, no parameters are inside ()
				{
					// A Nack or Error with empty parentheses is still returned, but with Undefined
					// instead of a device code.
					if(m.MessageType == MessageTypes.Nack || m.MessageType == MessageTypes.Error)
						// error and nack messages must have one parameter (error code)
						errorCode = MessageErrorCodes.Undefined;
					else errorCode = MessageErrorCodes.None; // for normal messages it's ok, no error code is returned in this particular case
					return m;
				}
				
				// substring inside the parenthesis: the parameters
				string paramstr = message.Substring(parenStartIndex + 1, parenEndIndex - parenStartIndex - 1);
				// Split to the commas ','
				string[] param = paramstr.Split(',');

				MessageParameter mpar = null;
				foreach(string gpar in param)
				{
					// Each parameter needs its prefix plus at least one value character. Empty
					// pieces from ",," or a trailing comma are rejected.
					if(gpar.Length < 2) 
					{
						errorCode = MessageErrorCodes.InvalidParameterFormat;
						return null;
					}
					
					char prefix = gpar[0]; // start character well-know for each parameter type
					if(!MessageParameter.ParameterTypes.TryGetValue(prefix, out mpar))
					{
						errorCode = MessageErrorCodes.UnknownParameterType;
						return null;
					}

					mpar = mpar.Parse(gpar.Substring(1));
					if(mpar == null)
					{
						errorCode = MessageErrorCodes.InvalidParameterFormat;
						return null;
					}
					m.Parameters.Add(mpar);
				}
				
				// Nack and error messages have one parameter, the error code
				if(m.MessageType == MessageTypes.Nack || m.MessageType == MessageTypes.Error)
				{
					// only parameter for nack and error is the actual integer error code
					if(m.Parameters.Count > 0 && m.Parameters[0] is IntParameter)
					{
						int errcode = ((IntParameter)m.Parameters[0]).Value;
						// Device codes that are not defined in MessageErrorCodes are reported as
						// Undefined.
						if(Enum.IsDefined(typeof(MessageErrorCodes), errcode))
						{
							errorCode = (MessageErrorCodes)errcode;
						}
						else errorCode = MessageErrorCodes.Undefined;
					}
					else errorCode = MessageErrorCodes.Undefined;
				}
				else errorCode = MessageErrorCodes.None;
				return m;
			}
		}
	}
}
