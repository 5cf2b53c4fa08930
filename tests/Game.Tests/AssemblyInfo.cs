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
		/// Each test run keeps its persistent data (PlayerPrefs, save files, packets) in a folder of its own.
		/// </summary>
		[ModuleInitializer]
		internal static void use_own_data_path()
		{
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", Path.Combine(Path.GetTempPath(), "priteza-tests-" + Guid.NewGuid().ToString("N")));
		}
	}
}
