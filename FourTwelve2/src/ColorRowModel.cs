/*
 * Describes one colored row: its base color, the numbers NumberFactory produces for the given
 * number model, and an optional per-field color array that overrides the base color field by
 * field. Views read the numbers and ask for light or dark colors by field index.
 */
using Xamarin.Forms;
using System.Collections.Generic;

namespace FourTwelve2
{
    public class ColorRowModel
    {
        private readonly GameColor _color;
        private GameColor[] _colors;
        private NumberModel _numbermodel;
        private IReadOnlyList<int> _numbers;

        /// <summary>
        /// Passes null as the color array. HasMixedColors is then false, and every field falls back
        /// to the row color.
        /// </summary>
        public ColorRowModel(GameColor color, NumberModel numberModel)
            : this(color, numberModel, null)
        {
            _color = color;
            _numbermodel = numberModel;
            _numbers = NumberFactory.GetNumbers(numberModel);
        }

        public ColorRowModel(GameColor color, 
                             NumberModel numberModel,
                             GameColor[] colors)
        {
            _colors = colors;
            _color = color;
            _numbermodel = numberModel;
            _numbers = NumberFactory.GetNumbers(numberModel);
        }

        public GameColor Color => _color;

        public IReadOnlyList<int> Numbers => _numbers;

        public bool HasMixedColors => _colors != null;

        public Color GetColor()
        {
            return GameColors.GetColor(_color);
        }

        public Color GetColor(int numberIndex)
        {
            // With no array, the row color is used for any index. With an array, the index must
            // lie inside it, or the access throws IndexOutOfRangeException.
            var clr = _colors?[numberIndex] ?? _color;
            return GameColors.GetColor(clr);
        }

        public Color GetDarkColor(int numberIndex)
        {
            var clr = _colors?[numberIndex] ?? _color;
            return GameColors.GetDarkColor(clr);
        }
    }
}
