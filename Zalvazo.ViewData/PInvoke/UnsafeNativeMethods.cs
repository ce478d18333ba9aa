namespace PInvoke
{
    /// <summary>
    /// The Win32 values the grid passes to ScrollApi and SafeNativeMethods.
    /// </summary>
    public static class UnsafeNativeMethods
    {
        public const int SB_HORZ = 0;
        public const int SB_VERT = 1;

        public const int SIF_RANGE = 1;
        public const int SIF_PAGE = 2;
        public const int SIF_POS = 4;

        public const int SWP_NOSIZE = 1;
        public const int SWP_NOZORDER = 4;
        public const int SWP_NOACTIVATE = 0x10;

        public const int SW_INVALIDATE = 2;
        public const int SW_ERASE = 4;
    }
}
