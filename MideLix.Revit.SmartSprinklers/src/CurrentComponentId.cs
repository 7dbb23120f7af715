namespace MideLix.Revit.SmartSprinklers
{
    public static class CurrentComponentId
    {
        /// <summary>
        /// Being const, this value is copied into calling assemblies, so rebuild them after
        /// changing it.
        /// </summary>
        public const string Id = "MideLix.SmartSprinklers";
    }
}
