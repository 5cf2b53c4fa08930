using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	internal static class TestRun
	{
		/// <summary>
		/// The code's NTP names map to a name longer than 255 characters, which .NET refuses before any lookup,
		/// so no test asks a name server; a test that maps other hosts keeps this entry.
		/// </summary>
		internal static readonly string HOST_MAP = "pool.ntp.org=" + new string('n', 256);

		/// <summary>
		/// Each test run keeps its persistent data (PlayerPrefs, save files, packets) in a folder of its own.
		/// </summary>
		[ModuleInitializer]
		internal static void use_own_data_path()
		{
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", Path.Combine(Path.GetTempPath(), "priteza-tests-" + Guid.NewGuid().ToString("N")));
			Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", HOST_MAP);
		}
	}
}
