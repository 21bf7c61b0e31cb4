/*
 * Checks that ClientMessageParser turns server text into typed messages and that a confirm message
 * writes itself back as text. The server strings put "|" between top-level fields, "`" between
 * list items and "~" between an item's fields. Inside grid data, "#" separates rows and "^"
 * separates cells.
 */
using System.Collections.Generic;
using FenriZa.Messages;
using FenriZa.Models;
using FenriZa.Services;
using Xunit;

namespace FenriZa.Tests
{
	/// <summary>
	/// The message rules that every job rests on.
	/// </summary>
	public class ProtocolTests
	{
		[Fact]
		public void DeviceInformationIsSkinIdColumnsAndRows()
		{
			// The three numbers after the message name map in order to SkinId 3, GridColumns 8 and
			// GridRows 6.
			var message = (DeviceInformationMessage)ClientMessageParser.Parse("DeviceInformation|3|8|6");
			Assert.Equal((3, 8, 6), (message.DeviceInformation.SkinId, message.DeviceInformation.GridColumns, message.DeviceInformation.GridRows));
		}

		[Fact]
		public void ScreenLayoutHoldsAGridAndAControlWithoutReturnFields()
		{
			// The grid item runs: type, column 1, row 2, span 4×3, four empty fields, style S2,
			// name, one empty field, tab index 2, then rows, headers and widths. The label stops
			// after its tab index 999, so it gets an empty ReturnFields list and null Rows.
			var message = (ScreenLayoutMessage)ClientMessageParser.Parse("ScreenLayout|Main|Grid~1~2~4~3~~~~S2~grdStock~~2~Name^Qty#Bolt^5~Name#Qty~1#3`Label~0~0~1~1~Article~~~~lblArticle~~999");
			Assert.Equal("Main", message.ScreenType);
			var grid = message.Controls[0];
			Assert.Equal((FenriZaControlType.Grid, 1, 2, 4, 3, "S2", "grdStock", 2), (grid.Type, grid.Column, grid.Row, grid.ColumnSpan, grid.RowSpan, grid.StyleId, grid.Name, grid.TabIndex));
			Assert.Equal(new[] { new List<string> { "Name", "Qty" }, new List<string> { "Bolt", "5" } }, grid.Rows);
			Assert.Equal(new[] { "Name", "Qty" }, grid.ColumnHeaders);
			Assert.Equal(new[] { 1, 3 }, grid.ColumnWidths);
			var label = message.Controls[1];
			Assert.Equal((FenriZaControlType.Label, "Article", 999), (label.Type, label.Text, label.TabIndex));
			Assert.Empty(label.ReturnFields);
			Assert.Null(label.Rows);
		}

		[Fact]
		public void SkinHoldsItsItems()
		{
			// Each "|" part is one skin item: "^" separates its id from its "`"-separated
			// key~value pairs.
			var skin = ((SkinInformationMessage)ClientMessageParser.Parse("SkinInformation|S1^Foreground~#FF0000`FontSize~12|S2^FontWeight~Bold")).SkinInformation;
			Assert.Equal(new[] { "S1", "S2" }, skin.Items.ConvertAll(item => item.Id));
			Assert.Equal(new Dictionary<string, string> { ["Foreground"] = "#FF0000", ["FontSize"] = "12" }, skin.Items[0].Values);
			Assert.Equal(new Dictionary<string, string> { ["FontWeight"] = "Bold" }, skin.Items[1].Values);
		}

		[Fact]
		public void ScreenLayoutConfirmSendsSingleAndRowVariables()
		{
			var message = new ScreenLayoutConfirmMessage
			{
				DeviceId = "6",
				ButtonPressed = new ControlData { Name = "btnOk", ProcessId = "P1" },
				Variables = new Dictionary<string, string> { ["txtArticle"] = "4711", ["grdStock"] = "Name^Qty#Nut^7" }
			};
			// The expected text is device id, button name and process id, then the variables. Each
			// variable is tagged Single or Row before its name and value, and the grid value keeps
			// its "^" and "#" separators.
			Assert.Equal("ScreenLayoutConfirm|6|btnOk|P1|Single~txtArticle~4711`Row~grdStock~Name^Qty#Nut^7", message.GetMessage());
		}
	}
}
