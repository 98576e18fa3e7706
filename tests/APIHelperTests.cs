using System;
using System.Collections;
using System.Linq;
using Dravovex.Common;
using Microsoft.Win32;
using Xunit;

namespace Dravovex.Tests
{
    /// <summary>
    /// The association lookups, on a registry the test fills: mono's file registry, which
    /// build.sh keeps in a temporary folder. The program paths use '/', which Path splits under
    /// mono as Windows splits '\'.
    /// </summary>
    public class APIHelperTests : IDisposable
    {
        private const string UserFileExts = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\";
        private static readonly string[] ClassKeys = { ".dvxa", "Dvx.Doc", "Dvx.Other", @"Applications\viewer.exe", @"Applications\paint.exe" };

        public APIHelperTests()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                throw new InvalidOperationException("Run through build.sh, which gives the tests a registry of their own.");
            }
            Dispose();
            Set(Registry.ClassesRoot, ".dvxa", null, "Dvx.Doc");
            Set(Registry.ClassesRoot, @"Dvx.Doc\shell\open\command", null, "\"C:/Apps/Editor.exe\" \"%1\"");
            Set(Registry.ClassesRoot, @".dvxa\OpenWithList\viewer.exe", null, "");
            Set(Registry.ClassesRoot, @".dvxa\OpenWithList\missing.exe", null, "");
            Set(Registry.ClassesRoot, @"Applications\viewer.exe\shell\open\command", null, @"C:/Apps/Viewer.exe %1");
            Set(Registry.ClassesRoot, @"Applications\viewer.exe", "FriendlyAppName", "Dvx Viewer");
            Set(Registry.ClassesRoot, @".dvxa\OpenWithProgids", "Dvx.Doc", "");
            Set(Registry.ClassesRoot, @".dvxa\OpenWithProgids", "Dvx.Other", "");
            Set(Registry.ClassesRoot, @"Dvx.Other\shell\open\command", null, "\"C:/Tools/other.exe\"");
            Set(Registry.CurrentUser, UserFileExts + @".dvxa\OpenWithList", "a", "paint.exe");
            Set(Registry.CurrentUser, UserFileExts + @".dvxa\OpenWithList", "b", "viewer.exe");
            Set(Registry.CurrentUser, UserFileExts + @".dvxa\OpenWithList", "MRUList", "ba");
            Set(Registry.ClassesRoot, @"Applications\paint.exe\shell\open\command", null, @"C:/Apps/Paint.exe");
        }

        public void Dispose()
        {
            foreach (string key in ClassKeys)
            {
                Registry.ClassesRoot.DeleteSubKeyTree(key, false);
            }
            Registry.CurrentUser.DeleteSubKeyTree(UserFileExts + ".dvxa", false);
        }

        private static void Set(RegistryKey root, string path, string name, string value)
        {
            using (RegistryKey key = root.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }

        private static string[] Describe(ArrayList apps)
        {
            return apps.Cast<AssocApplication>().Select(a => a.strAppFilePath + "|" + a.strAppDescription).ToArray();
        }

        [Fact]
        public void GetOpenWithListByExt_ListsTheDefaultThenTheRegisteredThenTheUsersProgramsOnce()
        {
            ArrayList apps = APIHelper.GetOpenWithListByExt(".dvxa", true);

            Assert.Equal(new[]
            {
                @"C:/Apps/Editor.exe|Editor",
                @"C:/Apps/Viewer.exe|Dvx Viewer",
                @"C:/Tools/other.exe|other",
                @"C:/Apps/Paint.exe|Paint",
            }, Describe(apps));
        }

        [Fact]
        public void GetRecommendedAppByExt_LeavesOutTheUsersOwnChoices()
        {
            ArrayList apps = APIHelper.GetRecommendedAppByExt(".dvxa");

            Assert.Equal(new[] { @"C:/Apps/Editor.exe", @"C:/Apps/Viewer.exe", @"C:/Tools/other.exe" },
                apps.Cast<AssocApplication>().Select(a => a.strAppFilePath).ToArray());
        }

        [Theory]
        [InlineData(".dvxnone")]
        [InlineData("")]
        public void AnExtensionWithNoProgram_GivesNoOpenWithListAndNoRecommendation(string ext)
        {
            Assert.Null(APIHelper.GetOpenWithListByExt(ext, true));
            Assert.Empty(APIHelper.GetRecommendedAppByExt(ext));
        }
    }
}
