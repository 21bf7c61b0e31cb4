/*
 * Turns text messages from the server into typed client message objects. `Parse` reads the type
 * name before the first '|' and sends the rest to a parser for device, skin or screen layout
 * payloads. Every other type becomes a bare `FenriZaClientMessage`. Nested payloads are split on
 * the `Constants` separators level by level. Malformed numbers or missing fields throw instead of
 * being skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenriZa.Messages;
using FenriZa.Models;

namespace FenriZa.Services
{
	public static class ClientMessageParser
	{
		public static IFenriZaClientMessage Parse(string m)
		{
			// The count of 2 keeps any further '|' inside the payload; for example,
			// "ScreenLayout|main|x" gives ["ScreenLayout", "main|x"].
			var segments = m.Split(Constants.SegmentSeparator, 2);
			var type = segments[0];
			// `Enum.Parse` accepts an exact member name or a numeric string and throws
			// `ArgumentException` for any other text.
			var messageType = (FenriZaClientMessageType)Enum.Parse(typeof(FenriZaClientMessageType), type);

			switch (messageType)
			{
				case FenriZaClientMessageType.DeviceInformation:
					return ParseDeviceInformationMessage(segments[1]);
				case FenriZaClientMessageType.SkinInformation:
					return ParseSkinInformationMessage(segments[1]);
				case FenriZaClientMessageType.ScreenLayout:
					return ParseScreenLayoutMessage(segments[1]);
				// These types and any undefined numeric value carry no payload, and `segments[1]`
				// is never read, so a bare "Heartbeat" parses.
				case FenriZaClientMessageType.RequestSubscriptionInformation:
				case FenriZaClientMessageType.Heartbeat:
				default:
					return new FenriZaClientMessage
						   {
							   Type = messageType
						   };
			}
		}

		private static DeviceInformationMessage ParseDeviceInformationMessage(string payload)
		{
			var p = payload.Split(Constants.SegmentSeparator);
			// The field order is skin, columns, rows; for example, "3|10|8" gives `SkinId` 3,
			// `GridColumns` 10 and `GridRows` 8.
			var deviceInfo = new DeviceInformation { SkinId = Int32.Parse(p[0]), GridColumns = Int32.Parse(p[1]), GridRows = Int32.Parse(p[2]) };

			return new DeviceInformationMessage
				   {
					   DeviceInformation = deviceInfo
				   };
		}

		private static ScreenLayoutMessage ParseScreenLayoutMessage(string payload)
		{
			var message = new ScreenLayoutMessage();
			// Only the first two segments are read; text after a further '|' is dropped.
			var segments = payload.Split(Constants.SegmentSeparator);

			message.ScreenType = segments[0];
			message.Controls = ParseControlData(segments[1]);

			return message;
		}

		private static List<ControlData> ParseControlData(string payload)
		{
			var items = payload.Split(Constants.ListItemSeparator);
			var controls = new List<ControlData>();

			foreach (var item in items)
			{
				controls.Add(ParseControl(item));
			}
			
			return controls;
		}

		private static ControlData ParseControl(string payload)
		{
			// The fields are: type, column, row, column span, row span, text, action, return
			// fields, style, name, process, tab index, and for grids also rows, headers and widths
			// at indexes 12–14.
			var p = payload.Split(Constants.ListItemContentSeparator);

			var data = new ControlData();

			data.Type = (FenriZaControlType)Enum.Parse(typeof(FenriZaControlType), p[0]);
			data.Column = Int32.Parse(p[1]);
			data.Row = Int32.Parse(p[2]);
			data.ColumnSpan = Int32.Parse(p[3]);
			data.RowSpan = Int32.Parse(p[4]);
			data.Text = p[5];
			data.Action = p[6];
			// An empty field gives an empty list rather than a list holding one empty string.
			data.ReturnFields = !String.IsNullOrEmpty(p[7]) ? p[7].Split(Constants.NestedListSeparator).ToList() : 	new List<string>();
			data.StyleId = p[8];
			data.Name = p[9];
			data.ProcessId = p[10];
			data.TabIndex = Int32.Parse(p[11]);

			if (data.Type == FenriZaControlType.Grid)
			{
				// Rows are split on '#' and cells on '^'; for example, "a^b#c^d" gives
				// [[a,b],[c,d]].
				data.Rows = p[12].Split(Constants.NestedListSeparator).Select(x => x.Split(Constants.ContentSeparator).ToList()).ToList();
				data.ColumnHeaders = p[13].Split(Constants.NestedListSeparator).ToList();
				// Any width that is not an integer throws `FormatException`.
				data.ColumnWidths = p[14].Split(Constants.NestedListSeparator).Select(x => Int32.Parse(x)).ToList();
			}

			return data;
		}

		private static SkinInformationMessage ParseSkinInformationMessage(string payload)
		{
			var message = new SkinInformationMessage();
			
			message.SkinInformation = new SkinInformation();
			message.SkinInformation.Items = new List<SkinInfoItem>();

			// Each '|' segment becomes one skin item, in message order.
			foreach (var data in payload.Split(Constants.SegmentSeparator))
			{
				message.SkinInformation.Items.Add(ParseSkinInfoItem(data));
			}

			return message;
		}

		private static SkinInfoItem ParseSkinInfoItem(string payload)
		{
			var item = new SkinInfoItem();
			item.Values = new Dictionary<string, string>();

			// For example, "1^color~red`size~12" gives `Id` "1" and `Values` {color: red, size:
			// 12}.
			var p = payload.Split(Constants.ContentSeparator);

			item.Id = p[0];

			foreach (var d in p[1].Split(Constants.ListItemSeparator))
			{
				var x = d.Split(Constants.ListItemContentSeparator);
				// `Dictionary.Add` throws `ArgumentException` if a key repeats within one item.
				item.Values.Add(x[0], x[1]);
			}

			return item;
		}
	}
}
