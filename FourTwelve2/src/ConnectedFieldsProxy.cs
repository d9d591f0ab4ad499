/*
 * Tracks the current board composition and variant, and answers which field a given field id is
 * linked to, or -1 for none. Setting CurrentComposition derives the variant: Default unless an
 * extension is active. Assigning the variant loads the matching table from ConnectedFields or
 * ZinoFields, depending on the extension. GetConnectedField then searches that table: Con2 returns
 * the pair partner, Zino returns the field itself when listed, and anything else gives -1.
 */
namespace FourTwelve2
{
    public class ConnectedFieldsProxy
    {
        /// <summary>
        /// Preloaded with the Default table, but GetConnectedField still returns -1 while no
        /// composition is set.
        /// </summary>
        private int[] _connectedFields = ConnectedFields.GetConnectedFieldsBy(ExtensionVariant.Default);
        private ExtensionVariant _currentVariant;
        private BoardComposition _currentComposition;

        public BoardComposition CurrentComposition
        {
            get
            {
                return _currentComposition;
            }
            set
            {
                _currentComposition = value;
                var extVariant = ExtensionVariant.Default;
                if (value.Extension != GameExtension.None)
                {
                    extVariant = value.Variant;
                }
                // Must follow the assignment above, because the CurrentVariant setter chooses its
                // table from _currentComposition.Extension.
                CurrentVariant = extVariant;
            }
        }

        public ExtensionVariant CurrentVariant
        {
            get
            {
                return _currentVariant;
            }
            set
            {
                // Reads _currentComposition without a null check, so assigning CurrentVariant
                // before any composition throws NullReferenceException. An extension outside these
                // three cases keeps the old table but still stores the variant.
                switch (_currentComposition.Extension)
                {
                    case GameExtension.Con2:
                        _connectedFields = ConnectedFields.GetConnectedFieldsBy(value);
                        break;
                    case GameExtension.Zino:
                        _connectedFields = ZinoFields.GetConnectedFieldsBy(value);
                        break;
                    case GameExtension.None:
                        _connectedFields = ConnectedFields.GetConnectedFieldsBy(value);
                        break;
                }
                _currentVariant = value;
            }
        }

        internal int GetConnectedField(int field)
        {
            // The null-conditional lets a missing composition fall through to -1.
            switch (_currentComposition?.Extension)
            {
                case GameExtension.Con2:
                    for (int ii = 0; ii < _connectedFields.Length; ++ii)
                    {
                        if (_connectedFields[ii] == field)
                        {
                            // Even indices pair with the next entry and odd ones with the
                            // previous. With variant A, 209 sits at index 3 and returns index 2,
                            // which is 109.
                            return _connectedFields[ii + ((ii % 2 == 0) ? (+1) : (-1))];
                        }
                    }
                    break;
                case GameExtension.Zino:
                    for (int ii = 0; ii < _connectedFields.Length; ++ii)
                    {
                        if (_connectedFields[ii] == field)
                        {
                            // A listed field is its own partner, which UpdateShapes draws as a
                            // ring without a line.
                            return field;
                        }
                    }
                    break;
                case GameExtension.None:
                    break;
            }
            return -1;
        }
    }

}
