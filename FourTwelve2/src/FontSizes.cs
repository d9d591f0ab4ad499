/*
 * Derives the app's font sizes from the user's size percentage, read from IUserSettings through
 * DependencyService. If the lookup or the percentage is null, 100 percent is used. Each size is a
 * base value scaled by that factor; for example, 120 percent gives ButtonLarge 30 and ButtonMedium
 * 25.2. Renew repeats the constructor's calculation so an existing instance picks up a changed
 * setting, and the two copies of the base values must be kept in step.
 */
using Xamarin.Forms;

namespace FourTwelve2
{
    public sealed class FontSizes
    {
        public FontSizes()
        {
            var usrSettings = DependencyService.Get<IUserSettings>();
            var size = usrSettings?.GetFontSizePercent();
            var percent = (size ?? 100) / 100d;

            ButtonLarge = 25d * percent;
            ButtonMedium = 21d * percent;
            ButtonMicro = 11d * percent;
            MenuItem = 17d * percent;
            MenuGameLabel = 17d * percent;
        }

        public double ButtonLarge { get; private set; }

        public double ButtonMedium { get; private set; }

        public double ButtonMicro { get; private set; }

        public double MenuItem { get; private set; }

        public double MenuGameLabel { get; private set; }

        public void Renew()
        {
            var usrSettings = DependencyService.Get<IUserSettings>();
            var size = usrSettings?.GetFontSizePercent();
            var percent = (size ?? 100) / 100d;

            ButtonLarge = 25d * percent;
            ButtonMedium = 21d * percent;
            ButtonMicro = 11d * percent;
            MenuItem = 17d * percent;
            MenuGameLabel = 17d * percent;
        }
    }
}
