/*
 * Holds one fixed table of linked field ids per ExtensionVariant, built once in the static
 * constructor and returned by variant. Entries form pairs (0 and 1, 2 and 3, and so on), which
 * ConnectedFieldsProxy treats as partners. Variant A, for example, links 104 with 204 and 109 with
 * 209.
 */
using System;

namespace FourTwelve2
{
    public static class ConnectedFields
    {
        private static readonly int[][] _connectedFieldsByVariant;

        static ConnectedFields()
        {
            // One slot per enum value plus one, indexed by the variant's integer value. A slot not
            // filled below stays null.
            _connectedFieldsByVariant = 
                new int[Enum.GetValues(typeof(ExtensionVariant)).Length + 1][];

            // Slot 0 is empty, so a variant with value 0 links no fields.
            _connectedFieldsByVariant[0] = new int[0];

            _connectedFieldsByVariant[(int)ExtensionVariant.A] = 
                new[] { 104, 204, 109, 209, 201, 301, 206, 306, 303, 403, 308, 408 };

            _connectedFieldsByVariant[(int)ExtensionVariant.B] =
                new[] { 102, 202, 107, 207, 204, 304, 209, 309, 301, 401, 306, 406 };

            _connectedFieldsByVariant[(int)ExtensionVariant.C] =
                new[] { 101, 201, 106, 206, 204, 304, 209, 309, 302, 402, 307, 407 };

            _connectedFieldsByVariant[(int)ExtensionVariant.D] =
                new[] { 103, 203, 108, 208, 201, 301, 206, 306, 304, 404, 309, 409 };

            _connectedFieldsByVariant[(int)ExtensionVariant.E] =
                new[] { 104, 204, 107, 207, 201, 301, 209, 309, 303, 403, 306, 406 };

        }

        /// <summary>
        /// No range check is done, and the shared array itself is returned.
        /// </summary>
        public static int[] GetConnectedFieldsBy(ExtensionVariant variant)
        {
            return _connectedFieldsByVariant[(int)variant];
        }
    }
}
