namespace MideLix.BimCore.Enums
{
    public enum ParameterSource
    {
        System,
    }
}
