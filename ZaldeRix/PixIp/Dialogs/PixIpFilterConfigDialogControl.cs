/*
 * Callback signature that passes a filter rectangle and whether that region should be used.
 */
using System.Drawing;

namespace ZaldeRix.PixIp.Dialogs {
    public delegate void RegionApplied(Rectangle filterRectangle, bool useRegion);
}
