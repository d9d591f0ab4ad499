using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(FourTwelve2.FeatureService))]

namespace FourTwelve2
{
    /// <summary>
    /// The features the app unlocks. Sound effects (Feat001) and board C (Feat503) are free; the
    /// products bought enable the others: boards D to G (Feat504 to Feat507), Odo (Feat201) and
    /// no ads (Feat701). The current products, ad-free single and family, give all of them.
    /// </summary>
    public sealed class FeatureService : IFeatureService
    {
        private static readonly string[] AdFree = { "Feat701", "Feat201", "Feat504", "Feat505", "Feat506", "Feat507" };

        private static readonly Dictionary<string, string[]> FeaturesByProduct = new Dictionary<string, string[]>
        {
            ["iap.fourtwelve.doris"] = new[] { "Feat504" },
            ["iap.fourtwelve.emma"] = new[] { "Feat505" },
            ["iap.fourtwelve.frida"] = new[] { "Feat506" },
            ["iap.fourtwelve.gloria"] = new[] { "Feat507" },
            ["iap.fourtwelve.odo"] = new[] { "Feat201" },
            ["iap.fourtwelve.adfreesingle"] = AdFree,
            ["iap.fourtwelve.adfreefamily"] = AdFree,
        };

        private readonly HashSet<string> _enabled = new HashSet<string> { "Feat001", "Feat503" };

        public bool IsFeatureEnabled(string feature)
        {
            lock (_enabled)
            {
                return _enabled.Contains(feature);
            }
        }

        /// <summary>Enables what the purchased products give; true when a feature was not
        /// enabled before.</summary>
        public bool EnableFeatures(string[] purchasedIds)
        {
            var changed = false;
            lock (_enabled)
            {
                foreach (var productId in purchasedIds ?? new string[0])
                {
                    if (productId != null && FeaturesByProduct.TryGetValue(productId, out string[] features))
                    {
                        foreach (var feature in features)
                        {
                            changed |= _enabled.Add(feature);
                        }
                    }
                }
            }
            return changed;
        }

        /// <summary>The device facts a statistics record carries.</summary>
        public sealed class DeviceInformation
        {
            public string Idiom { get; } = DeviceInfo.Idiom.ToString();

            public string VersionString { get; } = DeviceInfo.VersionString;
        }

        /// <summary>The app's version code (Release) and version name (Build).</summary>
        public sealed class AppInformation
        {
            public int Release { get; } = int.TryParse(AppInfo.BuildString, out int release) ? release : 0;

            public string Build { get; } = AppInfo.VersionString;
        }
    }
}
