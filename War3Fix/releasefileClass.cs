using System;
using System.IO;
using System.Windows.Forms;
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
                string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name.ToString();
                Stream myStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyName + ".Resources.War3RegFixer.exe");
                byte[] my = new byte[myStream.Length];
                myStream.Read(my, 0, (int)myStream.Length);
                SaveFileDialog dbFileName = new SaveFileDialog();

                //取系统临时目录
                filefullname = System.IO.Path.GetTempPath() +"/" + "regfix" + (rd.Next().ToString()) + ".exe";
                FileStream dbfilestream = new FileStream(filefullname, FileMode.Create);
                BinaryWriter binaryWriter = new BinaryWriter(dbfilestream);
                binaryWriter.Write(my, 0, my.Length);
                binaryWriter.Close();
                dbfilestream.Close();
            }
            catch
            {

            }
            return filefullname;
        }
        public static void closefile(string filefullname)
        {
            try
            {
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
                return false;
            }
        }
    }
}
