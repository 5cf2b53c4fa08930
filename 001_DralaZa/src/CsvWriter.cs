using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Writes rows of separated fields to a file; a relative file name is taken under
/// Application.persistentDataPath. Fields holding the separator, quotes or line breaks are quoted.
/// </summary>
public class CsvWriter : IDisposable
{
	private StreamWriter m_writer;
	private string m_separator;
	private List<string> m_row = new List<string>();

	public CsvWriter(string file_name, string separator, bool append)
	{
		string path = Path.Combine(UnityEngine.Application.persistentDataPath, file_name);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		m_writer = new StreamWriter(path, append);
		m_separator = separator;
	}

	public void write_field(object value)
	{
		string field = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		if (field.Contains(m_separator) || field.Contains("\"") || field.Contains("\n"))
		{
			field = "\"" + field.Replace("\"", "\"\"") + "\"";
		}
		m_row.Add(field);
	}

	public void create_new_row()
	{
		m_writer.WriteLine(string.Join(m_separator, m_row.ToArray()));
		m_row.Clear();
	}

	public void flush()
	{
		m_writer.Flush();
	}

	public void Dispose()
	{
		if (m_row.Count > 0)
		{
			create_new_row();
		}
		m_writer.Dispose();
	}
}
