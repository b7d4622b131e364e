// Stand-in for the Office core interop assembly ("office", namespace Microsoft.Office.Core) that
// the Office PIAs share. Microsoft Office is a host program and is not rebuilt: the VB code that
// RALBETO.VC.Engine generates imports Microsoft.Office.Core, so the namespace must exist; it holds
// only the tri-state value the Office object models use.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoFalse = 0,
        msoTrue = -1
    }
}
