/*
 * Runs the game against a local HTTP server holding the content host's files. The manifest lists
 * group 64; when accepted it is stored and adds the group, and asking for a signed URL downloads
 * the group's bundle, whose prefab supplies the puzzles. The second test serves a manifest that
 * fails its checks, then a good one with no bundle file, so every bundle request fails and the
 * group stays unloaded after its retries.
 */
using System;
using System.IO;
using Game.Tests.Framework;
using UnityEngine;
using Xunit;

namespace Game.Tests.Puzzles
{
	/// <summary>The manifest from the content host on loopback adds groups; a group's bundle is downloaded and its puzzles created.</summary>
	public class DownloadTests : PuzzleTest
	{
		/// <summary>
		/// Folder under which the host serves the manifest and bundles; the signed URL points into
		/// it.
		/// </summary>
		const string BUNDLES = "priteza/android/Unity_5_3_3/";
		/// <summary>
		/// Both tests use this folder; serve recreates it and deletes it at the end, which works
		/// because tests run one at a time.
		/// </summary>
		static readonly string s_folder = Path.Combine(Path.GetTempPath(), "priteza-content-" + Guid.NewGuid().ToString("N"));

		static string manifest(int latest_group)
		{
			// With 64 the manifest is accepted; the second test's 65 makes it fail its checks.
			return "{\"priteza\":[{\"base_info\":{\"json_file_version\":3,\"latest_downloadable_group\":" + latest_group + ",\"latest_special_group\":9}}"
				+ ",{\"group_info\":{\"group_number\":64,\"groups_until_unlock\":0,\"bundle_version\":1,\"size_in_kb\":10,\"skip_timer\":true}}]}";
		}

		/// <summary>Serves the content host's files (manifest, server time, signed URL, optionally the bundle) and starts the game.</summary>
		static void serve(int latest_group, bool with_bundle, Action<PuzzleGroupManager> test)
		{
			Directory.CreateDirectory(Path.Combine(s_folder, BUNDLES));
			File.WriteAllText(Path.Combine(s_folder, BUNDLES, "manifest.json"), manifest(latest_group));
			if (with_bundle)
				File.WriteAllBytes(Path.Combine(s_folder, BUNDLES, "bundle_Puzzles64.unity3d"), new byte[] { 1, 2, 3 });
			// time.php answers with the current time and its offset.
			File.WriteAllText(Path.Combine(s_folder, "time.php"), DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss zzz"));
			// priteza.php answers with the signed bundle URL on the CDN host, which the map sends
			// to this same server.
			File.WriteAllText(Path.Combine(s_folder, "priteza.php"), "http://cdn.priteza.example/" + BUNDLES + "bundle_Puzzles64.unity3d?signed");
			string old_map = Environment.GetEnvironmentVariable("PRITEZA_HOST_MAP");
			try
			{
				using (var server = new FolderServer(s_folder))
				{
					// Both content hosts map to the one local server, and the test entry stays
					// first.
					Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", TestRun.HOST_MAP + ",cdn.priteza.example=127.0.0.1:" + server.Port + ",cdn-p-access.example=127.0.0.1:" + server.Port);
					// The prefab is named after the bundle file because the WWW stub's assetBundle
					// loads by the URL's file name: bundle_Puzzles64.unity3d?signed gives
					// bundle_Puzzles64.
					PuzzleScene.open(0, () => PuzzleScene.make_group_prefab("bundle_Puzzles64", "FOX"));
					test(PuzzleGroupManager.Instance);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", old_map);
				Directory.Delete(s_folder, true);
			}
		}

		[Fact]
		public void the_manifest_adds_a_group_whose_bundle_is_downloaded_and_its_puzzles_created()
		{
			serve(64, true, manager =>
			{
				// Group number 64 is found at index 63.
				Assert.True(Loopback.run_until(() => manager.get_puzzle_group(63) != null, 10f));
				// The accepted manifest is stored exactly as served.
				Assert.Equal(manifest(64), File.ReadAllText(DownloadManager4Pics.ManifestJSONStoragePath));
				PuzzleGroup group = manager.get_puzzle_group(63);
				Assert.False(group.IsLoadedInMemory);

				// Asking for the signed URL starts the bundle download; the group loads once it
				// arrives.
				Assert.True(DownloadManager4Pics.Instance.generate_key_for_signed_url_request(64, false));
				Assert.True(Loopback.run_until(() => group.IsLoadedInMemory, 10f));
				// The bundle is recorded in Caching under its URL and the manifest's
				// bundle_version 1.
				Assert.True(Caching.IsVersionCached(group.DownloadURL, 1));
				manager.switch_to_puzzle_group(63);
				// Ten steps let the switch finish, so the solution comes from the bundle's prefab.
				EngineDriver.step(10);
				Assert.StartsWith("FOX", SolutionUIManager.Instance.SolutionNoSpaces);
			});
		}

		[Fact]
		public void a_manifest_that_fails_its_checks_adds_nothing_and_a_missing_bundle_leaves_the_group_unloaded_after_three_retries()
		{
			serve(65, false, manager =>
			{
				// The condition never holds; this only lets a second of downloads and frames run.
				Loopback.run_until(() => false, 1f);
				Assert.Null(manager.get_puzzle_group(63));
				Assert.False(File.Exists(DownloadManager4Pics.ManifestJSONStoragePath));

				// The served manifest is replaced with an accepted one and requested again.
				File.WriteAllText(Path.Combine(s_folder, BUNDLES, "manifest.json"), manifest(64));
				DownloadManager4Pics.Instance.ask_server_for_bundle_download_info();
				Assert.True(Loopback.run_until(() => manager.get_puzzle_group(63) != null, 10f));
				PuzzleGroup group = manager.get_puzzle_group(63);
				Assert.True(DownloadManager4Pics.Instance.generate_key_for_signed_url_request(64, false));
				Loopback.run_until(() => false, 3f);
				Assert.False(group.IsLoadedInMemory);
				Assert.False(group.CurrentlyLoadingAssetBundle);
				// With no bundle file each request fails: the first try and three retries give
				// four log lines, and the group ends neither loaded nor loading.
				Assert.Equal(4, PuzzleScene.Log.FindAll(line => line.Contains("failed to load Group64")).Count);
			});
		}
	}
}
