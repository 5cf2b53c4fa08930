using System;

/// <summary>
/// The setting PRITEZA_HOST_MAP ("host=address:port,...") points the code's fixed host names at
/// another address, such as a server on this machine. A name matches its own entry or the entry of
/// a parent domain ("pool.ntp.org" also covers "2.pool.ntp.org"). An unmapped name becomes one longer than
/// 255 characters, which .NET refuses before asking a name server, so its lookup fails on this machine.
/// </summary>
public static class HostMap
{
	private static readonly string UNRESOLVABLE = new string('x', 256);

	public static string get_host(string host)
	{
		string[] target = find(host);
		return target != null ? target[0] : UNRESOLVABLE;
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
