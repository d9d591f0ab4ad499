/*
 * Holds one game setup (model, extension, chosen and resolved extension variant, and play rules)
 * and turns it into a display label and into and out of a comma-separated string.
 * ToSerializedString always writes the version-3 layout "3,model,extension,choice,variant,rules".
 * DeserializeFrom reads the leading version number and passes the whole string to the parser for
 * version 1, 2 or 3. The parsers assign fields from left to right, replace out-of-range numbers
 * with defaults and stop at the first non-numeric field, so earlier fields keep their new values
 * and later ones keep their old ones. Version 2 and 3 input also goes through SanitizeVariant, and
 * version 3 passes its trailing part to PlayRules.
 */
using System.Text;

namespace FourTwelve2
{
    public class BoardComposition
    {
        public GameModel Model { get; set; }
        public GameExtension Extension { get; set; }
        /// <summary>
        /// The resolved variant, as opposed to the user's choice below; it is serialized after that
        /// choice.
        /// </summary>
        public ExtensionVariant Variant { get; set; }
        public ExtensionVariantChoice UserChoiceVariant { get; set; }       // one of A, B, C, D, E, or Rnd (one of values 1..6)
        /// <summary>
        /// Starts as a fresh instance, so ToString and serialization can use it without a null
        /// check.
        /// </summary>
        public PlayRules PlayRules { get; set; } = new PlayRules();

        /// <summary>
        /// Copies the enum values and takes PlayRules.Copy() rather than the same PlayRules
        /// reference. Returns this so the call can be chained.
        /// </summary>
        internal BoardComposition CopyFrom(BoardComposition boardComposition)
        {
            Model = boardComposition.Model;
            Extension = boardComposition.Extension;
            Variant = boardComposition.Variant;
            UserChoiceVariant = boardComposition.UserChoiceVariant;
            PlayRules = boardComposition.PlayRules.Copy();
            return this;
        }

        public override string ToString()
        {
            var model = GameVariants.GetName(Model);
            // No extension or a Default variant gives the model name alone. Con2 gives, for
            // example, "name / Odo-B" for choice B, and Zino gives "name / Zino-B"; any other
            // extension again gives the model name alone.
            var result = Extension == GameExtension.None || Variant == ExtensionVariant.Default
                ? model
                : Extension == GameExtension.Con2
                ? $"{model} / Odo-{GetDisplayName()}"
                : Extension == GameExtension.Zino
                ? $"{model} / Zino-{GetDisplayName()}"
                : $"{model}";

            // Rules are appended only when they differ from their defaults, for example "name /
            // Odo-B / " followed by the rules label.
            if (PlayRules.HasDefaultValues())
            {
                return result;
            }
            else
            {
                return result + " / " + PlayRules.ToGameLabel();
            }
        }

        public string ToSerializedString()
        {
            // Invariant culture keeps the digits independent of the device's locale.
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            // Field order is version, model, extension, user choice, variant, rules, and
            // DeserializeFromV3 reads them in that order. A rules string that contains commas
            // still ends up whole in the last part when read back.
            return "3"
                + "," + ((int)Model).ToString(ci)
                + "," + ((int)Extension).ToString(ci)
                + "," + ((int)UserChoiceVariant).ToString(ci)
                + "," + ((int)Variant).ToString(ci)
                + "," + PlayRules.ToSerializedString()
                ;
        }

        /** Returns one of 'A', 'B', 'C', 'D', 'E' or '#' (followed by the variant, if any) depending on the 'userChoiceVariant'.
         */
        private string GetDisplayName()
        {
            switch (UserChoiceVariant)
            {
                case ExtensionVariantChoice.A:
                    return "A";
                case ExtensionVariantChoice.B:
                    return "B";
                case ExtensionVariantChoice.C:
                    return "C";
                case ExtensionVariantChoice.D:
                    return "D";
                case ExtensionVariantChoice.E:
                    return "E";
                case ExtensionVariantChoice.Rnd:
                    // A random choice with a resolved variant shows the variant's enum name, for
                    // example "#A" for ExtensionVariant.A.
                    return Variant == ExtensionVariant.Default
                        ? "#"
                        : $"#{Variant}";
                default:
                    // Any value not listed gives an empty suffix, leaving for example "name /
                    // Odo-".
                    return string.Empty;
            }
        }

        internal void DeserializeFrom(string serialized)
        {
            // The limit of 2 keeps the rest of the string intact. At least one comma is needed;
            // otherwise nothing changes.
            var split = serialized.Split(',', 2);
            if (split.Length < 2)
            {
                return;
            }
            var version = split[0];
            switch (version)
            {
                case "3":
                    DeserializeFromV3(serialized);
                    break;
                case "2":
                    DeserializeFromV2(serialized);
                    break;
                case "1":
                    DeserializeFromV1(serialized);
                    break;
                // An unknown version leaves every property as it was.
                default:
                    break;
            }
        }

        /** Version 1 (Old version)
         */
        internal void DeserializeFromV1(string serialized)
        {
            // At most four parts, so anything after the third comma stays in the fourth part. A
            // version-1 string holds a model, an extension and an optional choice.
            string[] split = serialized.Split(',', 4);
            if (split.Length < 3)
            {
                return;
            }
            if (split[0] != "1")
            {
                return;
            }
            // A non-numeric field stops parsing, and fields set before it keep their new values.
            if (!int.TryParse(split[1], out int value))
            {
                return;
            }
            // Model values outside 0..7 fall back to Default rather than being rejected.
            if (value < 0 || value > 7)
            {
                Model = GameModel.Default;
            }
            else
            {
                Model = (GameModel)value;
            }

            if (!int.TryParse(split[2], out value))
            {
                return;
            }
            if (value < 0 || value > 2)
            {
                Extension = GameExtension.None;
            }
            else
            {
                Extension = (GameExtension)value;
            }
            // The choice is optional; without it, Extension is set but UserChoiceVariant and
            // Variant keep their previous values.
            if (split.Length < 4 || !int.TryParse(split[3], out value))
            {
                return;
            }
            if (value < 0 || value > 6)
            {
                UserChoiceVariant = ExtensionVariantChoice.Default;
            }
            else
            {
                UserChoiceVariant = (ExtensionVariantChoice)value;
            }
            // Version 1 has no variant field, so the variant is derived. For Con2, Rnd or Default
            // become A and any other choice is cast to the variant with the same number; every
            // other extension gets Default.
            if (Extension == GameExtension.Con2)
            {
                if (UserChoiceVariant == ExtensionVariantChoice.Rnd || UserChoiceVariant == ExtensionVariantChoice.Default)
                {
                    Variant = ExtensionVariant.A;
                }
                else
                {
                    Variant = (ExtensionVariant)UserChoiceVariant;
                }
            }
            else
            {
                Variant = ExtensionVariant.Default;
            }
        }

        /** Version 2 (original game rules)
         */
        internal void DeserializeFromV2(string serialized)
        {
            // Same checks as version 1, plus an explicit variant as an optional fifth field.
            string[] split = serialized.Split(',', 5);
            if (split.Length < 4)
            {
                return;
            }
            if (split[0] != "2")
            {
                return;
            }
            if (!int.TryParse(split[1], out int value))
            {
                return;
            }
            if (value < 0 || value > 7)
            {
                Model = GameModel.Default;
            }
            else
            {
                Model = (GameModel)value;
            }

            if (!int.TryParse(split[2], out value))
            {
                return;
            }
            if (value < 0 || value > 2)
            {
                Extension = GameExtension.None;
            }
            else
            {
                Extension = (GameExtension)value;
            }

            if (!int.TryParse(split[3], out value))
            {
                return;
            }
            if (value < 0 || value > 6)
            {
                UserChoiceVariant = ExtensionVariantChoice.Default;
            }
            else
            {
                UserChoiceVariant = (ExtensionVariantChoice)value;
            }

            // Without the fifth field, parsing ends here, before SanitizeVariant runs.
            if (split.Length < 5 || !int.TryParse(split[4], out value))
            {
                return;
            }
            // Variant accepts 0..5, one value fewer than the choice's range of 0..6.
            if (value < 0 || value > 5)
            {
                Variant = ExtensionVariant.Default;
            }
            else
            {
                Variant = (ExtensionVariant)value;
            }
            SanitizeVariant();
        }

        /** Version 3 (extended game rules)
         */
        internal void DeserializeFromV3(string serialized)
        {
            // The limit of 6 keeps the whole play-rules text, commas included, in split[5].
            string[] split = serialized.Split(',', 6);
            // Five fields are required; the rules part is optional.
            if (split.Length < 5)
            {
                return;
            }
            if (split[0] != "3")
            {
                return;
            }
            if (!int.TryParse(split[1], out int value))
            {
                return;
            }
            if (value < 0 || value > 7)
            {
                Model = GameModel.Default;
            }
            else
            {
                Model = (GameModel)value;
            }

            if (!int.TryParse(split[2], out value))
            {
                return;
            }
            if (value < 0 || value > 2)
            {
                Extension = GameExtension.None;
            }
            else
            {
                Extension = (GameExtension)value;
            }

            if (!int.TryParse(split[3], out value))
            {
                return;
            }
            if (value < 0 || value > 6)
            {
                UserChoiceVariant = ExtensionVariantChoice.Default;
            }
            else
            {
                UserChoiceVariant = (ExtensionVariantChoice)value;
            }

            if (!int.TryParse(split[4], out value))
            {
                return;
            }
            if (value < 0 || value > 5)
            {
                Variant = ExtensionVariant.Default;
            }
            else
            {
                Variant = (ExtensionVariant)value;
            }
            // Sanitized before the rules are read, so the variant is settled whatever the rules
            // part contains.
            SanitizeVariant();
            // add game rules
            if (split.Length > 5)
            {
                // Runs only when there is a sixth part; with five parts, the current PlayRules
                // stay as they are.
                PlayRules.DeserializeFrom(split[5]);
            }
        }

        /// <summary>
        /// Makes sure an active extension never keeps a Default variant. For example, Extension
        /// Con2 with Variant Default becomes Variant A, while Extension None keeps Default.
        /// </summary>
        private void SanitizeVariant()
        {
            // use case 0 => ExtensionVariant.A instead
            if (Variant == ExtensionVariant.Default && Extension != GameExtension.None)
            {
                Variant = ExtensionVariant.A;
            }
        }

        /** Append a string presentation for this object to the stringbuilder 'sb'.
         */
        internal void Serialize(StringBuilder sb)
        {
            // Writes the same text that ToSerializedString returns, with no separator.
            sb.Append(ToSerializedString());
        }
    }
}
