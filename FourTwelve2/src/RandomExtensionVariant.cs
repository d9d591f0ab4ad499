/*
 * Hands out pseudo-random ExtensionVariant values cast from the integers 1 to 5, and each call
 * returns a value different from the previous result or from the constructor's starting variant.
 */
using System;

namespace FourTwelve2
{
	public sealed class RandomExtensionVariant
	{
		private readonly Random _rnd = new Random(DateTime.UtcNow.Millisecond);

		public RandomExtensionVariant() : this(ExtensionVariant.A)
		{
		}

		public RandomExtensionVariant(ExtensionVariant variant)
		{
			_currentVariant = variant;
		}

		public ExtensionVariant NextExtensionVariant()
		{
			ExtensionVariant variant;
			int count = 0;
			do
			{
				variant = (ExtensionVariant)_rnd.Next(1, 6);
				if (variant != _currentVariant)
					break;
			} while (count++ < 5);

			if (variant == _currentVariant)
				variant = (ExtensionVariant)((2 + (int)_currentVariant) % 5 + 1);
			return _currentVariant = variant;
		}

		private ExtensionVariant _currentVariant;
	}
}
