using System;

/// <summary>
/// The setting PRITEZA_HOST_MAP ("host=address:port,...") points the code's fixed host names at
/// another address, such as a server on this machine. A name matches its own entry or the entry of
/// a parent domain ("pool.ntp.org" also covers "2.pool.ntp.org"). Unmapped names stay as they are.
/// </summary>
public static class HostMap
{
	public static string get_host(string host)
	{
		string[] target = find(host);
		return target != null ? target[0] : host;
	}

	public static int get_port(string host, int port)
	{
		string[] target = find(host);
		return target != null && target.Length > 1 ? int.Parse(target[1]) : port;
	}

	private static string[] find(string host)
	{
		string setting = Environment.GetEnvironmentVariable("PRITEZA_HOST_MAP");
		if (string.IsNullOrEmpty(setting))
		{
			return null;
		}

		foreach (string entry in setting.Split(','))
		{
			string[] pair = entry.Split('=');
			string name = pair[0].Trim();
			if (pair.Length == 2 && (host == name || host.EndsWith("." + name)))
			{
				return pair[1].Trim().Split(':');
			}
		}
		return null;
	}
}
