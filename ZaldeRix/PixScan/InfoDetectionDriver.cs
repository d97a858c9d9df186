/*
 * A main driver that collects barcode and endorser results reported while images pass through it.
 * OnInitialize registers the barcode and endorser tags on the driver. During a zone, a
 * barcode-ready command turns the per-barcode tag values into Barcode entries. An endorser-ready
 * command or the zone end turns the endorser tags into an EndorserInformation record kept in the
 * shared driver data. After each collection those tags are emptied so the same result is not read
 * twice. The found barcodes and the blank-image flag are read through two custom tag ids handled
 * in OnGetTag.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ZaldeRix.PixScan
{
    using System;

    using PixCore;

    [IsisDriver("Scan Information Detection Driver", DriverType.Main)]
    internal class InfoDetectionDriver : IsisDriver
    {
        internal const int BarcodeDataReadyCommand = 0x631; // PIX_BARCODE_DATA_READY = 1585
        internal const int EndorserDataReadyCommand = 0x674; // PIX_ENDORSER_DATA_READY = 1652
        public const int FoundBarcodes = 0x701;
        public const int BlankImage = 0x702;

        /// <summary>
        /// Set from the blank-image tag and cleared at each zone start.
        /// </summary>
        private bool m_BlankImageDetected = false;
        private const int ImageDeleted = 0x1725;
        private const int BlankImageDetected = 0x1765; // PIX_DDBRK_BLANK_IMAGE_DETECTED  = 5989,

        /// <summary>
        /// Null when the settings passed to OnInitialize are not InfoDetectionDriverData;
        /// AddEndorser then records nothing.
        /// </summary>
        private InfoDetectionDriverData m_DriverData;

        private void CreateDriverTags(IEnumerable<ITag> tags)
        {
            foreach (ITag tag in tags)
                CreateTag(tag);
        }

        protected override void OnInitialize(object settings)
        {
            m_DriverData = settings as InfoDetectionDriverData;

            // Barcode
            m_BarcodeTags.Add(new TagInt(TagId.BarcodeType));
            m_BarcodeTags.Add(new TagInt(TagId.BarcodePosX));
            m_BarcodeTags.Add(new TagInt(TagId.BarcodePosY));
            m_BarcodeTags.Add(new TagInt(TagId.BarcodeWidth));
            m_BarcodeTags.Add(new TagInt(TagId.BarcodeHeight));
            m_BarcodeTags.Add(new TagString(TagId.BarcodeText));
            m_BarcodeTags.Add(new TagInt(TagId.BarcodeOrientation));
            m_BarcodeTags.Add(new TagInt(TagId.BarcodeCount));
            // The tags kept in m_BarcodeTags are passed to CreateTag here, and CleanupTags later
            // uses the same list to decide which tags to empty.
            CreateDriverTags(m_BarcodeTags);

            // Endorser
            m_EndorserTags.Add(new TagString(TagId.LastEndorserString));
            m_EndorserTags.Add(new TagInt(TagId.EndorserChecksumStatus));
            m_EndorserTags.Add(new TagInt(TagId.EndorserCounterValue));

            CreateDriverTags(m_EndorserTags);

            base.OnInitialize(settings);
        }

        protected override void OnStartZone()
        {
            // Results are per zone, so barcodes and the blank flag from the previous zone are
            // dropped here.
            m_FoundBarcodes.Clear();
            m_BlankImageDetected = false;
            base.OnStartZone();
        }

        protected override void OnEndZone()
        {
            // Collects endorser data still present at zone end; if no endorser string is present,
            // AddEndorser only traces and returns.
            AddEndorser();
            base.OnEndZone();
        }

        protected override object OnPixMain(CommandId commandId, object obj)
        {
            switch (commandId)
            {
                case ((CommandId)BarcodeDataReadyCommand):
                    // A barcode is recorded only when the type or text tag exists; the command
                    // reaches the base driver either way.
                    if (OnTagExists(TagId.BarcodeType) || OnTagExists(TagId.BarcodeText))
                        AddBarcode();
                    break;
                case (CommandId)EndorserDataReadyCommand:
                    AddEndorser();
                    break;
            }
            
            return base.OnPixMain(commandId, obj);
        }
        
        protected override void OnSetTag(ITag tag)
        {
            switch ((int)tag.TagId)
            {
                case ImageDeleted:
                    if (m_DriverData != null)
                        m_DriverData.PagesDeletedCount++;
                    break;

                case BlankImageDetected:
                    // Only the value 1 counts as blank; any other value clears the flag.
                    m_BlankImageDetected = (int)tag.Value == 1;
                    break;
            }

            // Every tag, including the two handled above, still goes to the base driver.
            base.OnSetTag(tag);
        }

        protected override ITag OnGetTag(TagId tagId)
        {
            ITag result;
            switch ((int)tagId)
            {
                case FoundBarcodes:
                    // Served from this driver's own state rather than from the base driver's tags.
                    result = new Tag<BarcodeList>(tagId, m_FoundBarcodes);
                    break;
                case BlankImage:
                    result = new Tag<bool>(tagId, m_BlankImageDetected);
                    break;
                default:
                    result = base.OnGetTag(tagId);
                    break;
            }

            return result;
        }

        #region Private implementation
        
        private ITag GetBarcodeTag(TagId tagId)
        {
            if (!OnTagExists(tagId))
                return null;

            return OnGetTag(tagId);
        }

        /// <summary>
        /// Leaves the field at its default when the tag is missing or has too few values; for
        /// example, with 3 type values and 2 text values, barcode index 2 keeps a default Text.
        /// </summary>
        static private void SetBarcodeField<FT>(ITag tag, int barcodeNo, ref FT field)
        {
            if(tag != null && tag.Values.Count > barcodeNo)
                field = (FT)tag.Values[barcodeNo];
        }
        
        private void CleanupTags(IEnumerable<ITag> tagList)
        {
            foreach (var tag in tagList)
            {
                if (OnTagExists(tag.TagId) == false) 
                    continue;

                // Tags the driver does not have are skipped, and the others are emptied and
                // written through the base, so the switch in the override above is not run.
                tag.Values.Clear();
                base.OnSetTag(tag);
            }
        }
        
        private void AddBarcode()
        {
            ITag barcodeTypeTag = GetBarcodeTag(TagId.BarcodeType);
            // The number of barcodes equals the count of type values; without a type tag, one
            // barcode is built from whatever the other tags hold at index 0.
            int len = barcodeTypeTag != null ? barcodeTypeTag.Values.Count : 1;

            for (int i = 0; i < len; ++i)
            {
                Barcode barcode = default(Barcode);
                SetBarcodeField(barcodeTypeTag, i, ref barcode.Type);
                SetBarcodeField(GetBarcodeTag(TagId.BarcodeText), i, ref barcode.Text);
                SetBarcodeField(GetBarcodeTag(TagId.BarcodePosX), i, ref barcode.PosX);
                SetBarcodeField(GetBarcodeTag(TagId.BarcodePosY), i, ref barcode.PosY);
                SetBarcodeField(GetBarcodeTag(TagId.BarcodeWidth), i, ref barcode.Width);
                SetBarcodeField(GetBarcodeTag(TagId.BarcodeHeight), i, ref barcode.Height);
                SetBarcodeField(GetBarcodeTag(TagId.BarcodeOrientation), i, ref barcode.Orientation);
                m_FoundBarcodes.Add(barcode);
            }

            CleanupTags(m_BarcodeTags);
        }

        private void AddEndorser()
        {
            ITag lastEndorserString = OnTagExists(TagId.LastEndorserString) ? OnGetTag(TagId.LastEndorserString) : null;

            if (lastEndorserString == null || lastEndorserString.Values.Count == 0)
            {
                if (PixScanTracer.Trace.Enabled())
                    PixScanTracer.Trace.Info("lastEndorserString was not received!");

                return;
            }

            if (m_DriverData == null)
                return;

            // The record receives the number of records already stored, for example 0 for the
            // first endorser.
            var endorserInfo = 
                new EndorserInformation(m_DriverData.EndorserInformationList.Count);
            
            foreach (ITag endorserTag in m_EndorserTags)
            {
                if (endorserTag.TagId == TagId.LastEndorserString)
                {
                    if (endorserTag.Values.Count > 0)
                    {
                        endorserInfo.LastEndorserString = (string) lastEndorserString.Value;

                        if (PixScanTracer.Trace.Enabled())
                            PixScanTracer.Trace.Info("lastEndorserString: {0}", endorserInfo.LastEndorserString);
                    }
                    else
                    {
                        if (PixScanTracer.Trace.Enabled())
                            PixScanTracer.Trace.Info("lastEndorserString doesn't contain any data");
                    }
                    continue;
                }

                // Other endorser tags that hold data are cloned, so the record keeps its own tag
                // objects apart from the ones emptied below.
                if (endorserTag.Values.Count > 0)
                    endorserInfo.AddEndorserTag((ITag)((ICloneable)endorserTag).Clone());
            }
            m_DriverData.AddEndorserInformation(endorserInfo);

            // Emptying happens only after a record was stored; the early returns above leave the
            // tags as they are.
            CleanupTags(m_EndorserTags);
        }

        // found barcodes
        private readonly BarcodeList m_FoundBarcodes = new BarcodeList();

        // data for found barcodes
        private readonly List<ITag> m_BarcodeTags = new List<ITag>();

        // data for found endorsers
        private readonly List<ITag> m_EndorserTags = new List<ITag>();

        #endregion
    }
}
