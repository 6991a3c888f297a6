// Stand-in for the Office core ribbon types (Microsoft.Office.Core), so the add-in builds and runs
// here without Office. Only what the add-in and the Outlook stand-in use.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }
}
