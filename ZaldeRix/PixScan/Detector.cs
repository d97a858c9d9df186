/*
 * Reports and switches barcode and patchcode detection on a scanner driver. Barcode types are
 * split once, statically, into a patchcode list of seven 2D symbologies, an other list, and a
 * barcode list holding every remaining enum value. Each BarcodeDetector pairs one of those lists
 * with a tag that turns detection on or off. Support probes the driver by temporarily enabling
 * that tag, Enable reads the current state, and setting Enable adds or removes this list's types
 * in the shared MINOR_BARCODE_TYPE set. Both detectors edit that same type tag, so toggling one
 * keeps the other's types in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Diag = System.Diagnostics;
using System.Xml.Serialization;

using ZaldeRix.PixCore;
using pixcore = ZaldeRix.PixCore;
using ZaldeRix.PixScan;


namespace ZaldeRix.PixScan {
    public class Detector {
        private readonly BarcodeDetector m_BarcodeDetector;
        private readonly BarcodeDetector m_PatchcodeDetector;

        /// <summary>
        /// Both detectors use the same enable and disable values and differ only in the tag. If the
        /// driver lacks the patchcode tag, the BarcodeDetector constructor falls back to the
        /// barcode enable tag.
        /// </summary>
        internal Detector(DriverWrapper driver) {
            var barcodeDetectorEnable = new BarcodeDetector.DetectorEnableTag((int)TagId.MINOR_BARCODE_ENABLED, 
                                                                              (int)PixBarcodeScanningMode.ePixBarcodeScanningModeAll,
                                                                              (int)PixBarcodeScanningMode.ePixBarcodeScanningModeNone);
            m_BarcodeDetector = new BarcodeDetector(driver, BarcodeTypes.Barcodes, barcodeDetectorEnable);

            var patchcodeDetectorEnable = new BarcodeDetector.DetectorEnableTag((int)TagId.MINOR_PATCHCODE_ENABLED, 
                                                                                (int)PixBarcodeScanningMode.ePixBarcodeScanningModeAll,
                                                                                (int)PixBarcodeScanningMode.ePixBarcodeScanningModeNone);
            m_PatchcodeDetector = new BarcodeDetector(driver, BarcodeTypes.Patchcodes, patchcodeDetectorEnable);
        }

        public BarcodeDetector Barcodes {
            get { return m_BarcodeDetector; }
        }

        public BarcodeDetector Patchcodes {
            get { return m_PatchcodeDetector; }
        }

        /// <summary>
        /// A list of barcode type values labeled with the category it represents, which
        /// CheckBarcodeDetection and TurnBarcodeDetection read to pick category-specific rules and
        /// messages.
        /// </summary>
        internal class BarcodeTypeList : List<PixBarcodeType> {
            readonly TypesId m_TypeId;

            public BarcodeTypeList(TypesId id) {
                m_TypeId = id;
            }

            public TypesId Type {
                get { return m_TypeId; }
            }
            /// <summary>
            /// Returns true when any driver value in set equals one of the extra types or is a
            /// member of this list; each element is checked against the extra types first. When no
            /// extra types are passed the loop body is skipped and the result is false. For
            /// example, set {ePixOther} with types {ePixOther} gives true even though no list holds
            /// ePixOther among its barcodes.
            /// </summary>
            public bool Intersect(IList<int> set, params PixBarcodeType[] types) {
                foreach (int setElem in set) {
                    if (types.Length > 0) {
                        foreach (PixBarcodeType type in types) {
                            if (setElem == (int) type) { return true; }
                        }
                        if (Contains((PixBarcodeType)setElem)) { return true; }
                    }
                }
                return false;
            }

            /// <summary>
            /// Plain membership test: true as soon as one driver value, cast to PixBarcodeType, is
            /// in this list; an empty set gives false.
            /// </summary>
            public bool Intersect(IList<int> set) {
                foreach (int setElem in set) {
                    if (Contains((PixBarcodeType)setElem)) { return true; }
                }
                return false;
            }

            public enum TypesId {
                Barcodes = 0,
                Patchcodes = 1,
                Other = 2
            }
        }

        class BarcodeTypes {
            private readonly static BarcodeTypeList m_BarcodesList;
            private readonly static BarcodeTypeList m_PatchcodesList;
            private readonly static BarcodeTypeList m_OtherList;

            /// <summary>
            /// Patchcodes and Other are filled by hand first because the barcode list is built by
            /// exclusion: every PixBarcodeType value found in neither of them. A new 2D value added
            /// to the enum therefore lands among barcodes unless it is also added to the patchcode
            /// list here. m_OtherList serves only this exclusion.
            /// </summary>
            static BarcodeTypes() {
                m_BarcodesList = new BarcodeTypeList(BarcodeTypeList.TypesId.Barcodes);
                m_PatchcodesList = new BarcodeTypeList(BarcodeTypeList.TypesId.Patchcodes);
                m_OtherList = new BarcodeTypeList(BarcodeTypeList.TypesId.Other);
                m_OtherList.Add(PixBarcodeType.ePixNoBarcodeType);
                m_OtherList.Add(PixBarcodeType.ePixOther);
                m_PatchcodesList.Add(PixBarcodeType.ePixMaxiCode);
                m_PatchcodesList.Add(PixBarcodeType.ePixPatchMaxiCode);
                m_PatchcodesList.Add(PixBarcodeType.ePixDataMatrix);
                m_PatchcodesList.Add(PixBarcodeType.ePixQRCode);
                m_PatchcodesList.Add(PixBarcodeType.ePixPatchQRCode);
                m_PatchcodesList.Add(PixBarcodeType.ePixPatchDataMatrix);
                m_PatchcodesList.Add(PixBarcodeType.ePixMicroQRCode);
                foreach (PixBarcodeType type in Enum.GetValues(typeof(PixBarcodeType))) {
                    if (!m_OtherList.Contains(type) && !m_PatchcodesList.Contains(type)) {
                        m_BarcodesList.Add(type);
                    }
                }
            }

            public static BarcodeTypeList Barcodes {
                get { return m_BarcodesList; }
            }

            public static BarcodeTypeList Patchcodes {
                get { return m_PatchcodesList; }
            }
        }

        public class BarcodeDetector {
            private readonly DriverWrapper m_Driver;
            private readonly BarcodeTypeList m_BcTypes;
            private readonly DetectorEnableTag m_DetectorEnableTag;

            /// <summary>
            /// After this step m_DetectorEnableTag is never null: a null tag, or one the driver
            /// does not have, is replaced by the barcode enable tag with the All and None values.
            /// </summary>
            internal BarcodeDetector(DriverWrapper driver, BarcodeTypeList barcodeTypeList, DetectorEnableTag detectorEnableTag) {
                m_Driver = driver;
                m_BcTypes = barcodeTypeList;

                m_DetectorEnableTag = detectorEnableTag;
                if(detectorEnableTag == null || !m_Driver.TagExists((TagId)detectorEnableTag.TagId)) {
                    m_DetectorEnableTag = new DetectorEnableTag((int)TagId.MINOR_BARCODE_ENABLED,
                        (int) PixBarcodeScanningMode.ePixBarcodeScanningModeAll, (int) PixBarcodeScanningMode.ePixBarcodeScanningModeNone);
                }
            }

            /// <summary>
            /// Probes support and undoes its own writes. The operating mode is saved first and
            /// written back at the end. A detector that is currently disabled is switched on only
            /// while the barcode type choices are read, then switched off again. Support is false
            /// when the enable tag is missing or does not offer EnableValue.
            /// </summary>
            private bool CheckBarcodeDetection() {
                ITag savedOperatingMode = null;
                if (m_Driver.TagExists(TagId.MAJOR_OPERATING_MODE)) {
                    savedOperatingMode = m_Driver.GetTag(TagId.MAJOR_OPERATING_MODE);
                }
                bool support = false;
                if (m_Driver.TagExists((TagId)m_DetectorEnableTag.TagId) &&
                    m_Driver.GetChoice((TagId)m_DetectorEnableTag.TagId).Values.Contains(m_DetectorEnableTag.EnableValue)) {
                    var detectorEnableTagVal = (int)m_Driver.GetTag((TagId)m_DetectorEnableTag.TagId).Value;
                    if (detectorEnableTagVal == m_DetectorEnableTag.DisableValue) {
                        m_Driver.SetTag(new TagInt((TagId)m_DetectorEnableTag.TagId, m_DetectorEnableTag.EnableValue));
                    }
                    // With a type tag, support means the driver offers at least one type from this
                    // list; the barcode list also accepts ePixOther, the patchcode list does not.
                    // Without a type tag there is nothing to compare against, so support is
                    // assumed.
                    if (m_Driver.TagExists(TagId.MINOR_BARCODE_TYPE) &&
                        m_Driver.GetChoice(TagId.MINOR_BARCODE_TYPE) != null) {
                        support = m_BcTypes.Intersect(((ChoiceItem<int>)m_Driver.GetChoice(TagId.MINOR_BARCODE_TYPE)).Values) ||
                                   m_BcTypes.Type == BarcodeTypeList.TypesId.Barcodes && m_Driver.GetChoice(TagId.MINOR_BARCODE_TYPE).Values.Contains(
                                        (int)PixBarcodeType.ePixOther);
                    }
                    else {
                        support = true; // Don't have a way to determine if the table supports barcod.
                    }
                    if (detectorEnableTagVal == m_DetectorEnableTag.DisableValue) {
                        m_Driver.SetTag(new TagInt((TagId)m_DetectorEnableTag.TagId, m_DetectorEnableTag.DisableValue));
                    }
                }
                if (savedOperatingMode != null) {
                    m_Driver.SetTag(savedOperatingMode);
                }
                return support;
            }

            /// <summary>
            /// Enabled requires the enable tag to hold EnableValue. When the type tag exists, at
            /// least one current type must also come from this list or be ePixOther, because
            /// ePixOther is passed as an extra type and so counts for either list.
            /// </summary>
            private bool IsBarcodeDetectionEnabled() {
                bool enabled = false;
                if ((int)m_Driver.GetTag((TagId)m_DetectorEnableTag.TagId).Value == m_DetectorEnableTag.EnableValue) {
                    enabled = !m_Driver.TagExists(TagId.MINOR_BARCODE_TYPE) ||
                              // Only report barcode enabled if a "valid" barcode is enabled
                              m_BcTypes.Intersect((List<int>)m_Driver.GetTag(TagId.MINOR_BARCODE_TYPE).Values, PixBarcodeType.ePixOther);
                }
                return enabled;
            }

            /// <summary>
            /// Setting Enable on an unsupported detector throws PixNotSupportedException, with the
            /// message chosen by list category. The Support check runs the full probe in
            /// CheckBarcodeDetection, including its temporary tag writes, before anything else
            /// happens.
            /// </summary>
            private void TurnBarcodeDetection(bool enable) {
                if (!Support) {
                    throw new PixNotSupportedException(m_BcTypes.Type == BarcodeTypeList.TypesId.Barcodes ? resources.BarcodeDetectionUnsupported
                        : resources.PatchcodeDetectionUnsupported);
                }
                // Snapshot of the currently selected types. When the driver has no type tag it is
                // an empty list, so both branches below can iterate it either way.
                var typeValues =
                    m_Driver.TagExists(TagId.MINOR_BARCODE_TYPE)
                        ? (List<int>) m_Driver.GetTag(TagId.MINOR_BARCODE_TYPE).Values
                        : new List<int>();
                if (PixScanTracer.Trace.Enabled()) {
                    PixScanTracer.Trace.Info("BarcodeType tag {0}",
                                             m_Driver.TagExists(TagId.MINOR_BARCODE_TYPE)
                                                 ? "exists"
                                                 : "doesn't exist");
                }
                // The new type set is built up here and written as a whole. ePixNoBarcodeType is
                // filtered out of what is carried over, since below it only marks an empty
                // selection.
                var newTypeValues = new TagInt(TagId.MINOR_BARCODE_TYPE);
                if (enable) {
                    m_Driver.SetTag(new TagInt((TagId)m_DetectorEnableTag.TagId, m_DetectorEnableTag.EnableValue));
                    if (m_Driver.TagExists(TagId.MINOR_BARCODE_TYPE) &&
                        m_Driver.GetChoice(TagId.MINOR_BARCODE_TYPE) != null) {
                        // Preserve the existing barcode types plus enable barcode types for this BarcodeDetector
                        foreach (int typeValue in typeValues) {
                            if (typeValue != (int) PixBarcodeType.ePixNoBarcodeType) {
                                newTypeValues.Values.Add(typeValue);
                            }
                        }
                        // New types are added only when none of this list's types is selected yet.
                        // Otherwise the existing selection is written back unchanged, apart from
                        // dropping ePixNoBarcodeType.
                        if (!m_BcTypes.Intersect(newTypeValues.Values)) {
                            int newTotalBarcodeTypes = 0;
                            // The partial set is written before each choice query, so each type is
                            // checked against the options the driver reports for the current
                            // selection, and only offered types are appended.
                            foreach (PixBarcodeType type in m_BcTypes) {
                                int bctypeIntVal = (int)type;
                                m_Driver.SetTag(newTypeValues);
                                if (m_Driver.GetChoice(TagId.MINOR_BARCODE_TYPE).Values.Contains(bctypeIntVal)) {
                                    newTypeValues.Values.Add(bctypeIntVal);
                                    newTotalBarcodeTypes++;
                                }
                            }
                            // If the driver offered none of this list's types, ePixOther is added
                            // when offered, so detection is still switched on with some type.
                            if (newTotalBarcodeTypes == 0 &&
                                m_Driver.GetChoice(TagId.MINOR_BARCODE_TYPE).Values.Contains(
                                    (int) PixBarcodeType.ePixOther)) {
                                newTypeValues.Values.Add((int) PixBarcodeType.ePixOther);
                            }
                        }
                        m_Driver.SetTag(newTypeValues);
                    }
                } else {
                    if (m_Driver.TagExists(TagId.MINOR_BARCODE_TYPE) &&
                        m_Driver.GetChoice(TagId.MINOR_BARCODE_TYPE) != null) {
                        // Remove all the barcode types from the set that corresponds to this BarcodeDetector
                        foreach (PixBarcodeType type in m_BcTypes) {
                            int typeToRemove = (int) type;
                            if (typeValues.Contains(typeToRemove)) {
                                typeValues.Remove(typeToRemove);
                            }
                        }
                        typeValues.Remove((int) PixBarcodeType.ePixOther);
                        foreach (int typeValue in typeValues) {
                            if (typeValue != (int) PixBarcodeType.ePixNoBarcodeType) {
                                newTypeValues.Values.Add(typeValue);
                            }
                        }
                        // When nothing remains, the set becomes just ePixNoBarcodeType and the
                        // enable tag is switched off before the type tag is written. Otherwise the
                        // enable tag stays on for the remaining types.
                        if (newTypeValues.Values.Count == 0) {
                            newTypeValues.Values.Add((int) PixBarcodeType.ePixNoBarcodeType);
                            m_Driver.SetTag(new TagInt((TagId)m_DetectorEnableTag.TagId, m_DetectorEnableTag.DisableValue));
                        }
                        m_Driver.SetTag(newTypeValues);
                    } else {
                        // If the MINOR_BARCODE_TYPE tag doesn't  exist, we just turn the MINOR_BARCODE_ENABLED field
                        m_Driver.SetTag(new TagInt((TagId)m_DetectorEnableTag.TagId, m_DetectorEnableTag.DisableValue));
                    }
                }
            }

            /// <summary>
            /// Not cached: each read reruns the driver probe, with its temporary writes and
            /// restores.
            /// </summary>
            public bool Support {
                get { return CheckBarcodeDetection(); }
            }

            public bool Enable {
                get { return IsBarcodeDetectionEnabled(); }
                set { TurnBarcodeDetection(value); }
            }

            /// <summary>
            /// Encapsulates how a particular barcode detector is enabled
            /// This is necessary because barcodes and patchcodes don't have a consistent way to enable detection 
            /// </summary>
            internal class DetectorEnableTag {
                private readonly int m_TagId;
                private readonly int m_EnableValue;
                private readonly int m_DisableValue;
                public DetectorEnableTag(int tagId, int enableValue, int disableValue) {
                    m_TagId = tagId;
                    m_EnableValue = enableValue;
                    m_DisableValue = disableValue;
                }

                public int TagId {
                    get { return m_TagId; }
                }

                public int EnableValue {
                    get { return m_EnableValue; }
                }

                public int DisableValue {
                    get { return m_DisableValue; }
                }
            }
        }
    }
}
