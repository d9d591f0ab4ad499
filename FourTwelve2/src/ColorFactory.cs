/*
 * Keeps eight fixed color sequences of eleven entries each and exposes each one through its own
 * parameterless accessor. Nothing is computed. Every call returns the same static array instance,
 * so all callers share one array per sequence. ColorRowModel.GetColor(int) reads such an array by
 * field index, so entry n would color number field n.
 */
namespace FourTwelve2
{
    public static class ColorFactory
    {
        /// <summary>
        /// Three yellow, three blue, three green and two red, covering indices 0 to 10.
        /// </summary>
        private readonly static GameColor[] _colors1 =
            new[] {  GameColor.Yellow, GameColor.Yellow, GameColor.Yellow,
                     GameColor.Blue,   GameColor.Blue,   GameColor.Blue,
                     GameColor.Green,  GameColor.Green,  GameColor.Green,
                     GameColor.Red,    GameColor.Red };

        /// <summary>
        /// Two red, four green, two blue and three yellow.
        /// </summary>
        private readonly static GameColor[] _colors2 =
            new[] {  GameColor.Red,    GameColor.Red,    GameColor.Green,
                     GameColor.Green,  GameColor.Green,  GameColor.Green,
                     GameColor.Blue,   GameColor.Blue,   GameColor.Yellow,
                     GameColor.Yellow, GameColor.Yellow };

        /// <summary>
        /// Three blue, three yellow, three red and two green, the same 3-3-3-2 spread as _colors1
        /// in another order.
        /// </summary>
        private readonly static GameColor[] _colors3 =
            new[] {  GameColor.Blue,   GameColor.Blue,   GameColor.Blue,
                     GameColor.Yellow, GameColor.Yellow, GameColor.Yellow,
                     GameColor.Red,    GameColor.Red,    GameColor.Red,
                     GameColor.Green,  GameColor.Green };

        /// <summary>
        /// Two green, four red, two yellow and three blue, the 2-4-2-3 spread of _colors2.
        /// </summary>
        private readonly static GameColor[] _colors4 =
            new[] {  GameColor.Green,  GameColor.Green,  GameColor.Red,
                     GameColor.Red,    GameColor.Red,    GameColor.Red,
                     GameColor.Yellow, GameColor.Yellow, GameColor.Blue,
                     GameColor.Blue,   GameColor.Blue };

        /// <summary>
        /// Five red, four blue and two yellow; green never appears.
        /// </summary>
        private readonly static GameColor[] _colors5 =
            new[] {  GameColor.Red,    GameColor.Red,    GameColor.Blue,
                     GameColor.Blue,   GameColor.Blue,   GameColor.Blue,
                     GameColor.Yellow, GameColor.Yellow, GameColor.Red,
                     GameColor.Red,    GameColor.Red};

        /// <summary>
        /// Five yellow, three green and three blue; red never appears.
        /// </summary>
        private readonly static GameColor[] _colors6 =
            new[] {  GameColor.Yellow, GameColor.Yellow, GameColor.Yellow,
                     GameColor.Green,  GameColor.Green,  GameColor.Green,
                     GameColor.Blue,   GameColor.Blue,   GameColor.Blue,
                     GameColor.Yellow, GameColor.Yellow};

        /// <summary>
        /// Only two colors: six green around a run of five red at indices 3 to 7.
        /// </summary>
        private readonly static GameColor[] _colors7 =
            new[] {  GameColor.Green,  GameColor.Green,  GameColor.Green,
                     GameColor.Red,    GameColor.Red,    GameColor.Red,
                     GameColor.Red,    GameColor.Red,    GameColor.Green,
                     GameColor.Green,  GameColor.Green};

        /// <summary>
        /// Four blue, five yellow and two red; green never appears.
        /// </summary>
        private readonly static GameColor[] _colors8 =
            new[] {  GameColor.Blue,   GameColor.Blue,   GameColor.Yellow,
                     GameColor.Yellow, GameColor.Red,    GameColor.Red,
                     GameColor.Yellow, GameColor.Yellow, GameColor.Yellow,
                     GameColor.Blue,   GameColor.Blue};

        /// <summary>
        /// Each accessor returns the stored array itself, not a copy. Writing an element through
        /// the result changes it for every later caller.
        /// </summary>
        public static GameColor[] Colors1()
        {
            return _colors1;
        }

        public static GameColor[] Colors2()
        {
            return _colors2;
        }

        public static GameColor[] Colors3()
        {
            return _colors3;
        }

        public static GameColor[] Colors4()
        {
            return _colors4;
        }

        public static GameColor[] Colors5()
        {
            return _colors5;
        }

        public static GameColor[] Colors6()
        {
            return _colors6;
        }

        public static GameColor[] Colors7()
        {
            return _colors7;
        }

        public static GameColor[] Colors8()
        {
            return _colors8;
        }
    }
}
