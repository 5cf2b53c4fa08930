using System;
using System.IO;

namespace Game.Tests
{
	/// <summary>
	/// Gives each test of a class its own empty persistent data folder, so save files of other tests are not read.
	/// </summary>
	public abstract class FreshDataPath : IDisposable
	{
		private readonly string m_old = Environment.GetEnvironmentVariable("PRITEZA_DATA_PATH");
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "priteza-i9-" + Guid.NewGuid().ToString("N"));

		protected FreshDataPath()
		{
			Directory.CreateDirectory(m_dir);
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", m_dir);
		}

		public void Dispose()
		{
			UnityEngine.EngineDriver.reset();
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", m_old);
			Directory.Delete(m_dir, true);
		}
	}
}
