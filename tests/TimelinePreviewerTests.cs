using System;
using Dravovex.Timeline;
using Dravovex.Timeline.UICommon;
using Microsoft.Win32;
using Xunit;

namespace Dravovex.Tests
{
    /// <summary>
    /// Finding the preview handler of an extension, on mono's file registry, which build.sh keeps
    /// in a temporary folder.
    /// </summary>
    public class TimelinePreviewerTests : IDisposable
    {
        private const string PreviewHandler = @"\ShellEx\{8895b1c6-b41f-4c1c-a562-0d564250836f}";
        private static readonly string[] ClassKeys = { ".dvxp", "Dvx.Preview", @"SystemFileAssociations\.dvxp", @"SystemFileAssociations\dvxkind" };

        public TimelinePreviewerTests()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                throw new InvalidOperationException("Run through build.sh, which gives the tests a registry of their own.");
            }
            Dispose();
            using (RegistryKey ext = Registry.ClassesRoot.CreateSubKey(".dvxp"))
            {
                ext.SetValue(null, "Dvx.Preview");
                ext.SetValue("PerceivedType", "dvxkind");
            }
        }

        public void Dispose()
        {
            foreach (string key in ClassKeys)
            {
                Registry.ClassesRoot.DeleteSubKeyTree(key, false);
            }
        }

        [Theory]
        [InlineData(".dvxp")]
        [InlineData("Dvx.Preview")]
        [InlineData(@"SystemFileAssociations\.dvxp")]
        [InlineData(@"SystemFileAssociations\dvxkind")]
        public void GetPreviewerGuidFromFileExt_FindsTheHandlerWhereTheShellLooks(string classKey)
        {
            using (RegistryKey handler = Registry.ClassesRoot.CreateSubKey(classKey + PreviewHandler))
            {
                handler.SetValue(null, "{11111111-2222-3333-4444-555555555555}");
            }

            PreviewInfo info = TimelinePreviewer.GetPreviewerGuidFromFileExt(".dvxp");

            Assert.Equal("{11111111-2222-3333-4444-555555555555}", info.HandlerGUID);
        }

        [Theory]
        [InlineData(".dvxp")]
        [InlineData(".dvxnone")]
        public void GetPreviewerGuidFromFileExt_WithNoHandler_GivesAnEmptyGuid(string ext)
        {
            Assert.Equal(string.Empty, TimelinePreviewer.GetPreviewerGuidFromFileExt(ext).HandlerGUID);
        }
    }
}
