namespace MideLix.Utilities
{
    public static class Constants
    {
        public const double ONE_THOUSANDTH = 0.001;
    }
}
