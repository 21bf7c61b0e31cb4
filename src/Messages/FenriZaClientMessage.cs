/*
 * Message classes that each expose a Type. The specific ones fix it to their kind and carry a
 * payload: a screen layout with its controls, skin information or device information.
 * FenriZaClientMessage alone lets the type be set.
 */
using System.Collections.Generic;
using FenriZa.Models;

namespace FenriZa.Messages
{
    public class FenriZaClientMessage : IFenriZaClientMessage
    {
        public FenriZaClientMessageType Type { get; set; }
    }

    public class ScreenLayoutMessage : IFenriZaClientMessage
    {
        /// <summary>
        /// Computed, so this class always reports ScreenLayout.
        /// </summary>
        public FenriZaClientMessageType Type
        {
            get
            {
                return FenriZaClientMessageType.ScreenLayout;
            }
        }
        public string ScreenType { get; set; }
        public List<ControlData> Controls { get; set; }
    }

    public class SkinInformationMessage : IFenriZaClientMessage
    {
        public FenriZaClientMessageType Type
        {
            get
            {
                return FenriZaClientMessageType.SkinInformation;
            }
        }
        public SkinInformation SkinInformation { get; set; }
    }

    public class DeviceInformationMessage : IFenriZaClientMessage
	{
		public FenriZaClientMessageType Type 
		{
			get
			{
				return FenriZaClientMessageType.DeviceInformation;
			}
		}
        public DeviceInformation DeviceInformation { get; set; }
	}
}
