/*
 * Chooses a screen margin for notched phones. Phones it recognizes by name or model identifier get
 * notchMargin, and everything else gets defaultMargin, which is zero unless a value is passed.
 * Simulated devices are matched on DeviceInfo.Name and real ones on DeviceInfo.Model. Tablets and
 * any other non-phone idiom always get the default.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FourTwelve2
{
    static class DeviceUtils
    {
        internal static Thickness GetAdditionalMarginOnIPhoneWithNotch(
            Thickness notchMargin,
            Thickness defaultMargin = default)
        {
            if (DeviceIdiom.Phone == DeviceInfo.Idiom)
            {
                if (DeviceInfo.DeviceType == DeviceType.Virtual)
                {
                    // Exact names are tried first. The default branch then accepts names starting
                    // with one of the same five prefixes, ignoring case, so a name such as "iPhone
                    // 12 Pro" also matches.
                    switch (DeviceInfo.Name)
                    {
                        case "iPhone X":
                        case "iPhone 10":
                        case "iPhone 11":
                        case "iPhone 12":
                        case "iPhone 13":
                            return notchMargin;
                        default:
                            // A null name skips the prefix checks and falls through to the default
                            // margin.
                            if (DeviceInfo.Name != null &&
                                (DeviceInfo.Name.StartsWith("iPhone X",
                                System.StringComparison.OrdinalIgnoreCase) ||
                                DeviceInfo.Name.StartsWith("iPhone 10",
                                System.StringComparison.OrdinalIgnoreCase) ||
                                DeviceInfo.Name.StartsWith("iPhone 11",
                                System.StringComparison.OrdinalIgnoreCase) ||
                                DeviceInfo.Name.StartsWith("iPhone 12",
                                System.StringComparison.OrdinalIgnoreCase) ||
                                DeviceInfo.Name.StartsWith("iPhone 13",
                                System.StringComparison.OrdinalIgnoreCase)))
                            {
                                return notchMargin;
                            }
                            break;
                    }
                }
                else
                {
                    // Identifiers are compared exactly and case-sensitively. Any model not listed,
                    // including every non-iPhone model, gets the default margin.
                    switch (DeviceInfo.Model)
                    {
                        case "iPhone13,4":
                        case "iPhone13,3":
                        case "iPhone13,2":
                        case "iPhone13,1":
                        case "iPhone12,5":
                        case "iPhone12,3":
                        case "iPhone12,1":
                        case "iPhone11,8":
                        case "iPhone11,6":
                        case "iPhone11,4":
                        case "iPhone11,2":
                        case "iPhone10,6":
                        case "iPhone10,3":
                        case "iPhone14,2":
                        case "iPhone14,3":
                        case "iPhone14,4":
                        case "iPhone14,5":
                            return notchMargin;
                    }
                }
            }

            return defaultMargin;
        }
    }
}
