using System;
using Microsoft.Win32;
using System.Configuration;

namespace Utility
{
    /// <summary>
    /// Class to Read or Write to the Registry.
    /// </summary>
    public class RegistryHandler
    {
        /// <summary>
        /// Defaults to the current user's hive and the SubKey app setting. The setting is null when
        /// it is missing.
        /// </summary>
        private RegistryKey baseKey = Microsoft.Win32.Registry.CurrentUser;
        private String subKey = ConfigurationManager.AppSettings["SubKey"];

        //Constructors.
        public RegistryHandler()
        { }

        public RegistryHandler(RegistryKey baseKey, String subkey)
        {
            this.baseKey = baseKey;
            this.subKey = subkey;
        }

        //Properties.
        public RegistryKey BaseKey
        {
            get { return this.baseKey; }
            set { this.baseKey = value; }
        }

        public String SubKey
        {
            get { return this.subKey; }
            set { this.subKey = value; }
        }

        //Methods.
        /// <summary>
        /// Read a value from the registry.
        /// </summary>
        /// <param name="keyName">name of the key to return</param>
        /// <returns>The key value or null if the key was not found.</returns>
        public String Read(String keyName)
        {
            //Open the registry key.
            RegistryKey rk = baseKey;
            //offset from the baseKey.
            RegistryKey sk = rk.OpenSubKey(subKey);
            //if it does not exist, return null.
            if (sk == null)
            {
                return null;
            }
            else
            {
                try
                {
                    //now get the value.
                    Object value = sk.GetValue(keyName);
                    //if you the value returned null, return null.
                    if (value == null)
                        return null;
                    //otherwise, return the value.
                    else
                        return value.ToString();
                }
                catch (Exception)
                {
                    return null;
                }
                finally
                {
                    // Closes only the sub key; baseKey is shared and stays open.
                    sk.Close();
                }
            }
        }

        /// <summary>
        /// Write a value to the registry.
        /// </summary>
        /// <param name="keyName">name of the key to write.</param>
        /// <param name="value">The value of the key.</param>
        /// <returns>true or false if it was written to the registry successfully.</returns>
        public bool Write(String keyName, Object value)
        {
            try
            {
                //Open the registry key.
                RegistryKey rk = baseKey;
                // Opens the sub key for writing, creating any missing part of the path.
                RegistryKey sk = rk.CreateSubKey(subKey);//Get into the subkey defined above.
                //Save the value.
                using (sk) sk.SetValue(keyName, value);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Delete a value from the registry.
        /// </summary>
        /// <param name="keyName">name of the key to delete.</param>
        /// <returns>true or false that the value was deleted from the registry.</returns>
        public bool DeleteKey(String keyName)
        {
            try
            {
                //offset from the basekey.
                RegistryKey rk = baseKey;
                //Open the subkey.
                RegistryKey sk = rk.OpenSubKey(subKey, true);
                //Delete the key from the registry.
                if (sk != null)
                {
                    using (sk) sk.DeleteValue(keyName);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delete a registry folder (SubKey).
        /// </summary>
        /// <returns>True or false that the value was deleted from the registry.</returns>
        public bool DeleteSubKeyTree()
        {
            try
            {
                //offset from the basekey.
                RegistryKey rk = baseKey;
                //Open the subkey.
                RegistryKey sk = rk.OpenSubKey(subKey);
                //Delete the key from the registry.
                if (sk != null)
                {
                    // The handle only tests that the key exists and is closed before the tree is
                    // deleted. A missing sub key returns true.
                    sk.Close();
                    rk.DeleteSubKeyTree(subKey);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Get the count of subfolders (SubKeys).
        /// </summary>
        /// <returns>The count of the subfolders (SubKeys)</returns>
        public int SubKeyCount()
        {
            try
            {
                //offset from the basekey.
                RegistryKey rk = baseKey;
                //Open the subkey.
                RegistryKey sk = rk.OpenSubKey(subKey);
                if (sk != null)
                {
                    using (sk) return sk.SubKeyCount;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Get the count of values in the registry.
        /// </summary>
        /// <returns>The count of the values in the registry.</returns>
        public int ValueCount()
        {
            try
            {
                //offset from the basekey.
                RegistryKey rk = baseKey;
                //Open the subkey.
                RegistryKey sk = rk.OpenSubKey(subKey);
                if (sk != null)
                {
                    using (sk) return sk.ValueCount;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
