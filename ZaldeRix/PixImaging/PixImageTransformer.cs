using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

using ZaldeRix.PixCore;

namespace ZaldeRix.PixImaging
{
    /// <summary>
    /// Provides set of settings that are applied to image on-the-fly. Does not modify original data.
    /// </summary>
    [Serializable]
    public class PixImageTransformer : DisposableObject, IEquatable<PixImageTransformer>, ISerializable
    {
        /// <summary>
        /// The settings object is not serialized. The serialization constructor builds a new one
        /// and replays each value through the property setters.
        /// </summary>
        [NonSerialized] 
        private PixmSettings m_Settings;
        /// <summary>
        /// The offset is kept here as well as in the settings' XOffset and YOffset. The Offset
        /// getter and the change test read only this field.
        /// </summary>
        private Point m_Offset = new Point(0, 0);

        /// <summary>
        /// Creates a new instance of the <see cref="PixImageTransformer"/> class.
        /// </summary>
        public PixImageTransformer()
        {
            m_Settings = new PixmSettings();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="PixImageTransformer"/> class.
        /// </summary>
        /// <param name="source">Copy the properties from this image transformer.</param>
        public PixImageTransformer(PixImageTransformer source)
        {
            // This must exist before Assign, which copies into it.
            m_Settings = new PixmSettings();
            Assign(source);
        }

        /// <summary>
        /// Implementation of ISerializable
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected PixImageTransformer(SerializationInfo info, StreamingContext context)
        {
            // Must be created before the setters below, because each setter locks on it. Locking a
            // null reference throws ArgumentNullException.
            m_Settings = new PixmSettings();

            // The keys must match those written in GetObjectData. Changed is not serialized and
            // has no handlers yet, so these setters raise no events.
            Scale = (Scaling) info.GetValue("Scale", typeof (Scaling));
            Brightness = (BrightnessContrast) info.GetValue("Brightness", typeof (BrightnessContrast));
            Contrast = (BrightnessContrast) info.GetValue("Contrast", typeof (BrightnessContrast));
            Dither = info.GetBoolean("Dither");
            Invert = info.GetBoolean("Invert");
            Offset = (Point) info.GetValue("Offset", typeof (Point));
            // Orientation travels as an int and is cast back to the enum here.
            Orientation = (PixOrientation) info.GetInt32("Orientation");
            Threshold = (PixThreshold) info.GetValue("Threshold", typeof (PixThreshold));
            Overscan = (Color) info.GetValue("Overscan", typeof (Color));
        }
        /// <summary> 
        /// Implementation of ISerializable
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The lock is held across all reads so the stored values form one consistent snapshot.
            // The property getters take the same lock again, which Monitor allows on the same
            // thread.
            lock (m_Settings)
            {
                info.AddValue("Scale", Scale);
                info.AddValue("Brightness", Brightness);
                info.AddValue("Contrast", Contrast);
                info.AddValue("Dither", Dither);
                info.AddValue("Invert", Invert);
                info.AddValue("Offset", Offset);
                info.AddValue("Orientation", (int)Orientation);
                info.AddValue("Threshold", Threshold);
                info.AddValue("Overscan", Overscan);
            }
        }

        /// <summary>
        /// Gets or sets a value indicates whether dithering is used during convertion from
        /// grayscale to black-and-white.
        /// </summary>
        public bool Dither 
        {
            get 
            { 
                lock (m_Settings)
                {
                    return m_Settings.Dither;
                } 
            }
            set 
            {
                // The change is detected and applied under the lock, but Changed is raised only
                // after the lock is released. Every setter below follows this pattern.
                bool changed = false;
                lock (m_Settings)
                    if (m_Settings.Dither != value)
                    {
                        m_Settings.Dither = value;
                        changed = true;
                    }

                if (changed)
                    OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets brightness.
        /// </summary>
        public BrightnessContrast Brightness 
        {
            get
            {
                lock (m_Settings)
                {
                    byte red, green, blue;
                    m_Settings.GetBrightness(out red, out green, out blue);

                    return new BrightnessContrast(red, green, blue);
                }
            }
            set
            {
                bool changed = false;
                lock (m_Settings)
                {
                    byte currentRed, currentGreen, currentBlue;
                    m_Settings.GetBrightness(out currentRed, out currentGreen, out currentBlue);

                    BrightnessContrast currentBrightness = new BrightnessContrast(currentRed, currentGreen, currentBlue);
                    if (!currentBrightness.Equals(value))
                    {
                        // Each channel below 1 is stored as 1. For example, (0, 128, 255) is
                        // stored as (1, 128, 255).
                        m_Settings.SetBrightness(
                            value.Red < 1 ? (byte)1 : value.Red,
                            value.Green < 1 ? (byte)1 : value.Green,
                            value.Blue < 1 ? (byte)1 : value.Blue);
                        changed = true;
                    }
                }

                if (changed)
                    OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets contrast.
        /// </summary>
        public BrightnessContrast Contrast
        {
            get
            {
                lock (m_Settings)
                {
                    byte red, green, blue;
                    m_Settings.GetContrast(out red, out green, out blue);

                    return new BrightnessContrast(red, green, blue);
                }
            }
            set
            {
                bool changed = false;
                lock (m_Settings)
                {
                    byte currentRed, currentGreen, currentBlue;
                    m_Settings.GetContrast(out currentRed, out currentGreen, out currentBlue);

                    BrightnessContrast currentContrast = new BrightnessContrast(currentRed, currentGreen, currentBlue);
                    if (!currentContrast.Equals(value))
                    {
                        // Contrast channels are held to the same minimum of 1 as brightness. For
                        // example, (0, 0, 10) is stored as (1, 1, 10).
                        m_Settings.SetContrast(
                            value.Red < 1 ? (byte)1 : value.Red,
                            value.Green < 1 ? (byte)1 : value.Green,
                            value.Blue < 1 ? (byte)1 : value.Blue);
                        changed = true;
                    }
                }

                if (changed)
                    OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets whether colors are inverted.
        /// </summary>
        public bool Invert 
        {
            get
            {
                lock (m_Settings)
                {
                    return m_Settings.Invert;
                }
            }
            set
            {
                bool changed = false;
                lock (m_Settings)
                    if (m_Settings.Invert != value)
                    {
                        m_Settings.Invert = value;
                        changed = true;
                    }

                if (changed)
                    OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets scaling.
        /// </summary>
        public Scaling Scale
        {
            get
            {
                lock (m_Settings)
                {
                    // A new Scaling is built from the three separate settings on every read.
                    return new Scaling(m_Settings.XScale, m_Settings.YScale, m_Settings.Smoothing);
                }
            }
            set
            {
                bool changed = false;
                lock (m_Settings)
                {
                    Scaling current = new Scaling(m_Settings.XScale, m_Settings.YScale, m_Settings.Smoothing);
                    if (!current.Equals(value))
                    {
                        m_Settings.XScale = value.XScale;
                        m_Settings.YScale = value.YScale;
                        m_Settings.Smoothing = value.Smoothing;
                        changed = true;
                    }
                }

                if (changed)
                    OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets offset of the image for transform.
        /// </summary>
        public Point Offset
        {
            get
            {
                lock (m_Settings)
                {
                    return m_Offset;
                }
            }
            set
            {
                bool changed = false;
                lock (m_Settings)
                {
                    // The comparison is against the cached field, and the settings offsets are
                    // updated together with it.
                    if (!m_Offset.Equals(value))
                    {
                        m_Offset = value;
                        m_Settings.XOffset= value.X;
                        m_Settings.YOffset = value.Y;
                        changed = true;
                    }
                }

                if (changed)
                    OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets orientation of the image before changing brightness/contrast and thresholding.
        /// </summary>
        public PixOrientation Orientation 
        {
            get
            {
                lock (m_Settings)
                {
                    return m_Settings.Orientation;
                }
            }
            set
            {
                bool changed = false;
                lock (m_Settings)
                    if (m_Settings.Orientation != value)
                    {
                        m_Settings.Orientation = value;
                        changed = true;
                    }

                if (changed)
                    OnChanged();
            }
        }

        /// <summary>
        /// The color in which the parts of the image are drawn during convertion from bitonal color to more deep color.
        /// </summary>
        public Color Overscan 
        {
            get
            {
                lock (m_Settings)
                {
                    return m_Settings.Overscan;
                }
            }
            set
            {
                bool changed = false;
                lock (m_Settings)
                    if (m_Settings.Overscan != value)
                    {
                        m_Settings.Overscan = value;
                        changed = true;
                    }

                if (changed)
                    OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets settings for the thresholding.
        /// </summary>
        public PixThreshold Threshold
        {
            get
            {
                lock (m_Settings)
                {
                    // The settings hold the type as a raw int. It is mapped back through
                    // ThresholdType2Algorithm, so only None, Simple or Advanced can come out.
                    var currentThreshold = new PixThreshold(ThresholdType2Algorithm(m_Settings.ThresholdType), (ThresholdMode)m_Settings.ThresholdMode);
                    return currentThreshold;
                }
            }
            set
            {
                bool changed = false;
                lock (m_Settings)
                {
                    var currentThreshold = new PixThreshold(ThresholdType2Algorithm(m_Settings.ThresholdType), (ThresholdMode)m_Settings.ThresholdMode);
                    if (!currentThreshold.Equals(value))
                    {
                        // An empty threshold is always stored with Fast mode. This matches
                        // PixThreshold's own rule, so reading the value back compares equal to
                        // what was set.
                        m_Settings.ThresholdMode = (int) (value.IsEmpty ? ThresholdMode.Fast : value.Mode);
                        m_Settings.ThresholdType = (int) value.Algorithm;
                        changed = true;
                    }
                }

                if (changed)
                    OnChanged();
            }
        }

        /// <summary>
        /// Gets an object for the thread synchronization.
        /// </summary>
        public object SyncRoot
        {
            // This is the settings object itself. Any caller locking it blocks every property of
            // this instance. It is null after Dispose.
            get { return m_Settings; }
        }

        /// <summary>
        /// Creates a new object from this instance.
        /// </summary>
        /// <returns>A new Image transformer.</returns>
        public PixImageTransformer Clone()
        {
            return new PixImageTransformer(this);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object">Object</see> is equal to the current <see cref="Object">Object</see>.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with the current <see cref="Object"/>. </param>
        /// <returns><see langword="true"/> if the specified <see cref="Object"/> is equal to the current <see cref="Object"/>; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is PixImageTransformer))
                return false;

            return Equals((PixImageTransformer)obj);
        }

        /// <summary>
        /// Serves as a <a href="ms-help://MS.VSCC.v80/MS.MSDNQTR.v80.en/MS.MSDN.v80/MS.NETDEVFX.v20.en/cpref/html/frlrffSystemObjectClassGetHashCodeTopic.htm">hash function</a> for a particular type. <see cref="GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Object"/>.</returns>
        public override int GetHashCode()
        {
            lock (m_Settings)
            {
                // Dither and Invert each add 1, so toggling both cancels out in the hash. Equal
                // instances still hash equal.
                return Brightness.GetHashCode() ^ Contrast.GetHashCode()
                    ^ (Dither ? 1 : 0) ^ (Invert ? 1 : 0) ^ (int) Orientation
                    ^ Overscan.GetHashCode() ^ Scale.GetHashCode() ^ Offset.GetHashCode()
                    ^ Threshold.GetHashCode();
            }
        }

        /// <summary>
        /// Releases the resources used by the <see cref="PixImageTransformer"/>.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // After disposal m_Settings is null. Any later property access locks on null and
                // throws.
                if (disposing)
                    if (m_Settings != null)
                    {
                        m_Settings.Dispose();
                        m_Settings = null;
                    }
            }
            finally
            {
                // The base dispose runs even if releasing the settings throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// This event occurs when some of transform parameters are changed.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler Changed;

        private void OnChanged()
        {
			if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// 0 means None, and any value with the low bit set means Advanced. Example: 1 and 3 map to
        /// Advanced, 2 maps to Simple.
        /// </summary>
        private static ThresholdAlgorithm ThresholdType2Algorithm(int type)
        {
            if (type == 0)
                return ThresholdAlgorithm.None;
            if ((type & 1) == 1)
                return ThresholdAlgorithm.Advanced;
            return ThresholdAlgorithm.Simple;
        }

        private void Assign(PixImageTransformer transformer)
        {
            // The source is read without taking its lock, and it must not be disposed, or its
            // Settings is null.
            m_Settings.Copy(transformer.Settings);
            m_Offset = transformer.Offset;
        }

        internal PixmSettings Settings
        {
            get { return m_Settings; }
        }

        /// <summary>
        /// Returns value that indicates whether this instance is equal to the specified <see cref="PixImageTransformer"/> instance.
        /// </summary>
        /// <param name="other">The <see cref="PixImageTransformer"/> instance to compare to this instance.</param>
        /// <returns>
        /// <see langword="true"/> if <paramref name="other"/> has the same values as this
        /// instance; otherwise, <see langword="false"/>.
        /// </returns>
        public bool Equals(PixImageTransformer other)
        {
            if (other == null)
                return false;

            // Only this instance's lock is held. The other instance's properties each take the
            // other's lock separately.
            lock (m_Settings)
                return Brightness.Equals(other.Brightness) && Contrast.Equals(other.Contrast) 
                    && Dither == other.Dither && Invert == other.Invert && Orientation == other.Orientation 
                    && Overscan == other.Overscan && Scale.Equals(other.Scale) && Offset.Equals(other.Offset)
                    && Threshold.Equals(other.Threshold);
        }
    }
}
