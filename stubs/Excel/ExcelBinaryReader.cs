// Stands in for Excel.ExcelBinaryReader of the Excel Data Reader library (BIFF .xls reader) that
// ZenriRo/XLSConfigsContainer.cs uses; the NuGet package ExcelDataReader does the reading.
// As the old reader did, Read returns false on the last row of a sheet and leaves that row
// pending (its cells and Depth readable), so the loader's own step after the loop takes it once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace Excel
{
	public class ExcelBinaryReader
	{
		class Sheet
		{
			public string name;
			public int fieldCount;
			public List<object[]> rows = new List<object[]>();
		}

		List<Sheet> _sheets = new List<Sheet>();
		int _sheetIdx;
		int _rowIdx = -1;
		Stream _stream;

		static ExcelBinaryReader()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		public string ExceptionMessage { get; private set; }

		/// <summary>1-based number of the current row of the sheet (the header row is 1), 0 before the first.</summary>
		public int Depth { get { return _rowIdx + 1; } }

		public string Name { get { return _sheetIdx < _sheets.Count ? _sheets[_sheetIdx].name : null; } }

		public int FieldCount { get { return _sheetIdx < _sheets.Count ? _sheets[_sheetIdx].fieldCount : 0; } }

		public void Initialize(Stream fileStream)
		{
			_stream = fileStream;
			try
			{
				using (IExcelDataReader reader = ExcelReaderFactory.CreateBinaryReader(fileStream, new ExcelReaderConfiguration { LeaveOpen = true }))
				{
					do
					{
						Sheet sheet = new Sheet { name = reader.Name, fieldCount = reader.FieldCount };
						while (reader.Read())
						{
							object[] row = new object[reader.FieldCount];
							for (int i = 0; i < row.Length; i++)
								row[i] = reader.GetValue(i);
							sheet.rows.Add(row);
						}
						_sheets.Add(sheet);
					}
					while (reader.NextResult());
				}
			}
			catch (Exception e)
			{
				_sheets.Clear();
				ExceptionMessage = e.Message;
			}
		}

		/// <summary>Moves to the next row; false when that row is the sheet's last one (left pending) or there is none.</summary>
		public bool Read()
		{
			if (_sheetIdx >= _sheets.Count || _rowIdx + 1 >= _sheets[_sheetIdx].rows.Count)
				return false;
			_rowIdx++;
			return _rowIdx + 1 < _sheets[_sheetIdx].rows.Count;
		}

		public bool NextResult()
		{
			if (_sheetIdx + 1 >= _sheets.Count)
				return false;
			_sheetIdx++;
			_rowIdx = -1;
			return true;
		}

		object GetValue(int i)
		{
			if (_sheetIdx >= _sheets.Count || _rowIdx < 0)
				return null;
			object[] row = _sheets[_sheetIdx].rows[_rowIdx];
			return i < row.Length ? row[i] : null;
		}

		public string GetString(int i)
		{
			object value = GetValue(i);
			return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>An empty cell reads as float.MinValue; a text cell is parsed.</summary>
		public float GetFloat(int i)
		{
			object value = GetValue(i);
			if (value == null)
				return float.MinValue;
			if (value is string)
				return float.Parse((string)value, CultureInfo.InvariantCulture);
			return Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		/// <summary>An empty cell reads as false; a text cell must say true or false.</summary>
		public bool GetBoolean(int i)
		{
			object value = GetValue(i);
			if (value == null)
				return false;
			if (value is bool)
				return (bool)value;
			return Boolean.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		public void Close()
		{
			if (_stream != null)
				_stream.Dispose();
			_stream = null;
			_sheets.Clear();
		}
	}
}
