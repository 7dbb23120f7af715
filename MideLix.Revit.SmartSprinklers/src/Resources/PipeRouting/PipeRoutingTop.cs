namespace MideLix.Revit.SmartSprinklers.Resources.PipeRouting
{
    // Names the resources built from PipeRoutingTop.resx (blank placeholders for the routing pictures of upright sprinklers):
    // new ResourceManager(typeof(PipeRoutingTop)) reads them.
    internal static class PipeRoutingTop
    {
    }
}
