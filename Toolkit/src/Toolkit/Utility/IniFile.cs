/*
 * Reads and writes INI keys through the Win32 profile-string functions in kernel32, bound to a
 * single file path given at construction. Each method first checks that the file exists. If it
 * does not, the method logs the path and returns false or an empty string without calling the API.
 */
using System;
using System.Text;
using System.IO;
using Toolkit.Logging;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace Toolkit.Utility
{
    //INI读写类
    //用法: IniFile ini = new IniFile("C:/System.ini");
    //      ini.Write();
    //      ini.ReadValue()
    public class IniFile
    {
        [DllImport("kernel32")]
        static private extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        static private extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public string _IniFile { get; protected set; }
        public IniFile(string iniFile)
        {
            _IniFile = iniFile;
        }

        public bool Write(string section, string key, string value)
        {
            if (!File.Exists(_IniFile))
            {
                Logger.Info("The ini file was not found: " + _IniFile);
                return false;
            }
            // The API's return value is not checked, so true only means that the file existed.
            WritePrivateProfileString(section, key, value, _IniFile);
            //Note:对于Win7和Win8的系统，很多时候需要管理员权限才能够写入 ？
            //解决方案：
            //1.如果应用程序是绿色软件，可以更改配置文件写入目录为:Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)，该目标目录有写入权限。
            //2.或者另一种方案，把配置文件写到 ProgramData 这个文件夹内.  
            return true;
        }
        public string ReadValue(string section, string key, int size = 255)
        {
            if (!File.Exists(_IniFile))
            {
                Logger.Info("The ini file was not found: " + _IniFile);
                return string.Empty;
            }
            // The capacity equals the size passed to the API. With the default of 255, a longer
            // value is cut to 254 characters. A missing key gives the "" default.
            StringBuilder temp = new StringBuilder(size);
            GetPrivateProfileString(section, key, "", temp, size, _IniFile);
            return temp.ToString();
        }
    }
}
