using System;
using System.IO;
using Game.Tests.Framework;
using UnityEngine;
using Xunit;

namespace Game.Tests.Puzzles
{
	/// <summary>J17: the manifest from the content host on loopback adds groups; a group's bundle is downloaded and its puzzles created.</summary>
	public class DownloadTests : PuzzleTest
	{
		const string BUNDLES = "priteza/android/Unity_5_3_3/";

		static string manifest(int latest_group)
		{
			return "{\"priteza\":[{\"base_info\":{\"json_file_version\":3,\"latest_downloadable_group\":" + latest_group + ",\"latest_special_group\":9}}"
				+ ",{\"group_info\":{\"group_number\":64,\"groups_until_unlock\":0,\"bundle_version\":1,\"size_in_kb\":10,\"skip_timer\":true}}]}";
		}

		[Fact]
		public void the_manifest_adds_a_group_whose_bundle_is_downloaded_and_its_puzzles_created()
		{
			string folder = Path.Combine(Path.GetTempPath(), "priteza-content");
			Directory.CreateDirectory(Path.Combine(folder, BUNDLES));
			File.WriteAllText(Path.Combine(folder, BUNDLES, "manifest.json"), manifest(64));
			File.WriteAllBytes(Path.Combine(folder, BUNDLES, "bundle_Puzzles64.unity3d"), new byte[] { 1, 2, 3 });
			File.WriteAllText(Path.Combine(folder, "time.php"), DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss zzz"));
			File.WriteAllText(Path.Combine(folder, "priteza.php"), "http://cdn.priteza.example/" + BUNDLES + "bundle_Puzzles64.unity3d?signed");
			string old_map = Environment.GetEnvironmentVariable("PRITEZA_HOST_MAP");
			try
			{
				using (var server = new FolderServer(folder))
				{
					Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", "cdn.priteza.example=127.0.0.1:" + server.Port + ",cdn-p-access.example=127.0.0.1:" + server.Port);
					PuzzleScene.open(0, () => PuzzleScene.make_group_prefab("bundle_Puzzles64", "FOX"));
					PuzzleGroupManager manager = PuzzleGroupManager.Instance;
					Assert.True(Loopback.run_until(() => manager.get_puzzle_group(63) != null, 10f));
					Assert.Equal(manifest(64), File.ReadAllText(DownloadManager4Pics.ManifestJSONStoragePath));
					PuzzleGroup group = manager.get_puzzle_group(63);
					Assert.False(group.IsLoadedInMemory);

					Assert.True(DownloadManager4Pics.Instance.generate_key_for_signed_url_request(64, false));
					Assert.True(Loopback.run_until(() => group.IsLoadedInMemory, 10f));
					Assert.True(Caching.IsVersionCached(group.DownloadURL, 1));
					manager.switch_to_puzzle_group(63);
					EngineDriver.step(10);
					Assert.StartsWith("FOX", SolutionUIManager.Instance.SolutionNoSpaces);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", old_map);
				Directory.Delete(folder, true);
			}
		}
	}
}
