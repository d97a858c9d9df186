using System.ComponentModel;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Base class for cache settings (eigther memory cache settings or disk cache settings)
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class CacheSettings
    {
        /// <summary>
        /// Hidden in the designer and left out of designer serialization.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public abstract string CacheFolder { get; set; }

        public abstract bool Enabled { get; set; }
    }
}
