using System;
using System.IO;
using System.Reflection;
using Game.Tests.Framework;
using UnityEngine;

namespace Game.Tests.Shop
{
	/// <summary>Each test leaves no scene, listener or save folder setting behind.</summary>
	public abstract class ShopTest : IDisposable
	{
		private readonly string m_old_data_path = Environment.GetEnvironmentVariable("PRITEZA_DATA_PATH");

		public void Dispose()
		{
			EngineDriver.reset();
			ShopScene.detach_dead_listeners();
			Loopback.set_static(typeof(NetworkStateManager), "s_currently_connected", false);
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", m_old_data_path);
			foreach (string folder in ShopScene.Folders)
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			ShopScene.Folders.Clear();
		}
	}

	/// <summary>The game scene as the host builds it, over a fresh save folder, online, with the catalogue ready.</summary>
	static class ShopScene
	{
		public static readonly System.Collections.Generic.List<string> Folders = new System.Collections.Generic.List<string>();

		/// <summary>saved: what the save holds before the game scene loads (see returning_player).</summary>
		public static string start(string data_path = null, Action saved = null)
		{
			data_path = fresh_process(data_path);
			Loopback.set_static(typeof(NetworkStateManager), "s_currently_connected", true);
			new GameObject("SaveSystem").AddComponent<SaveSystem>();
			if (saved != null)
				saved();
			Program.load_game_scene();
			TestScene.set(GameUIManager.Instance, "m_screens_root", new GameObject("Screens"));
			// What GameUIManager.late_init would create; its screens are not scene data here.
			TestScene.set(GameUIManager.Instance, "m_main_screen", TestScene.make<MainScreen>("MainScreen"));
			IAPManager.Instance.ToString();
			return data_path;
		}

		/// <summary>No scene, and the statics a new process would have, over a save folder (a fresh one if none is given).</summary>
		public static string fresh_process(string data_path = null)
		{
			EngineDriver.reset();
			detach_dead_listeners();
			if (data_path == null)
				Folders.Add(data_path = Path.Combine(Path.GetTempPath(), "shop_tests_" + Guid.NewGuid().ToString("N")));
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", data_path);
			ABVariables.initialize();
			Loopback.set_static(typeof(TutorialManager), "s_tutorial_tips_completion_status", null);
			foreach (Type entitlement in new[] { typeof(IAPOfferRemoveAds), typeof(IAPOfferRemoveWait), typeof(IAPOfferNewBuyer) })
				Loopback.set_static(entitlement, "s_has_purchased", false);
			return data_path;
		}

		/// <summary>First launched two days ago, tutorial done.</summary>
		public static void returning_player()
		{
			SaveSystem.set_int(PuzzleMain.SAVE_STRING_NUMBER_OF_RUNS, 3);
			TimeUtility.save_date_with_key("PuzzleMain::FirstRunTime", DateTime.Now.AddDays(-2));
			var tips = new System.Collections.BitArray((int)TutorialManager.TutorialTipCategories.SIZE, true);
			SaveSystem.set_bit_array("Tutorial::CS", tips);
		}

		/// <summary>The ad system prefab the Plugins object names, with the game's AdSystemPriteza on it.</summary>
		public static GameObject ad_system_prefab()
		{
			GameObject prefab = new GameObject("AdSystem");
			EngineDriver.register_resource("Prefabs/AdSystem", prefab);
			prefab.AddComponent<AdSystemPriteza>();
			TestScene.set(GameObject.Find("Plugins").GetComponent<PluginPrefabReferences>(), "m_ad_system", prefab);
			return prefab;
		}

		public static void special_iap_prefab()
		{
			PopupSpecialIAP popup = popup<PopupSpecialIAP>("m_special_iap_popup", PopupBase.PopupType.SpecialIAP);
			TestScene.set(popup, "m_purchase_ux", popup.gameObject.AddComponent<PurchaseUX>());
			var labels = new UILabel[3];
			for (int i = 0; i < labels.Length; i++)
				labels[i] = TestScene.make<UILabel>("Price" + i, popup.gameObject);
			TestScene.set(popup, "m_price_labels", labels);
		}

		/// <summary>The popup prefab the scene's UIPrefabReferences field names.</summary>
		public static T popup<T>(string field, PopupBase.PopupType type) where T : PopupBase
		{
			GameObject prefab = new GameObject(typeof(T).Name);
			EngineDriver.register_resource("Prefabs/" + typeof(T).Name, prefab);
			T popup = prefab.AddComponent<T>();
			TestScene.set(popup, "m_popup_type", type);
			TestScene.set(UIPrefabReferences.Instance, field, prefab);
			return popup;
		}

		/// <summary>What the A/B server would report for the variable; the previous value is given back.</summary>
		public static T ab<T>(ABVariable<T> variable, T value)
		{
			T old = variable.Value;
			var sdk = (LeanplumSDK.Var<T>)typeof(ABVariable<T>).GetField("m_internal_variable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(variable);
			typeof(LeanplumSDK.Var<T>).GetProperty("Value").SetValue(sdk, value);
			((Action)typeof(LeanplumSDK.Var).GetField("ValueChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sdk))();
			return old;
		}

		/// <summary>
		/// Takes out of every static event the handlers of destroyed objects and of SongAdLogic, so the
		/// scenes of earlier tests do not answer (static events outlive the scene).
		/// </summary>
		public static void detach_dead_listeners()
		{
			foreach (Assembly assembly in new[] { typeof(PuzzleMain).Assembly, typeof(AdSystem).Assembly })
				foreach (Type type in assembly.GetTypes())
					foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
					{
						if (!typeof(Delegate).IsAssignableFrom(field.FieldType) || field.FieldType.ContainsGenericParameters || type.ContainsGenericParameters)
							continue;
						Delegate list = (Delegate)field.GetValue(null);
						if (list == null)
							continue;
						foreach (Delegate handler in list.GetInvocationList())
						{
							UnityEngine.Object owner = handler.Target as UnityEngine.Object;
							if ((handler.Target is UnityEngine.Object && owner == null) || handler.Method.DeclaringType == typeof(SongAdLogic))
								list = Delegate.Remove(list, handler);
						}
						field.SetValue(null, list);
					}
		}
	}
}
