using System.IO;

namespace CS_CommonAPI
{
    public class C_File
    {
        /// <summary>
        /// The file's whole text. A read failure reaches the caller.
        /// </summary>
        public static string GetFileContent(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
