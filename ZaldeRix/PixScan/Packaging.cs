/*
 * Turns format driver descriptions from PixIFEnvironment into public read-only objects. Packaging
 * holds the name, extension and feature flags of one format. FileTypes maps each file type to its
 * Packaging for either the read or the write drivers. ColorFormats and Compressions list, as
 * display strings, the color formats of a file type and the compressions of a file type plus color
 * format. Each collection is filled from the environment at construction. An unsupported key
 * leaves the collection empty instead of throwing. The protected constructors let the serializable
 * dictionaries be deserialized.
 */
using System;
using ZaldeRix.Drivers;

namespace ZaldeRix.PixScan
{
   //
   // Represents file format supported by PIXSCAN
   //
   public class Packaging
   {
      /// <summary>
      /// Values combine bitwise. For example, Multipage | DeletePage | InsertPage = 0x61.
      /// </summary>
      [Flags]
      public enum FormatFeatures
      {
         None = 0,
         Multipage = 1,
         ReplacePage	= 0x10,
         DeletePage = 0x20,
         InsertPage = 0x40,
      }

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private readonly string m_FormatName;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private readonly string m_FileExtension;
      
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private readonly FormatFeatures m_Features;

      internal Packaging(PixIFDriverInfo ifDriverInfo)
      {
         m_FormatName = ifDriverInfo.ToString();
         // The raw driver value is cast directly, so any bits not named in FormatFeatures are kept
         // as they are.
         m_Features = (FormatFeatures)ifDriverInfo.Features;
         m_FileExtension = ifDriverInfo.FileExtension;
      }

      // Name  of supported image file format, can not be NULL
      public string Name
      {
         get
         {
            return m_FormatName;
         }
      }

      // Format features
      public FormatFeatures Features
      {
         get { return m_Features; }
      }

      // File type extension
      public string FileExtension
      {
         get{return m_FileExtension; }
      }

      // Property which checks if this format is multipage
      internal bool IsMultipage
      {
         // Tests only bit 1. For example, 0x21 gives true and 0x60 gives false.
         get { return (0 != (m_Features & FormatFeatures.Multipage)); }
      }
   };

   //
   // Represents map of file types to file formats
   //
   [Serializable]
   public class FileTypes : System.Collections.Generic.Dictionary<PixFileType, Packaging>
   {
      internal FileTypes(bool read)
      {
         System.Collections.Generic.Dictionary<PixFileType, PixIFDriverInfo> packagings = GetIFDrivers(read);
         foreach (System.Collections.Generic.KeyValuePair<PixFileType, PixIFDriverInfo> o in packagings)
         {
            // Each call builds new Packaging objects, so later changes in the environment are not
            // reflected here.
            this.Add(o.Key, new Packaging(o.Value));
         }
      }

      /// <summary>
      /// Dictionary deserializes through this constructor signature, so each serializable subclass
      /// must pass it on to the base.
      /// </summary>
      protected FileTypes( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
      {
      }

      internal static IFDriversInfo GetIFDrivers(bool read)
      {
         // true selects the read drivers and false selects the write drivers.
         return (read  ? (IFDriversInfo)PixIFEnvironment.Instance().ReadDrivers : 
                        (IFDriversInfo)PixIFEnvironment.Instance().WriteDrivers);
      }

   }

   //
   // map of color formats of particular format
   // 
   [Serializable]
   public class ColorFormats : System.Collections.Generic.Dictionary<ColorFormat, string>
   {
      //
      // specified packaging may not be supported
      //
      internal ColorFormats(PixFileType packaging, bool read)
      {
         System.Collections.Generic.Dictionary<PixFileType, PixIFDriverInfo> pkgInfo = FileTypes.GetIFDrivers(read);
         PixIFDriverInfo ifDriverInfo;
         // A file type without a driver leaves the map empty.
         if (pkgInfo.TryGetValue(packaging, out ifDriverInfo))
         {
            foreach (System.Collections.Generic.KeyValuePair<ColorFormat, PixIFColorFormat> o in ifDriverInfo.ColorFormats)
            {
               Add(o.Key, o.Value.ToString());
            }
         }
      }

      protected ColorFormats(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
      {
      }
   }

   //
   // map of compressions for particular color format and packaging
   //
   [Serializable]
   public class Compressions : System.Collections.Generic.Dictionary<PixCompression, string>
   {
      //
      // specified packaging and color format may not be supported
      //
      internal Compressions(PixFileType packaging, ColorFormat colorFormat, bool read)
      {
         System.Collections.Generic.Dictionary<PixFileType, PixIFDriverInfo> pkgInfo = FileTypes.GetIFDrivers(read);
         PixIFDriverInfo ifDriverInfo;
         if (pkgInfo.TryGetValue(packaging, out ifDriverInfo))
         {
            PixIFColorFormat colorFormatInfo;
            // Both the file type and the color format must be found; if either lookup fails, the
            // map stays empty.
            if (ifDriverInfo.ColorFormats.TryGetValue(colorFormat, out colorFormatInfo))
            {
               foreach (System.Collections.Generic.KeyValuePair<PixCompression, PixIFCompression> o in colorFormatInfo.CompressionList)
               {
                  // The value stored is the compression description's ToString text, not the
                  // description object.
                  Add(o.Key, o.Value.ToString());
               }
            }
         }
      }

      protected Compressions( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
      {
      }

   }
};
