using System;
using Microsoft.Win32;
using Xunit;

namespace Dravovex.Tests
{
    /// <summary>
    /// The elevated registry helper, on the test run's own registry (see APIHelperTests).
    /// </summary>
    public class DorsaToTests : IDisposable
    {
        private static readonly string[] ClassKeys = { ".dvxm", ".dvxv", ".dvxn", "WMP11.AssocFile.DVXM", "WMP11.AssocFile.DVXV", "Dvx.Media", "Dvx.Missing" };

        public DorsaToTests()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                throw new InvalidOperationException("Run through build.sh, which gives the tests a registry of their own.");
            }
            Dispose();
            SetFlags("WMP11.AssocFile.DVXM", 0, 0, 0, 0);
            SetFlags("WMP11.AssocFile.DVXV", 1, 2, 3, 4);
            SetFlags("Dvx.Media", 0, 1, 0, 0);
            Set(".dvxm", "Dvx.Media");
            Set(".dvxn", "Dvx.Missing");
        }

        public void Dispose()
        {
            foreach (string key in ClassKeys)
            {
                Registry.ClassesRoot.DeleteSubKeyTree(key, false);
            }
        }

        private static void Set(string path, string value)
        {
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(path))
            {
                key.SetValue("", value);
            }
        }

        private static void SetFlags(string path, params byte[] flags)
        {
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(path))
            {
                key.SetValue("EditFlags", flags, RegistryValueKind.Binary);
            }
        }

        private static object Flags(string path)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(path))
            {
                return key == null ? null : key.GetValue("EditFlags");
            }
        }

        [Theory]
        [InlineData(",dvxm,dvxv,dvxn")]
        [InlineData(".dvxm,.dvxv,.dvxn,")]
        [InlineData("dvxm,dvxv,dvxn")]
        public void Main_SetsTheFlagsOfTheExistingKeysOfEachExtension_AndCreatesNone(string extensions)
        {
            Dravovex.DorsaTo.Program.Main(new[] { extensions, "x" });

            byte[] expected = { 0, 0, 1, 0 };
            Assert.Equal(expected, Flags("WMP11.AssocFile.DVXM"));
            Assert.Equal(expected, Flags("WMP11.AssocFile.DVXV"));
            Assert.Equal(expected, Flags("Dvx.Media"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("WMP11.AssocFile.DVXN"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("Dvx.Missing"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".dvxv"));
        }

        [Fact]
        public void Main_ChangesNothing_ForX()
        {
            Dravovex.DorsaTo.Program.Main(new[] { "x", "x" });

            Assert.Equal(new byte[] { 0, 0, 0, 0 }, Flags("WMP11.AssocFile.DVXM"));
            Assert.Equal(new byte[] { 0, 1, 0, 0 }, Flags("Dvx.Media"));
        }
    }
}
