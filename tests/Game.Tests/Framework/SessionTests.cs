/*
 * Checks the order of session events over two pause-resume cycles and a quit, and that the session
 * count, also kept in PlayerPrefs, rises by one over the test.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
	public class SessionTests
	{
		[Fact]
		public void pause_resume_and_quit_raise_their_events_and_count_sessions()
		{
			EngineDriver.reset();
			var seen = new List<string>();
			SessionManager.OnApplicationPauseEvent += new_session => seen.Add("pause");
			SessionManager.OnApplicationResumeEvent += new_session => seen.Add("resume " + new_session);
			SessionManager.OnApplicationQuitEvent += () => seen.Add("quit");
			int sessions = SessionManager.get_num_sessions_played();

			EngineDriver.pause_application(true);
			EngineDriver.pause_application(false);
			// Resume reports whether a new session starts: true by default, false after this call.
			SessionManager.set_start_new_session_on_resume(false);
			EngineDriver.pause_application(true);
			EngineDriver.pause_application(false);
			EngineDriver.quit_application();

			Assert.Equal(new[] { "pause", "resume True", "pause", "resume False", "quit" }, seen);
			Assert.Equal(sessions + 1, SessionManager.get_num_sessions_played());
			Assert.Equal(sessions + 1, PlayerPrefs.GetInt("Sessions:num_played"));
		}
	}
}
