/*
 * Declares a disposable driver with one entry point, PixMain, taking a CommandId and an object.
 */
using System;
using ZaldeRix;
using File=System.IO.File;

namespace ZaldeRix.PixCore
{
    public interface IIsisDriver : IDisposable
    {
        object PixMain(CommandId commandId,
                       object obj);
    }

}
namespace ZaldeRix.WinControls
{
    public interface IProcessableEventArgs
    {
        bool Processed { get; set; }
    }
}
