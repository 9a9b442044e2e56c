/*
 * Turns the view-state rows that ViewStateTracer collected into an HTML table and adds that table
 * to the page's trace output. CreateTraceHtmlTextWriter wraps the page writer only when a
 * collected table exists. The wrapper checks each string written to it, and the first time a
 * string starts with the trap fragment, it renders the table just before that string.
 * CreateViewStateTraceTable reads the flat data table, where control rows carry a level and an id
 * and value rows carry a state id and a value, and lays it out as a caption row, a column header
 * row and alternating body rows.
 */
using System;
using System.Data;
using System.IO;
using System.Security;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.UI {
	internal static class ViewStateRender {
		/// <summary>
		/// Each written string is tested against this fragment by prefix only, so the table is
		/// placed in front of the first output that begins with it.
		/// </summary>
		private const string TrapString =
			@"<hr width=100% size=1 color=silver";

		internal static HtmlTextWriter CreateTraceHtmlTextWriter(HtmlTextWriter writer,
			TraceContext trace) {
			var dataTable = ViewStateTracer.GetCollectedData(trace);
			// If nothing was collected, the page's writer is returned unchanged and the trace
			// output is left as it is.
			if (dataTable == null) {
				return writer;
			}
			return new TraceHtmlTextWriter(writer, dataTable);
		}

		internal static Table CreateViewStateTraceTable(DataTable dataTable) {
			var table = new Table {
				Width = Unit.Percentage(100),
				CellPadding = 0,
				CellSpacing = 0
			};

			var row = AddRow(table, false);
			var header = AddHeaderCell(row,
				@"<h3><b>" + Resources.Trace_ViewStateRender_Caption + @"</b></h3>");
			header.CssClass = "alt";
			header.HorizontalAlign = HorizontalAlign.Left;

			row = AddRow(table, false);
			row.CssClass = "subhead";
			row.HorizontalAlign = HorizontalAlign.Left;
			AddHeaderCell(row, Resources.Trace_ViewStateRender_Header_ControlId);
			AddHeaderCell(row, Resources.Trace_ViewStateRender_Header_StateId);
			AddHeaderCell(row, Resources.Trace_ViewStateRender_Header_Value);

			// This is set after the three subhead cells exist, so the caption spans every column.
			header.ColumnSpan = row.Cells.Count;

			var isAlt = false;
			string currentControlRow = null;
			foreach (DataRow dataRow in dataTable.Rows) {
				if (!dataRow.IsNull(ViewStateTracer.ControlLevelField)) {
					// A pending control that reaches another control row never had a value row of
					// its own, so it gets a row with a placeholder state id.
					if (currentControlRow != null) {
						var newRow = AddRow(table, isAlt);
						isAlt = !isAlt;
						AddCell(newRow, currentControlRow);
						AddCell(newRow, Resources.Trace_ViewStateRender_Nothing);
						AddCell(newRow, @"<nobr>");
					}
					var sb = new StringBuilder();
					sb.Append(@"<nobr>");
					// The level sets the indent: a control at level 2 gets eight non-breaking
					// spaces before its encoded id.
					for (var i = 0; i < (int)dataRow[ViewStateTracer.ControlLevelField]; i++) {
						sb.Append(@"&nbsp;&nbsp;&nbsp;&nbsp;");
					}
					sb.Append(WebUtility.HtmlEncode((string)dataRow[ViewStateTracer.ControlIdField], true, true, true));
					currentControlRow = sb.ToString();
				}
				else {
					var newRow = AddRow(table, isAlt);
					isAlt = !isAlt;
					AddCell(newRow, currentControlRow ?? @"<nobr>");
					AddCell(newRow, dataRow[ViewStateTracer.StateIdField], true, false);
					AddCell(newRow, dataRow[ViewStateTracer.ValueField], false, true);
					currentControlRow = null;
				}
			}
			return table;
		}

		private static TableRow AddRow(Table table, bool isAlt) {
			var row = new TableRow();
			table.Rows.Add(row);
			if (isAlt) {
				row.CssClass = "alt";
			}
			return row;
		}

		private static TableHeaderCell AddHeaderCell(TableRow row, string value) {
			var cell = new TableHeaderCell {
				Text = value
			};
			row.Cells.Add(cell);
			return cell;
		}

		private static void AddCell(TableRow row, string value) {
			var cell = new TableCell {
				Text = value ?? Resources.Trace_ViewStateRender_Null
			};
			row.Cells.Add(cell);
		}

		private static void AddCell(TableRow row, object value, bool nobr, bool showNull) {
			// For example, null with showNull false gives an empty cell, null with showNull true
			// gives the null placeholder, and "a<b" with nobr gives "<nobr>" followed by the
			// encoded text.
			var cell = new TableCell {
				Text = value == null || value == DBNull.Value
					? showNull
						? Resources.Trace_ViewStateRender_Null
						: string.Empty
					: (nobr
						? "<nobr>"
						: string.Empty)
						+ WebUtility.HtmlEncode(value.ToString(), true, true, true)
			};
			row.Cells.Add(cell);
		}

		private sealed class TraceHtmlTextWriter : HtmlTextWriter {
			private readonly DataTable dataTable;
			/// <summary>
			/// Makes sure the table is written at most once per writer, even if several strings
			/// begin with the trap fragment.
			/// </summary>
			private bool alreadyWriteAdditionalTraceData;

			internal TraceHtmlTextWriter(TextWriter writer, DataTable dataTable)
				: base(writer) {
				this.dataTable = dataTable;
			}

			public override void Write(string s) {
				if (s == null) {
					return;
				}
				if (s.StartsWith(TrapString)) {
					WriteAdditionalTraceData();
				}
				base.Write(s);
			}

			private void WriteAdditionalTraceData() {
				if (alreadyWriteAdditionalTraceData) {
					return;
				}
				// The flag is set before rendering because rendering the table writes through this
				// same Write override; setting it first keeps a matching string inside the table
				// from starting the render again.
				alreadyWriteAdditionalTraceData = true;

				var table = CreateViewStateTraceTable(dataTable);
				table.RenderControl(this);
			}
		}
	}
}
