// Stand-in for the Windows shell COM type library Shell32 (Shell.Application), which exists only on
// Windows. Only the members the program calls.
namespace Shell32
{
    /// <summary>The shell dispatch interface: hides or shows the open windows.</summary>
    public interface IShellDispatch4
    {
        void ToggleDesktop();

        void MinimizeAll();
    }
}
