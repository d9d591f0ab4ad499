/*
 * Maps GameColor values to display colors from two fixed palettes. GetColor and the color
 * properties follow a static dark-mode flag, which starts as true and is changed app-wide by
 * SetDarkMode. GetDarkColor always uses the dark palette. Both palettes share Red and use Orange
 * for Yellow; only Blue and Green differ.
 */
namespace FourTwelve2
{
    using Xamarin.Forms;

    public static class GameColors {
        private static bool _isDarkMode = true;
        public static Color Red { get { return _isDarkMode ? GameColorsDark.Red : GameColorsLight.Red; } }
        public static Color Yellow { get { return _isDarkMode ? GameColorsDark.Yellow : GameColorsLight.Yellow; } }
        public static Color Blue { get { return _isDarkMode ? GameColorsDark.Blue : GameColorsLight.Blue; } }
        public static Color Green { get { return _isDarkMode ? GameColorsDark.Green : GameColorsLight.Green; } }

        public static void SetDarkMode(bool enable) {
            _isDarkMode = enable;
        }


        public static Color GetColor(GameColor gameColor) {
            switch (gameColor) {
                case GameColor.Red: return Red;
                case GameColor.Yellow: return Yellow;
                case GameColor.Green: return Green;
                case GameColor.Blue: return Blue;
                // Any other value falls back to Color.Default.
                default: return Color.Default;
            }
        }

        /// <summary>
        /// Ignores the dark-mode flag; the row renderer uses it for row backgrounds in light mode.
        /// </summary>
        public static Color GetDarkColor(GameColor gameColor) {
            switch (gameColor) {
                case GameColor.Red: return GameColorsDark.Red;
                case GameColor.Yellow: return GameColorsDark.Yellow;
                case GameColor.Green: return GameColorsDark.Green;
                case GameColor.Blue: return GameColorsDark.Blue;
                default: return Color.Default;
            }
        }
    }

    public static class GameColorsLight {
        public static readonly Color Red = Color.Red;
        public static readonly Color Yellow = Color.Orange;
        public static readonly Color Blue = Color.Blue;
        public static readonly Color Green = Color.Green;
    }

    public static class GameColorsDark {
        public static readonly Color Red = Color.Red;
        public static readonly Color Yellow = Color.Orange;
        public static readonly Color Blue = Color.FromRgb(10, 132, 255);
        public static readonly Color Green = Color.FromRgb(0, 155, 0);
    }
}
