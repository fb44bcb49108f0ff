using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace OmApSvcBroker.CS
{
    /// <summary>
    /// Every method reports failure by returning false or swallowing the exception, so callers
    /// never see an exception.
    /// </summary>
    public class FileProcess
    {
        /// <summary>
        /// 임시 폴더가 없다면 생성하고 존재하면 재생성 한다.
        /// </summary>
        /// <returns>작업성공여부</returns>
        public static bool CreateTempFolder(String FolderPath)
        {
            Boolean blnResult = true;

            if (Directory.Exists(FolderPath))
            {
                blnResult = DeleteFolder(FolderPath);
            }

            // A failed delete aborts before creating, so an existing folder is never left half
            // cleared and then reused.
            if (blnResult == false)
            {
                return blnResult;
            }

            blnResult = CreateFolder(FolderPath);

            return blnResult;
        }

        ///// <summary>
        ///// 디렉터리 생성.
        ///// </summary>
        ///// <param name="FolderPath">디렉터리 경로.</param>
        ///// <returns>작업성공여부</returns>
        public static bool CreateFolder(String FolderPath)
        {
            try
            {
                // CreateDirectory on an existing path is not an error, so this check only skips a
                // call.
                if (!Directory.Exists(FolderPath))
                {
                    Directory.CreateDirectory(FolderPath);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        ///// <summary>
        ///// 폴더 및 폴더내 파일 삭제.
        ///// </summary>
        ///// <param name="FolderPath">삭제할 폴더명.</param>
        ///// <returns>작업성공여부</returns>
        public static bool DeleteFolder(String FolderPath)
        {
            try
            {
                // Recursive delete removes all contents; a missing folder throws and yields false
                // here.
                Directory.Delete(FolderPath, true);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 폴더 및 폴더내 파일을 예외파일을 제외하고 삭제
        /// </summary>
        /// <param name="FolderPath">삭제할 폴더명</param>
        /// <param name="exceptionFileName">삭제하지 않고 남겨둘 파일명</param>
        /// <returns>작업성공여부</returns>
        public static bool DeleteFolder(String FolderPath, String exceptionFileName)
        {
            try
            {
                // A missing folder counts as success, unlike the single argument overload.
                if (Directory.Exists(FolderPath))
                {
                    // 지정된 디렉터리 밑에 있는 파일들을 삭제한다.
                    string[] files = Directory.GetFiles(FolderPath);
                    foreach (string file in files)
                    {
                        // 만약 지우지 말아야 할 파일이면 건너 뜁니다.
                        if (Path.GetFileName(file) == exceptionFileName)
                        {
                            continue;
                        }

                        File.Delete(file);
                    }

                    // 지정된 디렉터리 밑에 있는 서브디렉터리를 삭제한다.
                    string[] subDirectorys = Directory.GetDirectories(FolderPath);
                    foreach (string directory in subDirectorys)
                    {
                        Directory.Delete(directory, true);
                    }
                    // If the kept file exists the folder is not empty, this throws and the method
                    // returns false after the other files are already gone.
                    Directory.Delete(FolderPath);
                }


                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 예외파일을 제외하고 디렉터리를 재귀적으로 삭제
        /// </summary>
        /// <param name="directoryInfo">삭제할 디렉터리</param>
        /// <param name="exceptionFileName">삭제하지 않고 남겨둘 파일명</param>
        public static void DeleteDirectoryRecursive(DirectoryInfo directoryInfo, String exceptionFileName)
        {
            try
            {
                // Clearing attributes first lets read-only files and folders be deleted.
                directoryInfo.Attributes = FileAttributes.Normal;
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    if (file.Name != exceptionFileName)
                    {
                        // Each file fails on its own, so one locked file does not stop the rest.
                        try
                        {
                            file.Attributes = FileAttributes.Normal;
                            file.Delete();
                        }
                        catch { }
                    }
                }

                foreach (DirectoryInfo dir in directoryInfo.GetDirectories())
                {
                    DeleteDirectoryRecursive(dir, exceptionFileName);
                }

                // Throws and is ignored whenever a kept file or an undeletable file remains below,
                // leaving that folder in place.
                directoryInfo.Delete();
            }
            catch { }
        }

    }

}
