namespace MideLix.Revit.Extentions.Licencing
{
    /// <summary>
    /// Holds a process-wide switch, so setting it affects every later caller.
    /// </summary>
    public static class LicencingManager
    {
        // Whether the about box offers the licence button (it asks the licence server for the component).
        public static bool ShowLicButton { get; set; } = true;
    }
}
