/*
 * Static helpers read, write, create and delete registry entries under a caller-supplied root key,
 * each opening the given subkey path itself. None of them throws: every method catches any
 * exception and reports failure as an empty string or false, so a caller can't tell a missing key
 * from a refused one.
 */
using Microsoft.Win32;

namespace Register
{
    public static class RegOperator
    {
        public static string Getkey(RegistryKey _registrykey, string mainKeystr, string name) 
        {
            string regValueStr = string.Empty;
            try
            {
                RegistryKey subKey = _registrykey.OpenSubKey(mainKeystr);

                // A missing subkey or value yields null, so the ToString call throws; the empty
                // catch turns that into an empty string result.
                regValueStr = subKey.GetValue(name).ToString();
            }
            catch { };
            return regValueStr;
        }

        public static bool Setkey(RegistryKey _registrykey, string mainKeystr, string name, string valueStr) 
        {
            bool Flag = false;
            try
            {
                RegistryKey subKey = _registrykey.OpenSubKey(mainKeystr, true);

                // The value is stored as a DWORD, so valueStr must convert to a 32-bit integer;
                // otherwise SetValue throws and the method returns false.
                subKey.SetValue(name, valueStr, RegistryValueKind.DWord);
                Flag = true;
            }
            catch { Flag = false; };
            return Flag;
        }


        public static bool Createkey(RegistryKey regKey, string SubKeyPath, string SubKey,
                                     string valueName, string keyValue, RegistryValueKind valueKind)
        {
            try
            {
                RegistryKey ParentKey = regKey.OpenSubKey(SubKeyPath, true);
                // CreateSubKey opens the subkey if it already exists, so the value is then written
                // into that existing key.
                RegistryKey newKey = ParentKey.CreateSubKey(SubKey);
                newKey.SetValue(valueName, keyValue, valueKind);
                return true; 
            }
            catch { return false; }
        }

        public static bool Createkey(RegistryKey regKey, string SubKeyPath, string SubKey)
        {
            try
            {
                RegistryKey ParentKey = regKey.OpenSubKey(SubKeyPath, true);
                ParentKey.CreateSubKey(SubKey);
                return true;
            }
            catch { return false; }
        }

        public static bool DelKey(RegistryKey regKey, string SubKeyPath, string SubKey)
        {
            try
            {
                RegistryKey ParentKey = regKey.OpenSubKey(SubKeyPath, true);
                string[] subKeyNames = ParentKey.GetSubKeyNames();
                foreach (string keyName in subKeyNames)
                {
                    // The names are compared exactly and case-sensitively. A match deletes that
                    // subkey with all its descendants, and no match returns false.
                    if (keyName == SubKey)
                    {
                        ParentKey.DeleteSubKeyTree(SubKey);
                        return true;
                    }
                }
                return false;
            }
            catch { return false; };
        }
    }  //class RegOperator
}
