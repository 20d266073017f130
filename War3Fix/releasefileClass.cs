/*
 * Writes an executable embedded as a manifest resource to a randomly named temp file, and later
 * deletes that file when no other handle holds it. releasefile returns the path that is handed to
 * OpenExe. closefile removes that path only if IsFileInUse can open the file exclusively.
 */
using System;
using System.IO;
using System.Reflection;
namespace War3Fix
{
    public class releasefileClass
    {
        public static string releasefile()
        {
            string filefullname = string.Empty;
            try
            {
                System.Random rd = new Random();
                string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                Stream myStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyName + ".Resources.War3RegFixer.exe");
                byte[] exeBytes = new byte[myStream.Length];
                myStream.Read(exeBytes, 0, (int)myStream.Length);

                //取系统临时目录
                filefullname = System.IO.Path.GetTempPath() +"/" + "regfix" + (rd.Next().ToString()) + ".exe";
                FileStream fileStream = new FileStream(filefullname, FileMode.Create);
                BinaryWriter binaryWriter = new BinaryWriter(fileStream);
                binaryWriter.Write(exeBytes, 0, exeBytes.Length);
                binaryWriter.Close();
                fileStream.Close();
            }
            catch
            {

            }
            // Empty on any failure, which OpenExe treats as nothing to start.
            return filefullname;
        }
        public static void closefile(string filefullname)
        {
            try
            {
                // Errors are swallowed, so a failed delete silently leaves the file in place.
                if (File.Exists(filefullname) && (!IsFileInUse(filefullname)))
                {
                    File.Delete(filefullname);
                }
            }
            catch
            {
            }
        }
        public static bool IsFileInUse(string fileName)
        {
            bool inUse = true;

            if (File.Exists(fileName))
            {
                FileStream fs = null;

                try
                {
                    // The exclusive open fails with IOException while any other handle, such as
                    // the running process, has the file open.
                    fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                    inUse = false;
                }
                catch (IOException)
                {
                    return true;
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
                return inUse;
            }
            else
            {
                // A missing file counts as not in use.
                return false;
            }
        }
    }
}
