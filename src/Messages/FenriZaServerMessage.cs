/*
 * Builds outgoing messages as pipe-delimited strings through GetMessage, starting with the name of
 * the message type and followed by that message's fields. Each specific class fixes its Type, and
 * several carry the device id as the second field.
 */
using System;
using FenriZa.Models;
using System.Collections.Generic;
using System.Linq;

namespace FenriZa.Messages
{
    public class FenriZaServerMessage : IFenriZaServerMessage
    {
		public FenriZaServerMessageType Type { get; set; }
		public string GetMessage()
		{
			// Only the type name is sent, for example "Heartbeat".
			return Type.ToString();
		}
    }

    public class SubscriptionInformationMessage : IFenriZaServerMessage
    {
		public FenriZaServerMessageType Type 
		{
			get
			{
				return FenriZaServerMessageType.SubscriptionInformation;
			}
		}

		public SubscriptionInformation SubscriptionInformation { get; set; }

		public string GetMessage()
		{
			// Field order is type, device type, device id, licence code, version.
			return string.Format("{0}|{1}|{2}|{3}|{4}", Type.ToString(), SubscriptionInformation.DeviceType, SubscriptionInformation.DeviceId, SubscriptionInformation.LicenseCode, SubscriptionInformation.Version);
		}
    }
    
    public class StartProcessMessage : IFenriZaServerMessage
	{
		public FenriZaServerMessageType Type 
		{
			get
			{
				return FenriZaServerMessageType.StartProcess;
			}
		}

		public string DeviceId { get; set; }

		public string GetMessage()
		{
			// For device id abc the message is "StartProcess|abc".
			return string.Format("{0}|{1}", Type.ToString(), DeviceId);
		}
    }

	public class HeartbeatMessage : IFenriZaServerMessage
	{
		public FenriZaServerMessageType Type
		{
			get
			{
				return FenriZaServerMessageType.Heartbeat;
			}
		}

		public string DeviceId { get; set; }

		public string GetMessage()
		{
			return string.Format("{0}|{1}", Type.ToString(), DeviceId);
		}
	}

    public class ScreenLayoutConfirmMessage : IFenriZaServerMessage
    {
		public FenriZaServerMessageType Type
		{
			get
			{
				return FenriZaServerMessageType.ScreenLayoutConfirm;
			}
		}

		public string DeviceId { get; set; }
        public ControlData ButtonPressed { get; set; }
	    public Dictionary<string, string> Variables { get; set; }

	    public string GetMessage()
	    {
		    // Fields are type, device id, button name, process id and variables. Variables are
		    // joined with backquotes, each as kind, key and value separated by the first character
		    // of Constants.ListItemContentSeparator. A value containing #, like a list's Value, is
		    // tagged Row and others Single, so with separator S, Name=Bob becomes
		    // "SingleSNameSBob".
		    return string.Format("{0}|{1}|{2}|{3}|{4}", Type.ToString(), DeviceId,
				ButtonPressed.Name, ButtonPressed.ProcessId,
				string.Join("`", Variables.Select(x => (x.Value.Contains("#") ? "Row" : "Single") + Constants.ListItemContentSeparator[0] + x.Key + Constants.ListItemContentSeparator[0] + x.Value)));
	    }
    }

	public class RequestSkinInformationMessage : IFenriZaServerMessage
	{
		public FenriZaServerMessageType Type
		{
			get
			{
				return FenriZaServerMessageType.RequestSkinInformation;
			}
		}

		public string DeviceId { get; set; }

		public string GetMessage()
		{
			return string.Format("{0}|{1}", Type.ToString(), DeviceId);
		}
	}
}
