/*
 * Tests VelveMexFileOp against a unique temporary folder for each test instance. The tests that
 * wait for writing to finish replace the static VelveMexThread.Sleep and WDateTime.Now with fakes.
 * Each fake sleep moves a local clock forward and changes the file or folder, so no real time
 * passes and the number of polls is exact. The Collection attribute keeps this class from running
 * alongside others that touch the same delegates, and Dispose restores both delegates before
 * deleting the folder.
 */
using System;
using System.IO;
using jalvoTra;
using Xunit;

namespace jalvoTra.Tests
{
	/// <summary>
	/// The file and folder jobs of VelveMexFileOp on a temporary folder.
	/// </summary>
	[Collection("static delegates")]
	public class FileOpTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "jalvoTra-" + Guid.NewGuid().ToString("N"));

		public FileOpTests()
		{
			Directory.CreateDirectory(_root);
		}

		public void Dispose()
		{
			// Restores the real delegates. Without this, a later test would run against a frozen
			// clock and a sleep that appends to a deleted file.
			VelveMexThread.Sleep = (ms) => System.Threading.Thread.Sleep(ms);
			WDateTime.Now = () => DateTime.Now;
			Directory.Delete(_root, true);
		}

		[Fact]
		public void MoveAndCopyCreateTheDestinationFolderAndRefuseAMissingSource()
		{
			string src = Path.Combine(_root, "a.txt");
			File.WriteAllText(src, "one");
			string copy = Path.Combine(_root, "c", "d", "a.txt");
			string moved = Path.Combine(_root, "m", "a.txt");

			// The destination folders c/d and m do not exist yet; Copy and Move must create them.
			VelveMexFileOp.Copy(src, copy);
			VelveMexFileOp.Move(src, moved);

			Assert.Equal("one", File.ReadAllText(copy));
			Assert.Equal("one", File.ReadAllText(moved));
			Assert.False(File.Exists(src));
			// Once src has been moved away, moving it again throws ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => VelveMexFileOp.Move(src, moved));
		}

		[Fact]
		public void InUseIsTrueWhileAnotherHandleHoldsTheFileOrItIsMissing()
		{
			string path = Path.Combine(_root, "locked.txt");
			File.WriteAllText(path, "x");

			Assert.False(VelveMexFileOp.InUse(path));
			// An open handle with FileShare.None makes InUse true. A missing file also counts as
			// in use.
			using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
			{
				Assert.True(VelveMexFileOp.InUse(path));
			}
			Assert.True(VelveMexFileOp.InUse(Path.Combine(_root, "missing.txt")));
		}

		[Fact]
		public void EnsureFolderExistenceRecreatesAnEmptyFolderWhenForced()
		{
			string folder = Path.Combine(_root, "work");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "old.txt"), "x");

			// With the last argument false, the existing folder and its file are kept. With it
			// true, the folder is recreated empty.
			Assert.True(VelveMexFileOp.EnsureFolderExistence(folder, true, false));
			Assert.True(File.Exists(Path.Combine(folder, "old.txt")));
			Assert.True(VelveMexFileOp.EnsureFolderExistence(folder, true, true));
			Assert.True(Directory.Exists(folder));
			Assert.Empty(Directory.GetFiles(folder));
		}

		[Fact]
		public void WaitForFileWritingCompleteSucceedsOnceTheLengthStaysTheSame()
		{
			string path = Path.Combine(_root, "spool.txt");
			File.WriteAllText(path, "1");
			DateTime now = new DateTime(2026, 1, 1);
			int polls = 0;
			WDateTime.Now = () => now;
			// Each fake sleep adds its milliseconds to the clock and grows the file on polls 1 and
			// 2. Poll 3 finds the same length, so the wait succeeds with polls at 3.
			VelveMexThread.Sleep = (ms) =>
			{
				now = now.AddMilliseconds(ms);
				if (++polls < 3) { File.AppendAllText(path, "more"); }
			};

			Assert.True(VelveMexFileOp.WaitForFileWritingComplete(path, 10000));
			Assert.Equal(3, polls);
		}

		[Fact]
		public void WaitForFileWritingCompleteTimesOutWhileTheFileKeepsGrowing()
		{
			string path = Path.Combine(_root, "growing.txt");
			File.WriteAllText(path, "1");
			DateTime now = new DateTime(2026, 1, 1);
			WDateTime.Now = () => now;
			// The file grows on every poll, so its length never settles before 3000 ms of fake
			// time have passed, and the wait returns false.
			VelveMexThread.Sleep = (ms) => { now = now.AddMilliseconds(ms); File.AppendAllText(path, "more"); };

			Assert.False(VelveMexFileOp.WaitForFileWritingComplete(path, 3000));
		}

		[Fact]
		public void WaitForFolderWritingCompleteSucceedsOnceTheFileCountStaysTheSame()
		{
			DateTime now = new DateTime(2026, 1, 1);
			int polls = 0;
			WDateTime.Now = () => now;
			VelveMexThread.Sleep = (ms) =>
			{
				now = now.AddMilliseconds(ms);
				// A new file is added on polls 1 and 2. Poll 3 sees the same count, so the wait
				// succeeds after three polls.
				if (++polls < 3) { File.WriteAllText(Path.Combine(_root, polls + ".txt"), "x"); }
			};

			Assert.True(VelveMexFileOp.WaitForFolderWritingComplete(_root, 10000));
			Assert.Equal(3, polls);
		}

		[Fact]
		public void FormattedFileLengthStepsBy1024UpToGigabytes()
		{
			// Each unit is 1024 of the one before: 1536 / 1024 = 1.5 gives "1.50 KB". GB is the
			// largest unit, so 2048 GB stays in GB.
			Assert.Equal("512.00 B", VelveMexFileOp.GetFormattedFileLength(512));
			Assert.Equal("1.50 KB", VelveMexFileOp.GetFormattedFileLength(1536));
			Assert.Equal("2048.00 GB", VelveMexFileOp.GetFormattedFileLength(2048L * 1024 * 1024 * 1024));
		}
	}
}
