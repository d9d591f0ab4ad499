/*
 * Builds the list of playable board variants, each with a model id, a name resource id and four
 * color rows. It also builds two localized menus: variants on offer and variants still to buy.
 * Three variants are always present; the constructor asks the feature service about five more and
 * either adds each one or records its name id for the buy menu. ExtractMenu resolves names with
 * the current app culture into a menu whose order matches the variant list, which MapMenuToModel
 * relies on. RenewCulture rebuilds the menus after a language change, and static helpers give
 * names and fresh variants for any model.
 */
using System.Collections.Generic;
using System.Linq;
using FourTwelve2.Resources;
using Xamarin.Forms;

namespace FourTwelve2
{
    /// <summary>
    /// One board variant; RowModels holds one color row per game color, four in every variant built
    /// here.
    /// </summary>
    public class GameVariant
    {
        public GameModel GameModel { get; }

        public string NameResId { get; }

        public IList<ColorRowModel> RowModels { get; }

        public GameVariant(GameModel gameModel, string nameResId, IList<ColorRowModel> rowModels)
        {
            GameModel = gameModel;
            NameResId = nameResId;
            RowModels = rowModels;
        }
    }

    public class GameVariants
    {
        /// <summary>
        /// Index-aligned with _menu: menu entry i is the localized name of variant i.
        /// </summary>
        private readonly List<GameVariant> _variants;
        private List<string>? _menu;
        /// <summary>
        /// Name resource ids of variants whose feature is not enabled, in feature order from C to
        /// G.
        /// </summary>
        private List<string> _buyMenuIds;
        private List<string>? _buyMenu;

        public List<string>? GetMenu()
        {
            return _menu;
        }

        public List<string>? GetBuyMenu()
        {
            return _buyMenu;
        }

        /// <summary>
        /// Finds the first menu entry equal to action and returns the model at the same index in
        /// _variants. Example: with only the three base variants, matching the third entry returns
        /// GameModel.Alt2. Text that matches no entry returns null. Requires ExtractMenu to have
        /// run, which the constructor does.
        /// </summary>
        public GameModel? MapMenuToModel(string action)
        {
            var index = -1;

            for (var i = 0; i < _menu!.Count; i++)
            {
                if (_menu[i] != action)
                {
                    continue;
                }

                index = i;
                break;
            }

            if (index == -1)
            {
                return null;
            }

            return _variants[index].GameModel;
        }

        /// <summary>
        /// Returns null when the model is not in the list, including variants whose feature is not
        /// enabled.
        /// </summary>
        public GameVariant? GetVariant(GameModel gameModel)
        {
            foreach (var variant in _variants)
            {
                if (variant.GameModel == gameModel)
                {
                    return variant;
                }
            }

            return null;
        }

        public GameVariants()
        {
            // Base variants come first, so index 0 is GameModel.Default, the fallback in
            // GetVariantOrFallback.
            var variants = new List<GameVariant>(8)
            {
                new(GameModel.Default, "GameVariantDefault", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Ascending),
                    new(GameColor.Yellow, NumberModel.Ascending),
                    new(GameColor.Green, NumberModel.Descending),
                    new(GameColor.Blue, NumberModel.Descending)
                }),
                new(GameModel.Alt1, "GameVariantA", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Alt1),
                    new(GameColor.Yellow, NumberModel.Alt2),
                    new(GameColor.Green, NumberModel.Alt3),
                    new(GameColor.Blue, NumberModel.Alt4)
                }),
                new(GameModel.Alt2, "GameVariantB", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Ascending, ColorFactory.Colors1()),
                    new(GameColor.Yellow, NumberModel.Ascending, ColorFactory.Colors2()),
                    new(GameColor.Green, NumberModel.Descending, ColorFactory.Colors3()),
                    new(GameColor.Blue, NumberModel.Descending, ColorFactory.Colors4())
                })
            };

            // Must run before ExtractMenu, because it fills _buyMenuIds, which ExtractMenu reads.
            AddAdditionalVariants(variants);

            _variants = variants;

            ExtractMenu(variants);
        }

        private void AddAdditionalVariants(List<GameVariant> variants)
        {
            // Set first so the buy list exists even when no feature service is registered.
            _buyMenuIds = new List<string>();

            var featureService = DependencyService.Get<IFeatureService>();

            // Without a service, no extra variant is added and the buy menu stays empty.
            if (featureService == null)
            {
                return;
            }

            // All five features follow the same pattern: an enabled feature adds its variant to
            // the list, and a disabled one adds its name id to the buy list. Each extra variant
            // therefore ends up in exactly one of the two.
            if (featureService.IsFeatureEnabled("Feat503"))
            {
                variants.Add(new GameVariant(GameModel.Alt3, "GameVariantC", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Alt5),
                    new(GameColor.Yellow, NumberModel.Alt5),
                    new(GameColor.Green, NumberModel.Alt6),
                    new(GameColor.Blue, NumberModel.Alt6)
                }));
            }
            else
            {
                _buyMenuIds.Add("GameVariantC");
            }

            if (featureService.IsFeatureEnabled("Feat504"))
            {
                variants.Add(new GameVariant(GameModel.Alt4, "GameVariantD", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Alt7),
                    new(GameColor.Yellow, NumberModel.Alt7),
                    new(GameColor.Green, NumberModel.Alt8),
                    new(GameColor.Blue, NumberModel.Alt8)
                }));
            }
            else
            {
                _buyMenuIds.Add("GameVariantD");
            }

            if (featureService.IsFeatureEnabled("Feat505"))
            {
                variants.Add(new GameVariant(GameModel.Alt5, "GameVariantE", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Ascending),
                    new(GameColor.Yellow, NumberModel.Descending),
                    new(GameColor.Green, NumberModel.Alt5),
                    new(GameColor.Blue, NumberModel.Alt6)
                }));
            }
            else
            {
                _buyMenuIds.Add("GameVariantE");
            }

            if (featureService.IsFeatureEnabled("Feat506"))
            {
                variants.Add(new GameVariant(GameModel.Alt6, "GameVariantF", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Alt5, ColorFactory.Colors1()),
                    new(GameColor.Yellow, NumberModel.Alt5, ColorFactory.Colors2()),
                    new(GameColor.Green, NumberModel.Alt6, ColorFactory.Colors3()),
                    new(GameColor.Blue, NumberModel.Alt6, ColorFactory.Colors4())
                }));
            }
            else
            {
                _buyMenuIds.Add("GameVariantF");
            }

            if (featureService.IsFeatureEnabled("Feat507"))
            {
                variants.Add(new GameVariant(GameModel.Alt7, "GameVariantG", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Alt9, ColorFactory.Colors1()),
                    new(GameColor.Yellow, NumberModel.Alt9, ColorFactory.Colors2()),
                    new(GameColor.Green, NumberModel.Alt10, ColorFactory.Colors3()),
                    new(GameColor.Blue, NumberModel.Alt10, ColorFactory.Colors4())
                }));
            }
            else
            {
                _buyMenuIds.Add("GameVariantG");
            }
        }

        private void ExtractMenu(List<GameVariant> variants)
        {
            var rm = AppTexts.ResourceManager;
            var ci = AppTexts.Culture;
            // A missing resource yields a null entry, which still keeps the index alignment with
            // the variant list.
            _menu = variants.Select(a => rm.GetString(a.NameResId, ci)).ToList();

            _buyMenu = _buyMenuIds.Select(resId => rm.GetString(resId, ci)).ToList();
        }

        /// <summary>
        /// Unlike GetVariant, this never returns null: an unknown or unavailable model gives the
        /// first variant, the default board.
        /// </summary>
        public GameVariant GetVariantOrFallback(GameModel gameModel)
        {
            foreach (var variant in _variants)
            {
                if (variant.GameModel == gameModel)
                {
                    return variant;
                }
            }

            return _variants[0];
        }

        /// <summary>
        /// Call after AppTexts.Culture changes. Only the names are re-resolved; the variant list
        /// and buy ids are not rebuilt, so feature state changes are not picked up here.
        /// </summary>
        internal void RenewCulture()
        {
            ExtractMenu(_variants);
        }

        internal static string GetName(GameVariant? variant)
        {
            if (variant == null)
            {
                return string.Empty;
            }

            var rm = AppTexts.ResourceManager;
            var ci = AppTexts.Culture;
            return rm.GetString(variant.NameResId, ci) ?? string.Empty;
        }

        /// <summary>
        /// Looks the name up by model id, so it also works for variants missing from the instance
        /// list; unknown models give an empty string.
        /// </summary>
        internal static string GetName(GameModel model)
        {
            var rm = AppTexts.ResourceManager;
            var ci = AppTexts.Culture;
            string resId = GetNameResId(model);
            if (string.IsNullOrEmpty(resId))
            {
                return string.Empty;
            }
            return rm.GetString(resId, ci) ?? string.Empty;
        }

        private static string GetNameResId(GameModel model)
        {
            switch (model)
            {
                case GameModel.Default: return "GameVariantDefault";
                case GameModel.Alt1: return "GameVariantA";
                case GameModel.Alt2: return "GameVariantB";
                case GameModel.Alt3: return "GameVariantC";
                case GameModel.Alt4: return "GameVariantD";
                case GameModel.Alt5: return "GameVariantE";
                case GameModel.Alt6: return "GameVariantF";
                case GameModel.Alt7: return "GameVariantG";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Only the Con2 extension has a name; every other extension gives an empty string.
        /// </summary>
        internal static string GetName(GameExtension extension)
        {
            return extension switch
            {
                GameExtension.Con2 => AppTexts.IAP201Title,
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Builds a new instance on each call with the same rows the constructor uses, whatever the
        /// feature state; an unknown model yields null.
        /// </summary>
        internal static GameVariant? CreateVariantFor(GameModel model)
        {
            return model switch
            {
                GameModel.Default => new GameVariant(GameModel.Default, "GameVariantDefault", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Ascending),
                    new(GameColor.Yellow, NumberModel.Ascending),
                    new(GameColor.Green, NumberModel.Descending),
                    new(GameColor.Blue, NumberModel.Descending)
                }),
                GameModel.Alt1 => new GameVariant(GameModel.Alt1, "GameVariantA", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Alt1),
                    new(GameColor.Yellow, NumberModel.Alt2),
                    new(GameColor.Green, NumberModel.Alt3),
                    new(GameColor.Blue, NumberModel.Alt4)
                }),
                GameModel.Alt2 => new GameVariant(GameModel.Alt2, "GameVariantB", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Ascending, ColorFactory.Colors1()),
                    new(GameColor.Yellow, NumberModel.Ascending, ColorFactory.Colors2()),
                    new(GameColor.Green, NumberModel.Descending, ColorFactory.Colors3()),
                    new(GameColor.Blue, NumberModel.Descending, ColorFactory.Colors4())
                }),
                GameModel.Alt3 => new GameVariant(GameModel.Alt3, "GameVariantC", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Alt5),
                    new(GameColor.Yellow, NumberModel.Alt5),
                    new(GameColor.Green, NumberModel.Alt6),
                    new(GameColor.Blue, NumberModel.Alt6)
                }),
                GameModel.Alt4 => new GameVariant(GameModel.Alt4, "GameVariantD", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Alt7),
                    new(GameColor.Yellow, NumberModel.Alt7),
                    new(GameColor.Green, NumberModel.Alt8),
                    new(GameColor.Blue, NumberModel.Alt8)
                }),
                GameModel.Alt5 => new GameVariant(GameModel.Alt5, "GameVariantE", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Ascending),
                    new(GameColor.Yellow, NumberModel.Descending),
                    new(GameColor.Green, NumberModel.Alt5),
                    new(GameColor.Blue, NumberModel.Alt6)
                }),
                GameModel.Alt6 => new GameVariant(GameModel.Alt6, "GameVariantF", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Alt5, ColorFactory.Colors1()),
                    new(GameColor.Yellow, NumberModel.Alt5, ColorFactory.Colors2()),
                    new(GameColor.Green, NumberModel.Alt6, ColorFactory.Colors3()),
                    new(GameColor.Blue, NumberModel.Alt6, ColorFactory.Colors4())
                }),
                GameModel.Alt7 => new GameVariant(GameModel.Alt7, "GameVariantG", new List<ColorRowModel>(4)
                {
                    new(GameColor.Red, NumberModel.Alt9, ColorFactory.Colors1()),
                    new(GameColor.Yellow, NumberModel.Alt9, ColorFactory.Colors2()),
                    new(GameColor.Green, NumberModel.Alt10, ColorFactory.Colors3()),
                    new(GameColor.Blue, NumberModel.Alt10, ColorFactory.Colors4())
                }),
                _ => null,
            };
        }

        /// <summary>
        /// Returns the localized name of the first locked item this board needs, or null when
        /// nothing is locked. The model is checked first: for Alt3 to Alt7, a disabled matching
        /// feature returns the model name. Otherwise, a Con2 extension with Feat201 disabled
        /// returns the extension name. Example: model Alt4 with Feat504 enabled and Con2 with
        /// Feat201 disabled gives the extension name.
        /// </summary>
        internal string? FirstThingToBuyOrDefault(BoardComposition boardComposition)
        {
            string? featureId = boardComposition.Model switch
            {
                GameModel.Alt3 => "Feat503",
                GameModel.Alt4 => "Feat504",
                GameModel.Alt5 => "Feat505",
                GameModel.Alt6 => "Feat506",
                GameModel.Alt7 => "Feat507",
                _ => null,
            };

            IFeatureService? featureService = null;

            if (featureId != null)
            {
                featureService = DependencyService.Get<IFeatureService>();
                if (!featureService.IsFeatureEnabled(featureId))
                {
                    return GetName(boardComposition.Model);
                }
            }

            // Reuses featureId for the extension check, and the service is fetched at most once
            // across both checks.
            featureId = boardComposition.Extension == GameExtension.Con2 ? "Feat201" : null;

            if (featureId != null)
            {
                featureService ??= DependencyService.Get<IFeatureService>();
                if (!featureService.IsFeatureEnabled(featureId))
                {
                    return GetName(boardComposition.Extension);
                }
            }

            return null;
        }
    }
}
