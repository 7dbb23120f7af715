namespace MideLix.ElementExtentions.LoadFamily
{
    public struct LoadFamilyResult
    {
    }
}
