using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Game.Tests.Framework;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
	public class StartTests : GameTest
	{
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void loading_loads_the_game_scene_once_when_downloads_finish_or_after_the_timeout(bool downloads_answer)
		{
			if (!downloads_answer)
			{
				var silent = new ABTestManager();
				typeof(ABTestManager).GetProperty("Initialized").SetValue(silent, true);
				Loopback.set_static(typeof(Singleton<ABTestManager>), "s_instance", silent);
			}
			Program.create_launch_scene();
			int loads = 0;
			EngineDriver.register_scene("PritezaScene", () => loads++);
			var loading = UnityEngine.Object.FindObjectOfType(typeof(Loading));
			TestScene.set(loading, "m_var_loaded_timeout", 1);

			EngineDriver.step(10);
			Assert.Equal(downloads_answer ? 1 : 0, loads);
			Stopwatch wall = Stopwatch.StartNew();
			while (loads == 0 && wall.Elapsed.TotalSeconds < 5)
			{
				EngineDriver.step();
				Thread.Sleep(20);
			}
			Assert.True(downloads_answer || wall.Elapsed.TotalSeconds > 0.5);
			EngineDriver.step(60);
			Assert.Equal(1, loads);
			Assert.Equal(!downloads_answer, TestScene.get<bool>(loading, "s_timeout_called"));
		}
	}
}
