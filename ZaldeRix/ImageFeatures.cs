/*
 * Holds per-page scan results as a string-keyed dictionary plus typed fields. Patchcode and
 * EndorserString are stored as dictionary entries under fixed keys, so they are saved with the
 * dictionary's own serialized contents. The blank-page, deleted, separator, page-side and barcode
 * values are fields that GetObjectData writes by name and the serialization constructor reads
 * back. Those two members must keep the same names and types for stored pages to load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;

namespace ZaldeRix
{
    [Serializable]
    public class ImageFeatures : Dictionary<string, Object>, ISerializable
    {
        private BarcodeList m_BarcodeList = new BarcodeList();
        /// <summary>
        /// These dictionary keys back Patchcode and EndorserString, so renaming them stops entries
        /// saved under the old key from being found.
        /// </summary>
        private const string PatchcodeKey = "Patchcode";
        private const string EndorserStringKey = "EndorserString";
        private bool m_PageDeleted;
        private bool m_BlankPage;
        /// <summary>
        /// GetObjectData does not write this value, so a deserialized instance has it as null.
        /// </summary>
        private PixStorageInformation m_TempStorageInformation;
        private bool m_HardwareSeparator;
        private PixPageSide m_PageSide;

        public ImageFeatures()
        {
        }

        public BarcodeList BarcodeList
        {
            get { return m_BarcodeList; }
            set { m_BarcodeList = value; }
        }

        public bool HardwareJobSeparator
        {
            get { return m_HardwareSeparator; }
            set { m_HardwareSeparator = value; }

        }

        public bool BlankPage
        {
            get { return m_BlankPage; }
            set { m_BlankPage = value; }
        }

        public bool PageDeleted
        {
            get { return m_PageDeleted; }
            set { m_PageDeleted = value; }
        }

        public string EndorserString
        {
            get 
            {
                // A missing key gives null instead of the indexer's KeyNotFoundException.
                if (!this.ContainsKey(EndorserStringKey))
                    return null;
                // A stored value that is not a string also comes back as null through the as cast.
                return this[EndorserStringKey] as string;
            }
            set
            {
                // Assigning null keeps the key with a null value, so ContainsKey stays true and
                // the getter returns null.
                this[EndorserStringKey] = value;
            }
        }

        public string Patchcode
        {
            get 
            {
                if (!this.ContainsKey(PatchcodeKey))
                    return null;
                return this[PatchcodeKey] as string;
            }
            set
            {
                this[PatchcodeKey] = value;
            }
        }

        public PixStorageInformation TempStorageInformation
        {
            get { return m_TempStorageInformation; }
            set { m_TempStorageInformation = value; }
        }

        public PixPageSide PageSide
        {
            get { return m_PageSide; }
            set { m_PageSide = value; }
        }

        protected ImageFeatures(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            m_BlankPage = info.GetBoolean("blankPage");
            m_PageDeleted = info.GetBoolean("pageDeleted");
            m_HardwareSeparator = info.GetBoolean("hardwareSeparator");

            m_PageSide = (PixPageSide)info.GetValue("pageSide", typeof(PixPageSide));
            m_BarcodeList = (BarcodeList)info.GetValue("barcodeList", typeof(BarcodeList));
        }

        #region ISerializable Members

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the dictionary contents first, which the base constructor in the
            // serialization constructor reads back.
            base.GetObjectData(info, context);

            info.AddValue("blankPage", m_BlankPage);
            info.AddValue("pageDeleted", m_PageDeleted);
            info.AddValue("hardwareSeparator", m_HardwareSeparator);

            info.AddValue("pageSide", m_PageSide, typeof(PixPageSide));
            info.AddValue("barcodeList", m_BarcodeList, typeof(BarcodeList));
        }

        #endregion
    }
}
