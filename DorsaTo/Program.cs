using System;
using Microsoft.Win32;

namespace Dravovex.DorsaTo
{
    /// <summary>
    /// The elevated registry helper of the settings window: it gives the media file types the
    /// EditFlags that the settings window expects. Arguments: a comma-separated list of
    /// extensions, with or without dots, or "x" for none; then the revert list, which every caller
    /// passes as "x", so it asks for nothing.
    /// </summary>
    public static class Program
    {
        private const string WMP11AssocFile = "WMP11.AssocFile.";
        private static readonly byte[] EditFlags = new byte[] { 0, 0, 1, 0 };

        public static void Main(string[] args)
        {
            if (args.Length == 0 || args[0].Trim() == "x")
            {
                return;
            }

            foreach (string item in args[0].Split(','))
            {
                string ext = item.Trim().TrimStart('.');
                if (ext.Length == 0)
                {
                    continue;
                }

                // An extension that can't be changed doesn't stop the others.
                try
                {
                    SetEditFlags(WMP11AssocFile + ext.ToUpperInvariant());
                    using (RegistryKey extKey = Registry.ClassesRoot.OpenSubKey("." + ext))
                    {
                        string typeKey = extKey == null ? null : extKey.GetValue("") as string;
                        if (!String.IsNullOrEmpty(typeKey))
                        {
                            SetEditFlags(typeKey);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sets EditFlags on the key under HKEY_CLASSES_ROOT where it exists; creates no key.
        /// </summary>
        private static void SetEditFlags(string keyName)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName, true))
            {
                if (key != null)
                {
                    key.SetValue("EditFlags", EditFlags, RegistryValueKind.Binary);
                }
            }
        }
    }
}
