namespace Dravovex.Common
{
    /// <summary>
    /// A program that opens a file type: its executable and the name the shell shows for it.
    /// </summary>
    public class AssocApplication
    {
        public string strAppFilePath;
        public string strAppDescription;
    }
}
