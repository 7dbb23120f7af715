namespace MideLix.Revit.Extentions.Common.Forms
{
    public enum FormExitCodes
    {
        /// <summary>
        /// None is 0, so an ExitCode that was never set reads None.
        /// </summary>
        None,
        Restarted,
    }
}
