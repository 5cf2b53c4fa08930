using System;
using UnityEngine;

/// <summary>
/// The start: does the engine's part of launching the game. It creates the launch scene's named objects,
/// runs frames, builds the game scene's named roots when the code loads "PritezaScene", runs frames until
/// PuzzleMain reports that the game has finished initialising (or a frame limit), then delivers quit.
/// </summary>
public static class Program
{
	private const string GAME_SCENE = "PritezaScene";
	private const int MAX_FRAMES = 3000;

	public static int Main(string[] args)
	{
		bool finished = false;
		PuzzleMain.on_game_finished_initializing_event += () => finished = true;

		create_launch_scene();

		bool done = EngineDriver.run_until(() => finished, MAX_FRAMES);
		Debug.Log(done ? "Host: the game finished initialising." : "Host: frame limit reached before the game finished initialising.");

		EngineDriver.quit_application();
		EngineDriver.step();
		return done ? 0 : 1;
	}

	public static void create_launch_scene()
	{
		EngineDriver.register_scene(GAME_SCENE, load_game_scene);

		GameObject save_system = new GameObject("SaveSystem");
		save_system.AddComponent<SaveSystem>();
		save_system.AddComponent<DontDestroyOnLoad>();
		new GameObject("Loading").AddComponent<Loading>();
	}

	public static void load_game_scene()
	{
		GameObject game_ui = new GameObject("GameUIManager");
		game_ui.AddComponent<UIPrefabReferences>();
		game_ui.AddComponent<ThemeManager>();
		game_ui.AddComponent<GameUIManager>();
		new GameObject("PopupUIManager").AddComponent<PopupUIManager>();
		new GameObject("PuzzleGroupManager").AddComponent<PuzzleGroupManager>();
		new GameObject("PowerManager").AddComponent<PowerManager>();
		new GameObject("HUDUIManager").AddComponent<HUDUIManager>();
		new GameObject("DownloadManager").AddComponent<DownloadManager4Pics>();
		new GameObject("AffiliateLinkingPromo").AddComponent<AffiliateLinkingPromo>();
		new GameObject("Plugins").AddComponent<PluginPrefabReferences>();
		new GameObject("PuzzleMain").AddComponent<PuzzleMain>();
	}
}
