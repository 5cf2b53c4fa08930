/*
 * Checks the A/B variables: a variable starts from its default, takes a value from an overrides
 * JSON file in the persistent data folder, and follows a value later delivered by the SDK, raising
 * its change event. The keyed getters read values that initialize defines, and unknown keys give
 * defaults.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
	public class ABVariableTests
	{
		static void sdk_reports_value<T>(LeanplumSDK.Var<T> sdk_variable, T value)
		{
			// Sets the SDK variable's value by reflection and invokes the private ValueChanged
			// callback on its base class.
			typeof(LeanplumSDK.Var<T>).GetProperty("Value").SetValue(sdk_variable, value);
			var changed = (Action)typeof(LeanplumSDK.Var).GetField("ValueChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sdk_variable);
			changed();
		}

		[Fact]
		public void variable_reads_default_then_override_file_and_raises_change()
		{
			EngineDriver.reset();
			string folder = Path.Combine(Application.persistentDataPath, Application.bundleIdentifier);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "ABTestOverrides.json"), "{\"Test.Overridden\": 7, \"Test.Text\": \"file\"}");
			// The platform becomes iPhone and the cached overrides singleton is cleared, so a new
			// instance reads the file just written; finally restores Android and clears it again.
			Loopback.set_static(typeof(Platforms), "platform", Platform.IPhone);
			Loopback.set_static(typeof(Singleton<ABVariableFileOverrides>), "s_instance", null);
			try
			{
				var plain = new ABVariableInt("Test.Plain", 3);
				var overridden = new ABVariableInt("Test.Overridden", 3);
				var text = new ABVariableString("Test.Text", "default");
				Assert.Equal(3, plain.Value);
				Assert.Equal(7, overridden.Value);
				Assert.Equal("file", text.Value);

				int changes = 0;
				plain.OnValueChanged += () => changes++;
				// The wrapper's private SDK variable is taken by reflection so that a change can
				// be delivered on it.
				var sdk_variable = (LeanplumSDK.Var<int>)typeof(ABVariable<int>).GetField("m_internal_variable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(plain);
				sdk_reports_value(sdk_variable, 5);
				// One delivery raises OnValueChanged once, and Value then gives the SDK's 5.
				Assert.Equal(1, changes);
				Assert.Equal(5, plain.Value);
			}
			finally
			{
				Loopback.set_static(typeof(Platforms), "platform", Platform.Android);
				Loopback.set_static(typeof(Singleton<ABVariableFileOverrides>), "s_instance", null);
				File.Delete(Path.Combine(folder, "ABTestOverrides.json"));
			}
		}

		[Fact]
		public void keyed_getters_read_the_variables_initialize_defines_and_defaults_for_unknown_keys()
		{
			ABVariables.initialize();
			// Initialize runs twice; the values below are read after both calls.
			ABVariables.initialize();

			Assert.Equal(600, ABVariables.get_iap_reward_amount("TierTwo"));
			Assert.Equal(10, ABVariables.get_int("HintPackages.Package1.Cost"));
			Assert.True(ABVariables.get_interstitial_placement_enabled(ABVariables.IDLE_PLACEMENT));
			Assert.False(ABVariables.get_iap_cooldown_enabled_at_start("Ad Disabler"));
			// A key with no variable gives 0 rather than failing.
			Assert.Equal(0, ABVariables.get_int("No.Such.Key"));
			Assert.Empty(ABVariables.get_int_array("GroupPuzzleOrder.Group1"));
			Assert.Contains(ABTestManager.get_all_ab_variable_data(), d => d.LeanplumName == "IAPAmount.Coins.TierFour" && d.LocalName == "KEYED_VARIABLES");
		}
	}
}
