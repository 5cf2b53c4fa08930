/*
 * Tests SaveManager with a DefaultSaveFile through both formatters. It covers blocking and
 * coroutine save, load and delete against the file system and memory, failures on missing or
 * damaged files, a failed write that keeps the old file, and encoded int and float values. The
 * constructor points PRITEZA_DATA_PATH at a fresh temp folder and hooks SaveManager's static
 * events into two dictionaries keyed by handle. Dispose unhooks the same delegate instances and
 * removes the folder. finish and fail step the engine until a handle reaches either dictionary or
 * ten seconds pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DralaZa;
using UnityEngine;
using Xunit;

namespace Game.Tests.Save
{
	public class SaveManagerTests : IDisposable
	{
		private const string FILE_NAME = "j4.sav";

		private readonly string m_old_data_path = Environment.GetEnvironmentVariable("PRITEZA_DATA_PATH");
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "save_tests_" + Guid.NewGuid().ToString("N"));
		private readonly Dictionary<SaveHandle, object> m_completed = new Dictionary<SaveHandle, object>();
		private readonly Dictionary<SaveHandle, SaveException> m_failed = new Dictionary<SaveHandle, SaveException>();
		/// <summary>
		/// The handlers are kept in fields so Dispose can remove exactly the delegates that were
		/// added.
		/// </summary>
		private readonly Action<SaveHandle> m_on_done;
		private readonly Action<SaveHandle, object> m_on_loaded;
		private readonly Action<SaveHandle, SaveException> m_on_failed;

		public SaveManagerTests()
		{
			EngineDriver.reset();
			Directory.CreateDirectory(m_dir);
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", m_dir);
			// Save and delete completions record null for their handle, while a load records the
			// loaded object.
			m_on_done = handle => m_completed[handle] = null;
			m_on_loaded = (handle, obj) => m_completed[handle] = obj;
			m_on_failed = (handle, ex) => m_failed[handle] = ex;
			SaveManager.OnSaveCompleted += m_on_done;
			SaveManager.OnDeleteCompleted += m_on_done;
			SaveManager.OnLoadCompleted += m_on_loaded;
			SaveManager.OnSaveFailed += m_on_failed;
			SaveManager.OnLoadFailed += m_on_failed;
			SaveManager.OnDeleteFailed += m_on_failed;
		}

		public void Dispose()
		{
			SaveManager.OnSaveCompleted -= m_on_done;
			SaveManager.OnDeleteCompleted -= m_on_done;
			SaveManager.OnLoadCompleted -= m_on_loaded;
			SaveManager.OnSaveFailed -= m_on_failed;
			SaveManager.OnLoadFailed -= m_on_failed;
			SaveManager.OnDeleteFailed -= m_on_failed;
			EngineDriver.reset();
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", m_old_data_path);
			Directory.Delete(m_dir, true);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void save_load_and_delete_through_file_and_memory_blocking_and_by_coroutine(bool json)
		{
			// The test runs once with the binary formatter and once with JSON.
			ISaveDataFormatter<DefaultSaveFile> formatter = json ? DefaultSaveFormatterJSON.Default : DefaultSaveFormatterBinary.Default;
			string path = SaveManager.get_default_path(FILE_NAME);
			var memory = new MemorySaveData();

			DefaultSaveFile saved = make_file();
			SaveManager.save_blocking(saved, formatter, new FileSystemDataTarget(FILE_NAME));
			Assert.False(saved.Modified);
			// Only the binary output is checked to make sure the name does not appear as plain
			// ASCII text.
			if (!json)
			{
				Assert.DoesNotContain("Ada", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path)));
			}
			// Blocking calls return the loaded object directly.
			assert_values(SaveManager.load_blocking(new FileSystemDataSource<DefaultSaveFile>(FILE_NAME), formatter));
			SaveManager.delete_blocking(new FileSystemDataTarget(FILE_NAME));
			Assert.False(File.Exists(path));

			SaveManager.save_blocking(make_file(), formatter, new MemoryDataTarget(memory));
			var source = new MemoryDataSource<DefaultSaveFile>(memory);
			assert_values(SaveManager.load_blocking(source, formatter));
			// The same memory data loads several times, both blocking and by coroutine, with the
			// same values each time.
			assert_values(finish(SaveManager.load(source, formatter)));
			assert_values(SaveManager.load_blocking(source, formatter));
			SaveManager.delete_blocking(new MemoryDataTarget(memory));
			// Deleting memory data leaves its byte array empty.
			Assert.Empty(memory.Bytes);

			// The coroutine forms are driven to the end by finish, which fails the test if the
			// handle failed.
			finish(SaveManager.save(make_file(), formatter, new FileSystemDataTarget(FILE_NAME)));
			Assert.True(File.Exists(path));
			assert_values(finish(SaveManager.load(new FileSystemDataSource<DefaultSaveFile>(FILE_NAME), formatter)));
			finish(SaveManager.delete(new FileSystemDataTarget(FILE_NAME)));
			Assert.False(File.Exists(path));

			finish(SaveManager.save(make_file(), formatter, new MemoryDataTarget(memory)));
			assert_values(finish(SaveManager.load(new MemoryDataSource<DefaultSaveFile>(memory), formatter)));
			finish(SaveManager.delete(new MemoryDataTarget(memory)));
			Assert.Empty(memory.Bytes);
			// No operation in the whole run may have failed.
			Assert.Empty(m_failed);
		}

		[Theory]
		[InlineData("missing", typeof(FileNotFoundException))]
		[InlineData("header", typeof(HeaderFormatException))]
		[InlineData("body", typeof(DefaultSaveFileUnformattingException))]
		public void a_load_of_a_missing_or_corrupt_file_raises_load_failed_with_a_save_exception(string fault, Type cause)
		{
			string path = SaveManager.get_default_path(FILE_NAME);
			// For "missing" nothing is written. For "header" the file is just three bytes. For
			// "body" a real file is saved and every bit of the first byte after the header is
			// flipped.
			if (fault == "header")
			{
				File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
			}
			else if (fault == "body")
			{
				SaveManager.save_default_file_blocking(make_file(), FILE_NAME);
				byte[] bytes = File.ReadAllBytes(path);
				bytes[SaveSystemHeader.HEADER_SIZE_BYTES] ^= 0xFF;
				File.WriteAllBytes(path, bytes);
			}

			// The blocking load throws, and together with the coroutine load it must raise two
			// load-failed events. The expected cause must appear somewhere in each exception
			// chain.
			Exception thrown = Assert.ThrowsAny<Exception>(() => SaveManager.load_default_file_blocking(FILE_NAME));
			fail(SaveManager.load_default_file(FILE_NAME));

			Assert.Contains(causes(thrown), ex => cause.IsInstanceOfType(ex));
			Assert.Equal(2, m_failed.Count);
			Assert.All(m_failed.Values, failure => Assert.Contains(causes(failure.InnerException), ex => cause.IsInstanceOfType(ex)));
		}

		[Fact]
		public void a_failed_write_leaves_the_old_file_intact()
		{
			DefaultSaveFile file = make_file();
			SaveManager.save_default_file_blocking(file, FILE_NAME);
			file.set_int("coins", 7);
			// A directory is created at the path of j4's temporary save file, so writing the
			// second save fails and throws.
			Directory.CreateDirectory(SaveManager.get_default_path("j4" + SaveManager.TEMP_FILE_SUFFIX + ".sav"));

			Assert.Throws<SaveException>(() => SaveManager.save_default_file_blocking(file, FILE_NAME));

			Assert.Single(m_failed);
			// Exactly one failure is raised, and the old file still loads with its earlier values:
			// coins are -42, not 7.
			assert_values(SaveManager.load_default_file_blocking(FILE_NAME));
		}

		[Fact]
		public void an_encoded_value_reads_back_what_was_set()
		{
			var encoded_int = new SaveManagerEncodedInt();
			// The values include zero, -1 and both int limits.
			foreach (int value in new[] { 0, -1, int.MinValue, int.MaxValue, 0x12 })
			{
				encoded_int.DecodedValue = value;
				Assert.Equal(value, encoded_int.DecodedValue);
				Assert.Equal(value, (int)encoded_int);
			}
			var encoded_float = new SaveManagerEncodedFloat();
			foreach (float value in new[] { 0.1f, -0.0f, float.MaxValue, float.NaN })
			{
				encoded_float.DecodedValue = value;
				// Floats are compared by their bit patterns, so NaN matches itself and -0 is kept
				// apart from 0.
				Assert.Equal(BitConverter.SingleToInt32Bits(value), BitConverter.SingleToInt32Bits(encoded_float.DecodedValue));
				Assert.Equal(BitConverter.SingleToInt32Bits(value), BitConverter.SingleToInt32Bits(encoded_float));
			}
		}

		/// <summary>
		/// One value of each kind, a negative int, a float, a string and a bool, which
		/// assert_values checks.
		/// </summary>
		private static DefaultSaveFile make_file()
		{
			var file = new DefaultSaveFile();
			file.set_int("coins", -42);
			file.set_float("volume", 0.1f);
			file.set_string("name", "Ada");
			file.set_bool("sound", true);
			return file;
		}

		private static void assert_values(object loaded)
		{
			var file = Assert.IsType<DefaultSaveFile>(loaded);
			Assert.Equal(-42, file.get_int("coins"));
			Assert.Equal(0.1f, file.get_float("volume"));
			Assert.Equal("Ada", file.get_string("name"));
			Assert.True(file.get_bool("sound"));
		}

		/// <summary>
		/// Yields the exception and then each of its inner exceptions in turn.
		/// </summary>
		private static IEnumerable<Exception> causes(Exception ex)
		{
			for (; ex != null; ex = ex.InnerException)
			{
				yield return ex;
			}
		}

		private void wait_for(SaveHandle handle)
		{
			DateTime deadline = DateTime.UtcNow.AddSeconds(10);
			// Steps the engine until the handle has completed or failed, or until the ten-second
			// deadline passes.
			EngineDriver.run_until(() => m_completed.ContainsKey(handle) || m_failed.ContainsKey(handle) || DateTime.UtcNow > deadline, int.MaxValue);
		}

		private object finish(SaveHandle handle)
		{
			wait_for(handle);
			// If the handle failed, the failure's text becomes the assert message.
			Assert.False(m_failed.ContainsKey(handle), m_failed.ContainsKey(handle) ? m_failed[handle].ToString() : "");
			Assert.True(m_completed.ContainsKey(handle));
			return m_completed[handle];
		}

		private void fail(SaveHandle handle)
		{
			wait_for(handle);
			Assert.True(m_failed.ContainsKey(handle));
		}
	}
}
