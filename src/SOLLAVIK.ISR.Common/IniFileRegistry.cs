using System;
using Microsoft.Win32;

namespace SOLLAVIK.ISR.Common
{
    /// <summary>
    /// Keeps the presets as string values under HKEY_CURRENT_USER\keyPath.
    /// </summary>
    public class IniFileRegistry : IniFileBase
    {
        private String m_keyPath;

        public IniFileRegistry(String keyPath)
        {
            m_keyPath = keyPath;
        }

        protected override String ReadValue(String name, String defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(m_keyPath))
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue).ToString();
            }
        }

        protected override void WriteValue(String name, String value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(m_keyPath))
            {
                key.SetValue(name, value);
            }
        }
    }
}
