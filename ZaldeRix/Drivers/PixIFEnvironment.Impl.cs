using System;
using System.Collections.Generic;

using PixTiffn;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    public partial class PixIFEnvironment
    {
        /// <summary>
        /// The tags a pipe has to deliver so the data can be written as the file type in the
        /// colour format and compression.
        /// </summary>
        public List<ITag> GetAutopipeTags(PixFileType fileType, ColorFormat colorFormat, PixCompression compression)
        {
            List<ITag> tags = new List<ITag>();
            tags.Add(new TagInt(TagId.FileType, (int)fileType));
            tags.Add(new TagInt(TagId.BitsPerSample, colorFormat.BitsPerSample));
            tags.Add(new TagInt(TagId.SamplesPerPixel, colorFormat.SamplesPerPixel));
            tags.Add(new TagInt(TagId.PhotometricInterpretation, (int)colorFormat.Photometric));
            tags.Add(new TagInt(TagId.Compression, (int)compression));
            return tags;
        }

        /// <summary>
        /// Fills the drivers from the environment's format list, one entry per format, colour
        /// format and compression, in the order the environment reports them.
        /// </summary>
        private unsafe void InitIFDrivers(IFDriversInfo drivers, PixIFTag formatList)
        {
            NativeMethods.PixIFFormatEntry entry;
            for (int i = 0; 0 == NativeMethods.PixIFEnvFormatGet(Handle, (int)formatList, i, &entry); i++)
            {
                PixIFDriverInfo driver;
                if (!drivers.TryGetValue((PixFileType)entry.packaging, out driver))
                {
                    driver = new PixIFDriverInfo(new string(entry.packagingName), entry.features, new string(entry.extension));
                    drivers.Add((PixFileType)entry.packaging, driver);
                }
                if (entry.bitsPerSample == 0)
                {
                    continue;
                }

                ColorFormat colorFormat = new ColorFormat(entry.samplesPerPixel, entry.bitsPerSample, (PixPhotometric)entry.photometric);
                PixIFColorFormat colorFormatInfo;
                if (!driver.ColorFormats.TryGetValue(colorFormat, out colorFormatInfo))
                {
                    colorFormatInfo = new PixIFColorFormat(new string(entry.colorFormatName));
                    driver.ColorFormats.Add(colorFormat, colorFormatInfo);
                }
                if (!colorFormatInfo.CompressionList.ContainsKey((PixCompression)entry.compression))
                {
                    colorFormatInfo.CompressionList.Add((PixCompression)entry.compression, new PixIFCompression(new string(entry.compressionName)));
                }
            }
        }

        private ITag EnvTag2ITag(Int64 envTag)
        {
            return BaseConverter.ToITag(envTag);
        }

        /// <summary>
        /// Writes the tag into the environment's tag list, adding it when it is not there yet.
        /// </summary>
        private void ITag2EnvTag(ITag tag)
        {
            Int64 tags = GetEnvTagList();
            if (0 == tags)
            {
                new RetVal(-4589/*PIXERR_OBJECT_EMPTY*/);
            }

            Int64 envTag = NativeMethods.PixtListFind(tags, (int)tag.TagId);
            if (0 == envTag)
            {
                envTag = NativeMethods.PixtTagNew(tag.TagId, BaseConverter.GetTagType(tag), 1);
                new RetVal(NativeMethods.PixtListInsert(tags, envTag));
            }
            else
            {
                new RetVal(NativeMethods.PixtTagSetCount(envTag, 0));
            }

            switch (BaseConverter.GetTagType(tag))
            {
                case IFTagType.kPixTagByte:
                    new TagConverter<ByteConverter>().setITag(envTag, tag);
                    break;
                case IFTagType.kPixTagAscii:
                    new TagConverter<AsciiConverter>().setITag(envTag, tag);
                    break;
                case IFTagType.kPixTagWord:
                    new TagConverter<ShortConverter>().setITag(envTag, tag);
                    break;
                case IFTagType.kPixTagLong:
                    new TagConverter<LongConverter>().setITag(envTag, tag);
                    break;
                case IFTagType.kPixTagFloat:
                    new TagConverter<RationalConverter>().setITag(envTag, tag);
                    break;
                case IFTagType.kPixTagPointer:
                    new TagConverter<LongPtrConverter>().setITag(envTag, tag);
                    break;
            }
        }
    }
}
