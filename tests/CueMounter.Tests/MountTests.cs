/*
 * Mounts a drive on X: whose root joins a cue sheet's tracks, a mirror of the test folder and an
 * in-memory disk. The tests then call the drive's operations directly, checking listings, reads,
 * writes, resizing, moves, deletes and the negative status codes that failed calls return. xUnit
 * builds a new instance for every test, so each test gets a fresh folder and a fresh mount, and
 * Dispose takes the mount down again.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using CueMounter.DokanStructure;
using CueMounter.DokanStructure.RamDisk;
using Dokan;
using Xunit;

namespace CueMounter.Tests
{
    /// <summary>
    /// A cue sheet mounted on X: with the "dst" mirror and the "ramdisk" roots, as MainForm.Mount
    /// joins them, reached through the Dokan stand-in.
    /// </summary>
    public class MountTests : IDisposable
    {
        private readonly string folder = TestFiles.NewFolder();
        private readonly DokanMounter mounter = new DokanMounter();
        private readonly DokanFileInfo info = new DokanFileInfo();
        private DokanOperations drive;

        public MountTests()
        {
            TestFiles.WriteWave(folder, "album.wav", TestFiles.Noise(225));
            var roots = new DokanDirectory[] {
                DokanDirectoryFactory.GetFileProvider(TestFiles.WriteCue(folder, "album.wav")),
                new DokanDirectoryContainer(new DokanMirrorDirectory(folder, "dst")),
                new DokanDirectoryContainer(new DokanRamDiskDirectory("ramdisk")) };
            mounter.Mount(new DokanMountOptions('X', roots));
            // Waits until DokanNet reports operations for X:, and keeps that object for every
            // helper below.
            TestFiles.WaitFor(() => (drive = DokanNet.Mounted('X')) != null);
        }

        public void Dispose()
        {
            // One test unmounts by itself, so this only unmounts a drive that is still up.
            if (mounter.IsMounted) mounter.Unmount();
        }

        private string[] List(string path)
        {
            var files = new ArrayList();
            // FindFiles fills the list with FileInformation entries and returns 0 on success. The
            // names include '.' and '..', listed first.
            Assert.Equal(0, drive.FindFiles(path, files, info));
            return files.Cast<FileInformation>().Select(f => f.FileName).ToArray();
        }

        private long LengthOf(string path)
        {
            var fileInfo = new FileInformation();
            Assert.Equal(0, drive.GetFileInformation(path, fileInfo, info));
            return fileInfo.Length;
        }

        /// <summary>
        /// Returns the drive's status instead of asserting, so tests can check failure codes.
        /// CreateNew, the default, fails on a name already in use.
        /// </summary>
        private int Create(string path, FileMode mode = FileMode.CreateNew)
        {
            return drive.CreateFile(path, FileAccess.ReadWrite, FileShare.None, mode, FileOptions.None, info);
        }

        private void Write(string path, byte[] data, long offset)
        {
            uint written = 0;
            Assert.Equal(0, drive.WriteFile(path, data, ref written, offset, info));
            Assert.Equal((uint)data.Length, written);
        }

        [Fact]
        public void DriveListsTracksAndFoldersUntilUnmounted()
        {
            // The root lists the cue's tracks and Info.txt first, then the names of the two
            // containers.
            Assert.Equal(new[] { ".", "..", "01. First.wav", "02. Cafe - Live.wav", "03. Third.wav", "Info.txt", "dst", "ramdisk" }, List("/"));
            Assert.Equal("RIFF", Encoding.ASCII.GetString(TestFiles.Read(drive, "/02. Cafe - Live.wav", 0, 4)));

            mounter.Unmount();
            Assert.False(mounter.IsMounted);
            Assert.Null(DokanNet.Mounted('X'));
        }

        [Fact]
        public void MirrorFolderChangesTheRealFolder()
        {
            string real = Path.Combine(folder, "note.txt");
            Assert.Equal(0, Create("/dst/note.txt"));
            Assert.True(File.Exists(real));
            Write("/dst/note.txt", Encoding.ASCII.GetBytes("hello"), 0);
            Assert.Equal("hello", File.ReadAllText(real));
            Assert.Equal("hello", Encoding.ASCII.GetString(TestFiles.Read(drive, "/dst/note.txt", 0, 100)));
            Assert.Equal(0, drive.SetEndOfFile("/dst/note.txt", 2, info));
            Assert.Equal("he", File.ReadAllText(real));
            // Create and Truncate empty an existing file; Truncate creates none.
            Assert.Equal(0, Create("/dst/note.txt", FileMode.Create));
            Write("/dst/note.txt", Encoding.ASCII.GetBytes("h"), 0);
            Assert.Equal("h", File.ReadAllText(real));
            Assert.Equal(0, Create("/dst/note.txt", FileMode.Truncate));
            Assert.Equal("", File.ReadAllText(real));
            // Truncate on a missing name returns -2, the same code GetFileInformation gives for a
            // missing path at the end of this test, and leaves no file behind.
            Assert.Equal(-2, Create("/dst/none.txt", FileMode.Truncate));
            Assert.False(File.Exists(Path.Combine(folder, "none.txt")));

            Assert.Equal(0, drive.MoveFile("/dst/note.txt", "/dst/renamed.txt", false, info));
            Assert.False(File.Exists(real));
            Assert.Contains("renamed.txt", List("/dst"));
            Assert.Equal(0, drive.DeleteFile("/dst/renamed.txt", info));
            Assert.False(File.Exists(Path.Combine(folder, "renamed.txt")));
            Assert.Equal(-2, drive.GetFileInformation("/dst/missing.txt", new FileInformation(), info));
        }

        [Fact]
        public void RamDiskKeepsFilesAndFoldersInMemory()
        {
            Assert.Equal(0, drive.CreateDirectory("/ramdisk/folder", info));
            Assert.Equal(0, Create("/ramdisk/data.bin"));
            byte[] data = TestFiles.Noise(1);
            // The offset is 2095152. Noise(1) is one 2352-byte frame, so the write ends at
            // 2097504, 352 bytes past the block's end.
            long offset = 2 * 1024 * 1024 - 2000; // across the first 2 MiB block's end
            Write("/ramdisk/data.bin", data, offset);
            // Reading 4096 bytes from there gives back only the 2352 written, since the file ends
            // with them.
            Assert.Equal(data, TestFiles.Read(drive, "/ramdisk/data.bin", offset, 4096));
            Assert.Equal(offset + data.Length, LengthOf("/ramdisk/data.bin"));
            Assert.Equal(0, drive.SetEndOfFile("/ramdisk/data.bin", 10, info));
            Assert.Equal(10, TestFiles.Read(drive, "/ramdisk/data.bin", 0, 4096).Length);
            Assert.Empty(TestFiles.Read(drive, "/ramdisk/data.bin", 100, 4096));

            Assert.Equal(0, drive.MoveFile("/ramdisk/data.bin", "/ramdisk/folder/moved.bin", false, info));
            Assert.Equal(new[] { ".", "..", "folder" }, List("/ramdisk"));
            Assert.Equal(10, LengthOf("/ramdisk/folder/moved.bin"));
            // The moved file keeps its 10 bytes under the new name, so CreateNew on that name
            // fails with -183.
            Assert.Equal(-183, Create("/ramdisk/folder/moved.bin"));
            // A move onto a name in use keeps both entries, unless a file may replace the other.
            Assert.Equal(0, Create("/ramdisk/empty.bin"));
            // Without replace the move returns -5 and the target keeps its 10 bytes; with replace
            // the empty file takes its place.
            Assert.Equal(-5, drive.MoveFile("/ramdisk/empty.bin", "/ramdisk/folder/moved.bin", false, info));
            Assert.Equal(10, LengthOf("/ramdisk/folder/moved.bin"));
            Assert.Equal(0, drive.MoveFile("/ramdisk/empty.bin", "/ramdisk/folder/moved.bin", true, info));
            Assert.Equal(0, LengthOf("/ramdisk/folder/moved.bin"));
            Assert.Equal(0, drive.CreateDirectory("/ramdisk/other", info));
            // Folders follow the same rule: moving 'other' onto 'folder' without replace is
            // refused and both stay listed.
            Assert.Equal(-5, drive.MoveFile("/ramdisk/other", "/ramdisk/folder", false, info));
            Assert.Equal(new[] { ".", "..", "folder", "other" }, List("/ramdisk"));
            Assert.Equal(0, drive.DeleteDirectory("/ramdisk/other", info));
            Assert.Equal(0, drive.DeleteFile("/ramdisk/folder/moved.bin", info));
            Assert.Equal(0, drive.DeleteDirectory("/ramdisk/folder", info));
            Assert.Equal(new[] { ".", ".." }, List("/ramdisk"));
        }

        [Fact]
        public void CachedFileReadsBackWhatWasWritten()
        {
            var target = new DokanRamDiskFile("a.bin");
            target.Write(0, new byte[] { 1, 2, 3 }, 0, 3);
            // The wrapper is made after the target already holds 1, 2, 3. Writing 9 at offset 1
            // through it must show in the next read of that range, in place of the old 2.
            var cached = new DokanCachedReadFile(target, 1024);
            cached.Write(1, new byte[] { 9 }, 0, 1);
            var read = new byte[3];
            Assert.Equal(3, cached.Read(0, read, 0, 3));
            Assert.Equal(new byte[] { 1, 9, 3 }, read);
        }

        [Fact]
        public void CallThatThrowsComesBackAsMinusOne()
        {
            // FileMode 0 is not a defined FileMode, so the call fails inside the drive and comes
            // back as status -1 instead of an exception.
            Assert.Equal(-1, drive.CreateFile("/ramdisk/x", FileAccess.Read, FileShare.None, (FileMode)0, FileOptions.None, info));
        }
    }
}
