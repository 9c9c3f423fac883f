// Adapter beside the SharpZipLib package (1.4): the project sets the code page of entry names as
// ZipConstants.DefaultCodePage, which SharpZipLib 1.x moved to ZipStrings.CodePage. This supplies
// the old name over the new setting.
namespace ICSharpCode.SharpZipLib.Zip
{
    public static class ZipConstantsAdapter
    {
        extension(ZipConstants)
        {
            /// <summary>The code page used for entry names and comments that are not flagged as Unicode.</summary>
            public static int DefaultCodePage
            {
                get { return ZipStrings.CodePage; }
                set { ZipStrings.CodePage = value; }
            }
        }
    }
}
