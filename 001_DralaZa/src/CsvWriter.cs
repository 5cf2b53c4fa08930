/*
 * Fields are buffered in m_row until create_new_row joins them with the separator and writes the
 * line, so the order of calls decides the rows. Dispose writes any pending partial row before
 * closing the file.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Writes rows of separated fields to a file under Application.persistentDataPath.
/// </summary>
public class CsvWriter : IDisposable
{
	private StreamWriter m_writer;
	private string m_separator;
	private List<string> m_row = new List<string>();

	public CsvWriter(string file_name, string separator, bool append)
	{
		// With append false, an existing file is overwritten.
		m_writer = new StreamWriter(Path.Combine(UnityEngine.Application.persistentDataPath, file_name), append);
		m_separator = separator;
	}

	public void write_field(object value)
	{
		// The invariant culture keeps decimal points fixed across locales; a null value becomes an
		// empty field.
		m_row.Add(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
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
