/*
 * A static lookup from ExtensionVariant to a fixed array of field numbers. It is filled once in
 * the static constructor and indexed by the enum's integer value, and the Default slot holds an
 * empty array.
 */
using System;

namespace FourTwelve2
{
	internal static class ZinoFields
	{
		static ZinoFields()
		{
			_zinoFieldsByVariant = new int[Enum.GetValues(typeof(ExtensionVariant)).Length + 1][];

			_zinoFieldsByVariant[(int)ExtensionVariant.Default] = new int[0];
			_zinoFieldsByVariant[(int)ExtensionVariant.A] = new[] { 105, 200, 204, 206, 210, 301, 303, 307, 309, 402, 408 };
			_zinoFieldsByVariant[(int)ExtensionVariant.B] = new[] { 103, 109, 202, 204, 208, 210, 301, 305, 307, 400, 406 };
			_zinoFieldsByVariant[(int)ExtensionVariant.C] = new[] { 104, 110, 203, 205, 209, 300, 302, 306, 308, 401, 407 };
			_zinoFieldsByVariant[(int)ExtensionVariant.D] = new[] { 101, 107, 200, 202, 206, 208, 303, 305, 309, 404, 410 };
			_zinoFieldsByVariant[(int)ExtensionVariant.E] = new[] { 100, 106, 201, 205, 207, 302, 304, 308, 310, 403, 409 };
		}

		public static int[] GetConnectedFieldsBy(ExtensionVariant variant)
		{
			// Returns the stored array itself, so a caller that changes its contents changes them
			// for every later lookup.
			return _zinoFieldsByVariant[(int)variant];
		}

		private static readonly int[][] _zinoFieldsByVariant;
	}
}
