/*
 * Pairs a foreground and a background color with solid brushes made from them, and lets an
 * instance switch between the shared Light and Dark schemes in place. Views holding the same
 * instance see the switch, because SetDarkStyle rewrites its properties instead of creating a new
 * object.
 */
using Xamarin.Forms;

namespace FourTwelve2
{
    public sealed class FBColors
    {
        public FBColors(Color foreground, Color background)
        {
            Foreground = foreground;
            Background = background;
            ForegroundBrush = new SolidColorBrush(foreground);
            BackgroundBrush = new SolidColorBrush(background);
        }

        /// <summary>
        /// Copies the colors but builds new brushes, so the copy shares no brush with its source.
        /// </summary>
        public FBColors(FBColors other)
        {
            Foreground = other.Foreground;
            Background = other.Background;
            ForegroundBrush = new SolidColorBrush(other.Foreground);
            BackgroundBrush = new SolidColorBrush(other.Background);
        }

        public Color Foreground { get; private set; }

        public Color Background { get; private set; }

        public Brush ForegroundBrush { get; private set; }

        public Brush BackgroundBrush { get; private set; }

        /// <summary>
        /// Takes Light's or Dark's brush objects by reference, unlike the copy constructor.
        /// </summary>
        public void SetDarkStyle(bool enableDarkStyle)
        {
            if (enableDarkStyle)
            {
                Foreground = Dark.Foreground;
                Background = Dark.Background;
                ForegroundBrush = Dark.ForegroundBrush;
                BackgroundBrush = Dark.BackgroundBrush;
            }
            else
            {
                Foreground = Light.Foreground;
                Background = Light.Background;
                ForegroundBrush = Light.ForegroundBrush;
                BackgroundBrush = Light.BackgroundBrush;
            }
        }

        /// <summary>
        /// Initialized in textual order, so Dark must stay above Default. Default is the same
        /// object as Dark, so SetDarkStyle(false) on Default would also turn Dark into the light
        /// scheme.
        /// </summary>
        public static FBColors Light = new FBColors(Color.Black, Color.White);
        public static FBColors Dark = new FBColors(Color.White, Color.Black);
        public static FBColors Default = Dark;
    }
}
