namespace FourTwelve2
{
    /// <summary>
    /// Simple holder for game settings.
    /// </summary>
    public sealed class GameSettings
    {
        public bool DarkMode { get; set; }

        public bool EnableCrosses { get; set; }

        public bool EnableAccessibility { get; set; }

        public int FontSizePercent { get; set; }
    }
}
