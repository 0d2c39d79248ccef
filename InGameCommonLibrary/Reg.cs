/*
 * Reads, writes and deletes named values under a fixed subkey of HKEY_CURRENT_USER, with keyName
 * appended as a further subkey. Every method catches all exceptions and reports success only
 * through its bool result. When a read fails, the out value stays at -1 or null. Writes open the
 * subkey writable and create it when it is missing.
 */
using System;
using Microsoft.Win32;

namespace InGameCommonLibrary
{
  class Reg
  {
    // ########## SetRegistryKey[] ########## //
    internal static bool SetRegKey(string keyName, string valueName, int data)
    {
      bool retSuccess = false;
      try
      {
        RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PELRAVEL\DXHook\" + keyName, true);
        // OpenSubKey returns null when the subkey is absent, so CreateSubKey then builds it along
        // with any missing parent keys.
        if (regKey == null)
        {
          regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PELRAVEL\DXHook\" + keyName);
        }
        if (regKey != null)
        {
          // Stored as a 32-bit DWORD, which the int overload of GetRegKey casts back.
          regKey.SetValue(valueName, data, RegistryValueKind.DWord);
          retSuccess = true;
          regKey.Close();
        }
      }
      catch (Exception)
      {
        // forget it
      }
      return retSuccess;
    }

    // ===============================================================================================
    internal static bool SetRegKey(string keyName, string valueName, string data)
    {
      bool retSuccess = false;
      try
      {
        RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PELRAVEL\DXHook\" + keyName, true);
        if (regKey == null)
        {
          regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PELRAVEL\DXHook\" + keyName);
        }
        if (regKey != null)
        {
          // Stored as REG_SZ, matching the cast in the string overload of GetRegKey.
          regKey.SetValue(valueName, data, RegistryValueKind.String);
          retSuccess = true;
        }
        regKey.Close();
      }
      catch (Exception)
      {
        // forget it
      }
      return retSuccess;
    }
    // ########## end SetRegistryKey[] ########## //

    // ########## GetRegistryKey[] ########## //
    internal static bool GetRegKey(string keyName, string valueName, out int data)
    {
      bool retSuccess = false;
      data = -1;
      try
      {
        using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PELRAVEL\DXHook\" + keyName))
        {
          // GetValue returns null for a missing value, so that case is checked before the cast. A
          // value of another registry type makes the cast throw, and the catch then returns false
          // with data still -1.
          if (regKey != null && regKey.GetValue(valueName) != null)
          {
            data = (int) regKey.GetValue(valueName);
            retSuccess = true;
          }
        }
      }
      catch (Exception)
      {
        // forget it
      }
      return retSuccess;
    }

    // ===============================================================================================
    internal static bool GetRegKey(string keyName, string valueName, out string data)
    {
      bool retSuccess = false;
      data = null;
      try
      {
        using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PELRAVEL\DXHook\" + keyName))
        {
          if (regKey != null && regKey.GetValue(valueName) != null)
          {
            // A non-string value makes this cast throw, leaving data null and the result false.
            data = (string) regKey.GetValue(valueName);
            retSuccess = true;
          }
        }
      }
      catch (Exception)
      {
        // forget it
      }
      return retSuccess;
    }
    // ########## end GetRegistryKey[] ########## //

    // ########## DeleteRegistryKey[] ########## //
    internal static bool DelRegKey(string keyName, string valueName)
    {
      bool retSuccess = false;
      try
      {
        using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PELRAVEL\DXHook\" + keyName, true))
        {
          if (regKey != null)
          {
            // Passing true makes a missing value throw, and the catch turns that into false, so
            // false covers both a missing subkey and a missing value.
            regKey.DeleteValue(valueName, true);
            retSuccess = true;
          }
        }
      }
      catch (Exception)
      {
        // forget it
      }
      return retSuccess;
    }
    // ########## end DeleteRegistryKey[] ########## //
  }
}
