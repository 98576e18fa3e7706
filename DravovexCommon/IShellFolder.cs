namespace Dravovex_ShellLib.Interop
{
    /// <summary>
    /// The native shell folder COM object as seen through a pointer: its first member is the
    /// pointer to the interface's function table.
    /// </summary>
    public unsafe struct IShellFolder
    {
        public void* lpVtbl;
    }
}
