// Stand-in for the Windows OleDb Excel provider (ACE/Jet), which Mono lacks ("OleDb is not
// implemented"). Only what testmanager.cs calls: it reads the workbook named by "Data Source=" with
// ExcelDataReader and answers "SELECT * FROM [Sheet$]" as HDR=YES;IMEX=1 would: first row = column
// names, every column a string, blank cells DBNull. The sheet name is matched ignoring case.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace System.Data.OleDb
{
	internal class OleDbConnection
	{
		public string ConnectionString { get; set; }
		// Fill reads the file and lets go of it at once, so the connection is never left open.
		public ConnectionState State => ConnectionState.Closed;
		public void Close() { }
	}

	internal class OleDbCommand
	{
		internal readonly string text;
		internal readonly OleDbConnection connection;
		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			text = cmdText;
			this.connection = connection;
		}
	}

	internal class OleDbDataAdapter
	{
		public OleDbCommand SelectCommand { get; set; }

		public int Fill(DataSet dataSet, string srcTable)
		{
			Match file = Regex.Match(SelectCommand.connection.ConnectionString, @"Data Source\s*=\s*([^;]+)", RegexOptions.IgnoreCase);
			Match sheet = Regex.Match(SelectCommand.text, @"^\s*SELECT\s+\*\s+FROM\s+\[(.+)\$\]\s*$", RegexOptions.IgnoreCase);
			if (!file.Success || !sheet.Success)
				throw new NotSupportedException("Only SELECT * FROM [Sheet$] on a Data Source file is supported");
			string name = sheet.Groups[1].Value;
			using (Stream stream = File.Open(file.Groups[1].Value.Trim().Trim('"'), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
			{
				while (!string.Equals(reader.Name, name, StringComparison.OrdinalIgnoreCase))
					if (!reader.NextResult())
						throw new InvalidOperationException("Could not find the object '" + name + "$' in " + file.Groups[1].Value);
				DataTable table = dataSet.Tables.Add(srcTable);
				if (reader.Read())
					for (int i = 0; i < reader.FieldCount; i++)
					{
						string header = Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
						// Blank or repeated headers get the provider's F1, F2... names.
						table.Columns.Add(string.IsNullOrEmpty(header) || table.Columns.Contains(header) ? "F" + (i + 1) : header, typeof(string));
					}
				while (reader.Read())
				{
					DataRow row = table.NewRow();
					for (int i = 0; i < table.Columns.Count; i++)
					{
						object value = reader.GetValue(i);
						row[i] = value == null ? DBNull.Value : (object)Convert.ToString(value, CultureInfo.InvariantCulture);
					}
					table.Rows.Add(row);
				}
				return table.Rows.Count;
			}
		}

		public void Dispose() { }
	}
}
