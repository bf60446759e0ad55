using System;
using System.Globalization;
using System.Windows;

namespace SOLLAVIK.ISR.Common
{
    /// <summary>
    /// Stores presets as named values. The subclass says where the values are kept.
    /// </summary>
    public abstract class IniFileBase
    {
        /// <summary>
        /// Returns the value stored under name, or defaultValue when there is none.
        /// </summary>
        protected abstract String ReadValue(String name, String defaultValue);

        protected abstract void WriteValue(String name, String value);

        public void WriteWindowSize(Window window, bool withPosition)
        {
            writeDouble("Width", window.Width);
            writeDouble("Height", window.Height);
            if (withPosition)
            {
                writeDouble("Left", window.Left);
                writeDouble("Top", window.Top);
            }
        }

        /// <summary>
        /// Sets back what WriteWindowSize stored. A value that is not stored yet, as on the first
        /// run, leaves the window's own.
        /// </summary>
        public void ReadWindowSize(Window window, bool withPosition)
        {
            window.Width = readDouble("Width", window.Width);
            window.Height = readDouble("Height", window.Height);
            if (withPosition)
            {
                window.Left = readDouble("Left", window.Left);
                window.Top = readDouble("Top", window.Top);
            }
        }

        private void writeDouble(String name, double value)
        {
            WriteValue(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        private double readDouble(String name, double defaultValue)
        {
            return Double.Parse(ReadValue(name, defaultValue.ToString("R", CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }
    }
}
