/*
 * Shows tabular rows as a list, with a header grid and one grid per row cell, each laid out from a
 * ControlData's column widths and styled from the skin item whose Id matches the control's
 * StyleId. The list's binding context is a ControlData whose first row supplies the header values.
 * Each item is a tuple of ControlData, its row cells and the skin. Value turns the headers and the
 * selected row into one string. A zero-width column still gets a definition but no label, so it
 * stays empty.
 */
using System;
using FenriZa.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace FenriZa.Controls
{
	public class BBListView : ListView, IBBControl, IBBFont, IBBVariable
	{
		/// <summary>
		/// Joins the header cells with ^, adds #, then joins the selected row's cells with ^. With
		/// headers A,B and selected row 1,2 the result is "A^B#1^2", and with nothing selected it
		/// is "A^B#".
		/// </summary>
		public string Value
		{
			get
			{
				StringBuilder sb = new StringBuilder();

				/**
				 * The First() call here is used to create the headers.
				 * The cell definition is the headers, and the ItemSource is the data.
				 */
				List<string> headers = (BindingContext as ControlData).Rows.First();

				Tuple<ControlData, List<string>, SkinInformation> item = SelectedItem as Tuple<ControlData, List<string>, SkinInformation>;

				sb.Append(string.Join("^", headers));
				sb.Append("#");
				if (item != null)
				{
					sb.Append(string.Join("^", item.Item2));
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// TextColor implicitly satisfies IBBControl.TextColor and only stores the value, unlike
		/// the other controls, which forward it to the base view.
		/// </summary>
		public FontAttributes FontAttributes { get; set; }
		public double FontSize { get; set; }
		public Color TextColor { get; set; }
		public Color AlternatingRowBackgroundColor { get; set; }


		Color IBBControl.BackgroundColor
		{
			get { return BackgroundColor; }
			set { BackgroundColor = value; }
		}
	}

	/// <summary>
	/// Builds the header row once its binding context, a ControlData and SkinInformation tuple, is
	/// set.
	/// </summary>
	public class BBListViewHeaderGrid : Grid
	{
		public BBListViewHeaderGrid()
		{
			ColumnDefinitions = new ColumnDefinitionCollection();
		}
		
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Expects a Tuple of ControlData and SkinInformation; any other context makes header null
			// and the next line throws.
			Tuple<ControlData, SkinInformation> header = BindingContext as Tuple<ControlData, SkinInformation>;
			ControlData control = header.Item1;
			SkinInformation skin = header.Item2;

			// Header content is built only when the first header is non-empty, and otherwise the
			// grid keeps no columns.
			if (control != null && control.ColumnHeaders != null && !string.IsNullOrEmpty(control.ColumnHeaders.First()))
			{
				// Star widths are relative: widths 1, 2 and 1 give the middle column half of the
				// row.
				for (int i = 0; i < control.ColumnWidths.Count; i++)
				{
					ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(control.ColumnWidths[i], GridUnitType.Star) });
				}

				// Grid isn't setting the header. This is a seperator for the grid at the moment.
				Label l = new Label();
				l.HorizontalOptions = LayoutOptions.Fill;
				// The separator sits in column 0, spans every header column and is added before
				// the header labels, so they draw over it.
				Grid.SetColumnSpan(l, control.ColumnHeaders.Count);	// set span
				l.BackgroundColor = Color.LightGray;
				Children.Add(l);

				if (control.ColumnHeaders != null && control.ColumnHeaders.Count > 0)
				{
					for (int i = 0; i < control.ColumnHeaders.Count; i++)
					{
						// Header i is checked against ColumnWidths[i], so ColumnWidths needs at
						// least as many entries as ColumnHeaders.
						if (control.ColumnWidths[i] > 0)
						{
							BBLabel label = new BBLabel();
							label.Text = control.ColumnHeaders[i];
							label.HorizontalOptions = LayoutOptions.Start;  
							label.VerticalOptions = LayoutOptions.Center;

							// The skin item whose Id equals StyleId supplies Foreground as a hex
							// colour, FontSize as a number and FontWeight, and other keys are
							// ignored. Single needs exactly one matching item.
							if (control.StyleId != string.Empty)
							{
								if (skin.Items.Any(x => x.Id == control.StyleId))
								{
									foreach (KeyValuePair<string, string> kvp in skin.Items.Single(x => x.Id == control.StyleId).Values)
									{
										switch (kvp.Key)
										{
											case ("Foreground"):
												label.TextColor = Color.FromHex(kvp.Value);
												break;
											case ("FontSize"):
												// Scales by device: a skin size of 10 becomes 20 on
												// a tablet and 12 elsewhere.
												label.FontSize = Double.Parse(kvp.Value) * (Device.Idiom == TargetIdiom.Tablet ? 2 : 1.2);
												break;
											case ("FontWeight"):
												label.FontAttributes = kvp.Value == "Bold" ? FontAttributes.Bold : FontAttributes.None;
												break;
										}
									}
								}
							}

							Grid.SetColumn(label, i);
							Children.Add(label);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Each item's cell fills its grid from the bound tuple, using the same width and style rules
	/// as the header grid.
	/// </summary>
	public class BBListViewCell : ViewCell
	{
		/// <summary>
		/// Created once per cell and set as the cell's view in the constructor.
		/// </summary>
		private Grid DataGrid = new Grid();

		public BBListViewCell()
		{
			View = DataGrid;
			DataGrid.ColumnDefinitions = new ColumnDefinitionCollection();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// A null context leaves row null and skips the build, while a context of another type
			// makes the cast throw.
			Tuple<ControlData, List<string>, SkinInformation> item = (Tuple<ControlData, List<string>, SkinInformation>)BindingContext;
			ControlData control = item?.Item1;
			List<string> row = item?.Item2;
			SkinInformation skin = item?.Item3;

			if (row != null)
			{
				for (int i = 0; i < control.ColumnWidths.Count; i++)
				{
					DataGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(control.ColumnWidths[i],GridUnitType.Star) });
				}

				// Labels follow the row's cells, so a row shorter than ColumnWidths leaves its
				// trailing columns empty.
				for (int i = 0; i < row.Count; i++)
				{
					if (control.ColumnWidths[i] > 0)
					{
						BBLabel label = new BBLabel();
						label.Text = row[i];
						label.HorizontalOptions = LayoutOptions.Start;
						label.VerticalOptions = LayoutOptions.Center;

						if (control.StyleId != string.Empty)
						{
							if (skin.Items.Any(x => x.Id == control.StyleId))
							{
								foreach (KeyValuePair<string, string> kvp in skin.Items.Single(x => x.Id == control.StyleId).Values)
								{
									switch (kvp.Key)
									{
										case ("Foreground"):
											label.TextColor = Color.FromHex(kvp.Value);
											break;
										case ("FontSize"):
											label.FontSize = Double.Parse(kvp.Value) * (Device.Idiom == TargetIdiom.Tablet ? 2 : 1.2);
											break;
										case ("FontWeight"):
											label.FontAttributes = kvp.Value == "Bold" ? FontAttributes.Bold : FontAttributes.None;
											break;
									}
								}
							}
						}

						Grid.SetColumn(label, i);
						DataGrid.Children.Add(label);
					}
				}
			}
		}
	}
}
