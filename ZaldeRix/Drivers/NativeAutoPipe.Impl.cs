using System;
using System.Collections.Generic;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    public partial class NativeAutoPipe
    {
        /// <summary>
        /// Size of the buffer the native side writes the pipe string into.
        /// </summary>
        private const int PipeBufferSize = 1024;

        /// <summary>
        /// Returns the pipe (the chain of driver names) that turns the driver's output into data
        /// with the wanted tag values; at most 14 tags, each with its first value.
        /// </summary>
        public unsafe string GetPipeString(NativeDriver drv, List<ITag> tags)
        {
            TAGLIST tagList = new TAGLIST();
            foreach (ITag tag in tags)
            {
                if (tagList.count == 14)
                {
                    throw new ArgumentOutOfRangeException("tags");
                }
                tagList.ids[tagList.count] = (int)tag.TagId;
                tagList.values[tagList.count] = Convert.ToInt32(tag.Value);
                tagList.count++;
            }

            sbyte* pipe = stackalloc sbyte[PipeBufferSize];
            pipe[0] = 0;
            new RetVal(drv.Handle, PixAutoPipeIsis(drv.Handle, &tagList, pipe));
            return new string(pipe);
        }
    }
}
