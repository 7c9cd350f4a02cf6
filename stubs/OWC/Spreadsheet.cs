// Stand-in for Office Web Components (a Windows COM library that can't be had here):
// a spreadsheet with the members WebForm1 calls. Export writes the cells that were set,
// row by row, as tab-separated UTF-8 text with a byte-order mark, which Excel opens.
namespace OWC
{
	using System.Collections.Generic;
	using System.IO;

	public enum SheetExportActionEnum
	{
		ssExportActionNone = 0
	}

	public class SpreadsheetClass
	{
		private readonly Worksheet activeSheet = new Worksheet();

		public Worksheet ActiveSheet
		{
			get { return activeSheet; }
		}
	}

	public class Worksheet
	{
		private readonly Range cells = new Range();

		public Range Cells
		{
			get { return cells; }
		}

		public void Export(string Filename, SheetExportActionEnum Action)
		{
			using (StreamWriter writer = new StreamWriter(Filename, false, new System.Text.UTF8Encoding(true)))
			{
				for (int row = 1; row <= cells.LastRow; row++)
				{
					string[] line = new string[cells.LastColumn];
					for (int col = 1; col <= cells.LastColumn; col++)
						line[col - 1] = System.Convert.ToString(cells[row, col]);
					writer.WriteLine(string.Join("\t", line));
				}
			}
		}
	}

	public class Range
	{
		private readonly Dictionary<long, object> values = new Dictionary<long, object>();

		internal int LastRow;
		internal int LastColumn;

		public object this[int row, int column]
		{
			get
			{
				object value;
				return values.TryGetValue(((long)row << 32) | (uint)column, out value) ? value : null;
			}
			set
			{
				values[((long)row << 32) | (uint)column] = value;
				if (row > LastRow) LastRow = row;
				if (column > LastColumn) LastColumn = column;
			}
		}
	}
}
