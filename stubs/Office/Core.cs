// Stand-in for the Office interop assemblies (Microsoft.Office.Core): only what OfficeLib uses.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}
