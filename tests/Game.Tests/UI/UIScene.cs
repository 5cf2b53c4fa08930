/*
 * Builds, for each test, a fresh set of the game's manager objects over that test's own save file.
 * It also offers helpers that assemble prefabs, components and data in the shapes the game code
 * looks up. Private fields are filled through TestScene.set and reflection, so helpers can wire
 * components that have no public setters. A prefab is registered with EngineDriver under a name
 * derived from its UIPrefabReferences field and also stored in that field, so both lookups find
 * the same object. build resets engine and static state before recreating the objects, which lets
 * a test call it again to act as a restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Game.Tests.UI
{
	/// <summary>
	/// The game scene's named objects as Program.load_game_scene makes them (without PuzzleMain's start),
	/// over a save file of their own, and prefabs registered as the engine holds them.
	/// </summary>
	public abstract class UIScene : FreshDataPath
	{
		/// <summary>
		/// The scene's GameUIManager, replaced on each build().
		/// </summary>
		protected GameUIManager m_game_ui;

		protected UIScene()
		{
			// xUnit makes a new instance for each test, so each test starts from a scene built
			// just for it.
			build();
		}

		/// <summary>Builds the scene again over the same save file (a restart).</summary>
		protected void build()
		{
			EngineDriver.reset();
			// Clears the static tutorial completion status so it does not carry over from an
			// earlier build.
			typeof(TutorialManager).GetField("s_tutorial_tips_completion_status", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			// Destroyed objects of earlier tests stay subscribed to these static events; a process starts without them.
			foreach (var (type, name) in new[] { (typeof(PopupUIManager), "s_popup_dismiss_event"), (typeof(GameUIPanel), "s_panel_enabled"),
				(typeof(GameUIPanel), "s_panel_disabled"), (typeof(GameUIManager), "s_sub_screen_activated_event"),
				(typeof(PlayerResourceManager), "s_coins_gained_event"), (typeof(PlayerResourceManager), "s_coins_spent_event"),
				(typeof(PlayerResourceManager), "s_hints_gained_event"), (typeof(PlayerResourceManager), "s_infinite_coins_changed") })
			{
				type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			}
			// SaveSystem is created before any manager object.
			new GameObject("SaveSystem").AddComponent<SaveSystem>();
			GameObject game_ui = new GameObject("GameUIManager");
			game_ui.AddComponent<UIPrefabReferences>();
			game_ui.AddComponent<ThemeManager>();
			m_game_ui = game_ui.AddComponent<GameUIManager>();
			// Root and background objects GameUIManager expects, set before the other managers are
			// added.
			TestScene.set(m_game_ui, "m_screens_root", new GameObject("Screens"));
			TestScene.set(m_game_ui, "m_background_anchor", new GameObject("Background"));
			new GameObject("PopupUIManager").AddComponent<PopupUIManager>();
			new GameObject("PuzzleGroupManager").AddComponent<PuzzleGroupManager>();
			new GameObject("PowerManager").AddComponent<PowerManager>();
			new GameObject("HUDUIManager").AddComponent<HUDUIManager>();
			// Loads player resources from the save, giving the starting coin balance that the
			// tests count from.
			PlayerResourceManager.Instance.load_instance_data();
		}

		/// <summary>What GameUIManager.late_init does with the main screen prefab.</summary>
		protected MainScreen main_screen()
		{
			GameObject go = new GameObject("MainScreen");
			// Built inactive so the panel's screen type is set before it is enabled; it is then
			// registered and made the current core screen.
			go.SetActive(false);
			TestScene.set(go.AddComponent<GameUIPanel>(), "m_screen_type", GameUIManager.PanelScreenTypes.MainScreen);
			MainScreen main = go.AddComponent<MainScreen>();
			TestScene.set(m_game_ui, "m_main_screen", main);
			m_game_ui.register_display_object(go, GameUIManager.PanelScreenTypes.MainScreen, false);
			m_game_ui.switch_to_core_screen(GameUIManager.PanelScreenTypes.MainScreen, false);
			return main;
		}

		/// <summary>A prefab registered with the engine and named in UIPrefabReferences.</summary>
		protected static GameObject prefab(string reference_field)
		{
			// Turns the field name into an object name: drop the first two characters (m_), split
			// on underscores and capitalize each word, so m_exit_screen gives ExitScreen. An empty
			// word, as from a double underscore, throws.
			string name = string.Concat(Array.ConvertAll(reference_field.Substring(2).Split('_'), w => char.ToUpper(w[0]) + w.Substring(1)));
			GameObject go = new GameObject(name);
			EngineDriver.register_resource(name, go);
			TestScene.set(UIPrefabReferences.Instance, reference_field, go);
			return go;
		}

		protected static GameObject child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}

		protected static T add<T>(GameObject go, params object[] fields) where T : Component
		{
			T component = go.AddComponent<T>();
			// fields alternates names and values; an odd count throws when the last name has no
			// value.
			for (int i = 0; i < fields.Length; i += 2)
			{
				TestScene.set(component, (string)fields[i], fields[i + 1]);
			}
			return component;
		}

		/// <summary>The tutorial prefab: one tip set per entry, each with its number of tips.</summary>
		protected static void tutorial_prefab(params (TutorialManager.TutorialTipCategories category, int tips, bool replay)[] defs)
		{
			GameObject p = prefab("m_tutorial_tips");
			// TutorialTipSet is a private nested type, so the sets are created and filled by
			// reflection.
			Type set_type = typeof(TutorialManager).GetNestedType("TutorialTipSet", BindingFlags.NonPublic);
			Array sets = Array.CreateInstance(set_type, defs.Length);
			for (int i = 0; i < defs.Length; i++)
			{
				var tips = new PopupTutorial[defs[i].tips];
				for (int j = 0; j < tips.Length; j++)
				{
					// Tips are named from the set index and tip index (Tip01 is set 0, tip 1) and
					// parented to the prefab that holds TutorialManager.
					tips[j] = child(p, "Tip" + i + j).AddComponent<PopupTutorial>();
				}
				object set = Activator.CreateInstance(set_type);
				TestScene.set(set, "m_tutorial_tips", tips);
				TestScene.set(set, "m_category", defs[i].category);
				// The replay flag is stored as m_ignore_completion_status.
				TestScene.set(set, "m_ignore_completion_status", defs[i].replay);
				sets.SetValue(set, i);
			}
			add<TutorialManager>(p, "m_tutorial_tip_sets", sets);
		}

		protected static PopupTutorial[] tutorial_tips()
		{
			// Includes inactive tips, in hierarchy order, which follows the order in which
			// tutorial_prefab created them.
			return TutorialManager.Instance.GetComponentsInChildren<PopupTutorial>(true);
		}

		/// <summary>The hint manager prefab: one hint per type, in type order, shown until dismissed.</summary>
		protected static void hint_prefab()
		{
			GameObject p = prefab("m_hints");
			var hints = new PopupHint[(int)PopupHint.HintType.SIZE];
			for (int i = 0; i < hints.Length; i++)
			{
				// The hint at index i has type i, never times out (-1) and attaches to the prefab
				// root when shown.
				hints[i] = add<PopupHint>(child(p, "Hint" + i), "m_hint_type", (PopupHint.HintType)i, "m_seconds_to_show", -1f,
					"m_object_to_attach_to_when_showing", p);
			}
			add<HintManager>(p, "m_popup_hints", hints);
		}

		/// <summary>
		/// The hint manager with the use-power hint already shown and 50 coins left, so the visit-shop hint comes next.
		/// </summary>
		protected static HintManager visit_shop_hint_next()
		{
			var shown = new BitArray((int)PopupHint.HintType.SIZE);
			// The UsePower bit is saved and 450 coins are spent before hint_prefab adds the
			// manager.
			shown[(int)PopupHint.HintType.UsePower] = true;
			SaveSystem.set_bit_array("HintManager::m_hint_popup_shown_status", shown);
			PlayerResourceManager.Instance.spend_currency(450, false, true, PlayerResourceManager.CurrencySpendSource.Theme);
			hint_prefab();
			return HintManager.Instance;
		}

		protected static void puzzles_loaded(int count)
		{
			for (int i = 0; i < count; i++)
			{
				// Each load raises Puzzle's static event with a null argument.
				raise(typeof(Puzzle), "s_puzzle_loaded_event", new object[] { null });
			}
		}

		protected List<Theme> themes(params (string name, int price, int records)[] defs)
		{
			var list = new List<Theme>();
			foreach (var def in defs)
			{
				// Each theme lives on a child object of GameUIManager named after it.
				list.Add(add<Theme>(child(m_game_ui.gameObject, def.name), "m_name", def.name, "m_price", def.price, "m_platinum_requirement", def.records));
			}
			// Replaces ThemeManager's list with these themes, so theme indexes match the order of
			// defs.
			TestScene.set(m_game_ui.GetComponent<ThemeManager>(), "m_themes", list);
			return list;
		}

		/// <summary>The theme popup prefab, and the popup PopupUIManager makes of it.</summary>
		protected static PopupTheme theme_popup()
		{
			GameObject go = prefab("m_theme_message");
			add<PopupTheme>(go, "m_popup_type", PopupBase.PopupType.ThemeMessage, "m_confirm_button", child(go, "Confirm"), "m_coins_button", child(go, "Coins"),
				"m_locked_button", child(go, "Locked"), "m_shop_button", child(go, "Shop"), "m_buy_all_themes_button", child(go, "All"),
				"m_title_label", child(go, "Title").AddComponent<UILabel>(), "m_message_label", child(go, "Message").AddComponent<UILabel>(),
				"m_screen_shot", child(go, "Shot").AddComponent<UITexture>());
			// Returns the popup PopupUIManager holds for ThemeMessage, not the prefab's own
			// component.
			return (PopupTheme)PopupUIManager.Instance.get_popup(PopupBase.PopupType.ThemeMessage);
		}

		protected static void raise(Type type, string static_event, params object[] args)
		{
			// Reads the delegate behind a field-like static event. Null means no subscribers, and
			// then nothing is raised. DynamicInvoke needs args to match the delegate's parameters.
			var handler = (Delegate)type.GetField(static_event, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
			handler?.DynamicInvoke(args);
		}
	}
}
