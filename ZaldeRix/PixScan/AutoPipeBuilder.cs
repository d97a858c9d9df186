/*
 * Builds an optional chain of drivers that a source's image data passes through before it reaches
 * a destination. The destination-based overload checks a file destination's format, returns null
 * for a ToPixImageDriver, and otherwise passes on the destination's output tags. The tag-based
 * overload asks the source driver for a pipe-separated list of driver ids and substitutes a fixed
 * pair for one G42D case. It then resolves each id through DriversManager and chains the drivers
 * into a Pipe in list order. A null result means no conversion step was set up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    public static class AutoPipeBuilder
    {
        /// <summary>
        /// Create compresion decompression pipe
        /// </summary>
        public static Pipe GetCompressionPipe(DriverWrapper source, DriverWrapper destination)
        {
            // A file destination whose format check fails stops the build with an exception before
            // any pipe is created.
            if(destination is WriteFileDriver)
            {
                var fileDriver = (WriteFileDriver)destination;
                if (!WriteFileDriver.CheckFormat(fileDriver))
                    throw new PixInvalidFileFormatException(fileDriver);
            }

            if (destination is ToPixImageDriver)
            {
                // decompression should be called by ToPixImageDriver implementation directly
                // it's not good idea to do this automatically on par from Core
                return null;
            }

            // Passes on the destination's output tags so the source driver can name the drivers
            // needed to produce them.
            return GetCompressionPipe(source, destination.OutputTags);
        }
       
        /// <summary>
        /// Create compresion decompression pipe
        /// </summary>
        public static Pipe GetCompressionPipe(DriverWrapper source, List<ITag> outTags)
        {
            Pipe pipe = null;              
            string str_driver_name;            
            
            //Get driver name
            str_driver_name = (string)source.IsisDriver.Driver.PixMain((CommandId)2457, outTags);

            // Only when the driver named nothing does the code inspect compression and bit depth
            // itself.
            if ((str_driver_name.Length == 0) &&
                source.TagExists(TagId.Compression) &&
                source.TagExists(TagId.BitsPerPixel)
                )
            {
                var compr = (int)source.GetTag(TagId.Compression).Value;
                // When the BitsPerPixel tag's Length exceeds one and compression is G42D, a fixed
                // two-driver chain replaces the empty answer.
                if ((source.GetTag(TagId.BitsPerPixel).Length > 1) && (compr == (int)Codec.G42D))
                    //switch to RUN driver to avoid bug in RLE
                    str_driver_name = "G42RUN|RUN2G4";
            }

            if (str_driver_name.Length > 0)
            {
                // For example "G42RUN|RUN2G4" splits into two ids, so the loop builds a pipe
                // headed by G42RUN with RUN2G4 appended after it.
                var driversIDs = str_driver_name.Split(PipeSeparator.ToCharArray());

                if (PixScanTracer.Trace.Enabled())
                    PixScanTracer.Trace.Info("AutoPipeBuilder. Construct pipe. Source: {0}", source.DriverName);

                var driverNames = new StringBuilder();

                foreach (var driverId in driversIDs)
                {
                    if (driverNames.Length > 0)
                        driverNames.Append(PipeSeparator);

                    driverNames.Append(driverId);

                    // Each id gets a driver from DriversManager; the first one starts the pipe and
                    // later ones are appended in order.
                    var isisDriver = new DriverWrapper(DriversManager.GetDriver(driverId, true));

                    if (pipe == null)
                        pipe = new Pipe(isisDriver);
                    else
                        pipe.Add(isisDriver);
                }

                if (driverNames.Length > 0 && PixScanTracer.Trace.Enabled())
                    PixScanTracer.Trace.Info("AutoPipeBuilder. GetCompressionPipe. Construct pipe: {0}", driverNames.ToString());
            }
            else
            {
                if (PixScanTracer.Trace.Enabled())
                    PixScanTracer.Trace.Info("AutoPipeBuilder. GetCompressionPipe. Compression pipe is not required");
            }

            // Null when no driver ids were obtained.
            return pipe;
        }

        private const string PipeSeparator = "|";
    }
}
