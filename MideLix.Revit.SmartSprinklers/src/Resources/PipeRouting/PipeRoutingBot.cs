namespace MideLix.Revit.SmartSprinklers.Resources.PipeRouting
{
    // Names the resources built from PipeRoutingBot.resx (blank placeholders for the routing pictures of pendent sprinklers):
    // new ResourceManager(typeof(PipeRoutingBot)) reads them.
    internal static class PipeRoutingBot
    {
    }
}
