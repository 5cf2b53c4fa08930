/*
 * Checks that a case study assigns a player one case, saves its id in PlayerPrefs and keeps it
 * across relaunches. Each scene registers a manager prefab holding a study with cases A and B,
 * whose pick chances the test sets; relaunch destroys the manager and plugins and builds the scene
 * again with new chances. The tests also cover explicit selection, a stored id that matches no
 * case, and a new-player study under a run count.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests.CaseStudies
{
	public class CaseStudyTests : FreshDataPath
	{
		/// <summary>
		/// Cases of the most recently built scene; each relaunch replaces them.
		/// </summary>
		static Case[] s_cases;

		// Scene data: the Plugins object with the case-study manager prefab (a study "Pace" with cases A and B).
		static void scene<TStudy>(int chance_a, int chance_b) where TStudy : CaseStudy
		{
			GameObject prefab = new GameObject("CaseStudyManager");
			prefab.AddComponent<CaseStudyManagerPriteza>();
			TStudy study = TestScene.make<TStudy>("Pace", prefab);
			TestScene.set(study, "m_case_study_name", "Pace");
			TestScene.set(study, "m_metrics_key", "PaceCase");
			TestScene.set(study, "m_player_pref_key", "CS::pace");
			s_cases = new Case[] { TestScene.make<Case>("A", study.gameObject), TestScene.make<Case>("B", study.gameObject) };
			for (int i = 0; i < 2; ++i)
			{
				// Ids start at 1, so a saved choice of case B is stored as 2.
				s_cases[i].m_playerpref_id = i + 1;
				s_cases[i].m_parameter_name = s_cases[i].name;
				s_cases[i].m_metrics_value = "value_" + s_cases[i].name;
			}
			s_cases[0].m_proc_chance = chance_a;
			s_cases[1].m_proc_chance = chance_b;
			// The manager prefab is reachable both as the resource named CaseStudyManager and
			// through the Plugins references.
			EngineDriver.register_resource("CaseStudyManager", prefab);
			TestScene.set(TestScene.make<PluginPrefabReferences>("Plugins"), "m_case_study_manager", prefab);
			// The save system is made only once, so relaunches keep the first one.
			if (GameObject.Find("SaveSystem") == null)
			{
				TestScene.make<SaveSystem>("SaveSystem");
			}
		}

		static void relaunch(int chance_a, int chance_b)
		{
			Object.Destroy(Object.FindObjectOfType(typeof(CaseStudyManager)));
			Object.Destroy(GameObject.Find("Plugins"));
			// The step lets the deferred destroys take effect before the scene is built again.
			EngineDriver.step();
			scene<CaseStudy>(chance_a, chance_b);
		}

		[Fact]
		public void a_case_study_picks_its_cohort_once_and_keeps_it()
		{
			EngineDriver.reset();
			scene<CaseStudy>(0, 100);

			// Chances 0 and 100 pick B, and the lower-case study name still finds it.
			Assert.Equal("B", CaseStudyManager.get_current_case_study_case("pace").m_parameter_name);
			Assert.Equal(2, PlayerPrefs.GetInt("CS::pace"));
			Assert.True(CaseStudyManager.IsInitialized);

			// The new chances would pick A, but the saved id 2 keeps B.
			relaunch(100, 0);
			Assert.Equal("B", CaseStudyManager.get_current_case_study_case("Pace").m_parameter_name);
			Assert.Null(CaseStudyManager.get_case_study("Other"));
		}

		[Fact]
		public void a_chosen_case_is_saved_and_conditions_and_stale_ids_leave_no_case()
		{
			EngineDriver.reset();
			scene<CaseStudy>(100, 0);
			CaseStudyManagerPriteza manager = (CaseStudyManagerPriteza)Object.FindObjectOfType(typeof(CaseStudyManager));
			// No manager exists until the query below creates one from the registered prefab.
			Assert.Null(manager);
			Assert.Equal("A", CaseStudyManager.get_current_case_study_case("Pace").m_parameter_name);
			manager = (CaseStudyManagerPriteza)Object.FindObjectOfType(typeof(CaseStudyManager));

			manager.select_and_save_specific_case_study("Pace", "B");
			Assert.Equal(2, PlayerPrefs.GetInt("CS::pace"));
			// A lower-case case name selects B as well.
			manager.select_and_save_specific_case_study("Pace", "b");
			Assert.Equal("B", CaseStudyManager.get_current_case_study_case("Pace").m_parameter_name);

			// A stored id that matches no case gives no case, and the stored 7 is left as it was.
			PlayerPrefs.SetInt("CS::pace", 7);
			relaunch(100, 0);
			Assert.Null(CaseStudyManager.get_current_case_study_case("Pace"));
			Assert.Equal(7, PlayerPrefs.GetInt("CS::pace"));

			EngineDriver.reset();
			typeof(PuzzleMain).GetProperty("NumberOfRuns").SetValue(null, 3);
			// With three runs played, the new-player study assigns no case and writes no key.
			scene<NewPlayerCaseStudy>(100, 0);
			Assert.Null(CaseStudyManager.get_current_case_study_case("Pace"));
			Assert.False(PlayerPrefs.HasKey("CS::pace"));
			// The run count is static, so it is put back to 0 for later tests.
			typeof(PuzzleMain).GetProperty("NumberOfRuns").SetValue(null, 0);
		}
	}
}
