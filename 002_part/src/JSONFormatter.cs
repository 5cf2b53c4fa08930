/*
 * Pretty-prints JSON text by re-emitting it one character at a time, with four spaces of
 * indentation per nesting level. It adds a line break after each opening bracket and comma and a
 * space after each colon. Spaces, tabs and line feeds outside strings are dropped, and the input
 * is neither parsed nor validated.
 */
using System;
using System.Text;

public static class JSONFormatter
{
    public static String format(String json)
    {
        int indentation = 0;
        // Tracks whether the scan is inside a string literal, where brackets, commas and colons
        // are copied unchanged.
        bool inQuotes = false;
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < json.Length; i++)
        {
            char ch = json[i];

            switch (ch)
            {
                case '{':
                case '[':
                    if (!inQuotes)
                    {
                        // For example {"a":1} becomes {, then a new line indented four spaces
                        // holding "a": 1, then a new line and }.
                        sb.Append(ch + "\n" + Repeat("    ", indentation + 1));
                        indentation++;
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                    break;
                case '}':
                case ']':
                    if (!inQuotes)
                    {
                        indentation--;
                        sb.Append("\n" + Repeat("    ", indentation) + ch);
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                    break;
                case ',':
                    if (!inQuotes)
                    {
                        sb.Append(",\n" + Repeat("    ", indentation));
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                    break;
                case ':':
                    if (!inQuotes)
                    {
                        sb.Append(": ");
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                    break;
                case ' ':
                case '\t':
                    if (inQuotes)
                    {
                        sb.Append(ch);
                    }
                    break;
                case '\n':
                    if (inQuotes)
                    {
                        sb.Append(ch);
                    }
                    break;
                case '\"':
                    // A quote preceded by a backslash is escaped and does not toggle the state; a
                    // quote at index 0 does not toggle it either.
                    if (i > 0 && json[i - 1] != '\\')
                    {
                        inQuotes = !inQuotes;
                    }
                    sb.Append(ch);
                    break;
                default:
                    sb.Append(ch);
                    break;
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns str repeated count times; null or empty input comes back as is, and a count of 0
    /// gives an empty string.
    /// </summary>
    public static string Repeat(this string str, int count)
    {
        if (String.IsNullOrEmpty(str))
        {
            return str;
        }

        StringBuilder sb = new StringBuilder(str.Length * count);
        for (int i = 0; i < count; ++i)
        {
            sb.Append(str);
        }

        return sb.ToString();
    }
}
