/*
 * Base row view whose three virtual hooks do nothing. Row views override them, and a plain
 * instance silently ignores every call.
 */
using Xamarin.Forms;
using System.Collections.Generic;

namespace FourTwelve2
{
    public class ColorRowViewBase
    {
        internal virtual void UpdateFields(IEnumerable<int> crosses)
        {
        }

        internal virtual void ResetRow(ColorRowModel model, ConnectedFieldsProxy connectedFieldsProxy)
        {
        }

        internal virtual void RenewAppearance()
        {
        }
    }
}
