/*
 * Exercises the folder helpers of FileProcess against one scratch folder under the system temp
 * path. Each test rebuilds that folder through NewFolder, calls one helper, then checks the
 * helper's answer and what is left on disk. Every test reuses the same folder name, so they depend
 * on the assembly running tests one at a time.
 */
using System.IO;
using OmApSvcBroker.CS;
using Xunit;

namespace Tests
{
    public class FileProcessTests
    {
        /// <summary>
        /// Deletes any earlier copy of the folder so each test starts from known contents, then
        /// writes each listed relative path as a file whose text is its own path. With no paths the
        /// folder is left deleted, which is how the missing-folder test gets its input.
        /// </summary>
        private static string NewFolder(params string[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "tests-folder");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            foreach (string file in files)
            {
                // Paths such as "sub/b.txt" need their parent directory first; CreateDirectory
                // does nothing when it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
                File.WriteAllText(Path.Combine(folder, file), file);
            }
            return folder;
        }

        [Fact]
        public void CreateTempFolder_empties_and_recreates_the_folder()
        {
            string folder = NewFolder("a.txt", "sub/b.txt");

            Assert.True(FileProcess.CreateTempFolder(folder));

            Assert.True(Directory.Exists(folder));
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void DeleteFolder_keeps_the_named_file_and_answers_false_as_the_folder_stays()
        {
            string folder = NewFolder("a.txt", "keep.txt", "sub/keep.txt");

            // The folder itself cannot be removed while keep.txt stays in it, hence the false
            // answer.
            Assert.False(FileProcess.DeleteFolder(folder, "keep.txt"));

            // Unlike DeleteDirectoryRecursive below, this removes the subfolder together with its
            // own keep.txt, and only the top-level copy survives.
            Assert.Equal(new[] { Path.Combine(folder, "keep.txt") }, Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void DeleteDirectoryRecursive_keeps_the_named_file_in_subfolders()
        {
            string folder = NewFolder("a.txt", "sub/keep.txt", "sub/b.txt", "other/c.txt");

            FileProcess.DeleteDirectoryRecursive(new DirectoryInfo(folder), "keep.txt");

            // "other" is removed once empty, while "sub" stays because it still holds keep.txt.
            Assert.Equal(new[] { Path.Combine(folder, "sub") }, Directory.GetFileSystemEntries(folder));
            Assert.Equal(new[] { Path.Combine(folder, "sub", "keep.txt") }, Directory.GetFileSystemEntries(Path.Combine(folder, "sub")));
        }

        [Fact]
        public void DeleteFolder_of_a_missing_folder_answers_false()
        {
            Assert.False(FileProcess.DeleteFolder(NewFolder()));
        }
    }
}
