/*
 * Builds the automation scene by hand and checks that its view model binds its data context, that
 * the save-file and theme items hand their values on, and that the seconds-to-solve button takes
 * keyboard and step input within bounds. Each test resets the engine driver first, as the setup
 * values read here are static.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests.Automation
{
	public class AutomationSceneTests
	{
		// Scene data of the automation scene: the view (NguiRootContext) and the settings beside the view model.
		static ViewModelAutomatedScene scene()
		{
			GameObject go = new GameObject("AutomatedScene");
			// The object stays inactive while the private view field and the setup are assigned,
			// so the components are wired before activation starts them.
			go.SetActive(false);
			ViewModelAutomatedScene view_model = go.AddComponent<ViewModelAutomatedScene>();
			TestScene.set(view_model, "m_view", go.AddComponent<NguiRootContext>());
			view_model.AutoSetup = go.AddComponent<AutomationSetup>();
			go.SetActive(true);
			return view_model;
		}

		[Fact]
		public void view_model_binds_its_context_and_items_carry_their_names()
		{
			EngineDriver.reset();
			ViewModelAutomatedScene view_model = scene();
			Assert.Same(view_model.RootContext, TestScene.get<EZData.IContext>(view_model.GetComponent<NguiRootContext>(), "m_context"));
			Assert.Same(view_model, view_model.RootContext.ViewModelAutomatedScene);

			SaveFileOption option = new SaveFileOption();
			option.FileName = "PritezaSave_B";
			option.on_click();
			Assert.Equal("PritezaSave_B", view_model.AutoSetup.AlternateFileName);

			Theme theme = TestScene.make<Theme>("Night");
			TestScene.set(theme, "m_name", "Night");
			Assert.Equal("Night", new ThemeItem(theme).ThemeName);
		}

		[Fact]
		public void keyboard_entry_sets_the_solve_time_once_and_items_need_the_setup()
		{
			EngineDriver.reset();
			// No scene exists yet, so these items have no setup to write to; the test only needs
			// them not to throw.
			new SaveFileOption { FileName = "none" }.on_click();
			new ThemeItem(TestScene.make<Theme>("Day")).select_theme();

			ViewModelAutomatedScene view_model = scene();
			SecondsToCompletePuzzleOptionButton button = TestScene.make<SecondsToCompletePuzzleOptionButton>("Seconds");
			TestScene.set(button, "m_keyboard_input", true);
			AutomationSetup.SecondsToCompletePuzzle = 5;
			button.SendMessage("OnClick");
			Assert.Equal("5", AutomationSetup.s_keyboard_input.text);

			// Typed text is not applied while the keyboard is still open: after a step the value
			// stays 5.
			AutomationSetup.s_keyboard_input.text = "150";
			EngineDriver.step();
			Assert.Equal(5, AutomationSetup.SecondsToCompletePuzzle);
			// Once the keyboard is done, 150 is stored clamped to 99, auto-complete reads true and
			// the static keyboard reference is cleared.
			AutomationSetup.s_keyboard_input.done = true;
			EngineDriver.step();
			Assert.Equal(99, AutomationSetup.SecondsToCompletePuzzle);
			Assert.True(AutomationSetup.AutoCompletePuzzle);
			Assert.Null(AutomationSetup.s_keyboard_input);

			TestScene.set(button, "m_keyboard_input", false);
			// A step of -120 from 99 would give -21; the value stops at 0 and auto-complete then
			// reads false.
			TestScene.set(button, "m_increment", -120);
			button.SendMessage("OnClick");
			Assert.Equal(0, AutomationSetup.SecondsToCompletePuzzle);
			Assert.False(AutomationSetup.AutoCompletePuzzle);
		}
	}
}
