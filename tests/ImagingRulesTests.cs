using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using ZaldeRix;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;

public class ImagingRulesTests
{
    [Fact]
    public void StorageInformationFollowsPageMovesInsertsAndDeletes()
    {
        // The storage information an image keeps renumbers its page on the file's page events
        // (internal to the SDK: reached the way the file notifier calls it).
        Assembly sdk = typeof(PixImage).Assembly;
        Type events = sdk.GetType("ZaldeRix.PixScan.IFileEvents");
        object info = Activator.CreateInstance(sdk.GetType("ZaldeRix.PixImage+NotifiableStorageInformation"),
            new PixStorageInformation("", 5, PixFileType.Tiff));
        Action<string, object[]> send = (name, args) => events.GetMethod(name).Invoke(info, args);
        int removed = 0;
        info.GetType().GetEvent("PageRemoved").AddEventHandler(info, (EventHandler)((s, e) => removed++));
        Func<int> page = () => ((PixStorageInformation)info).PageNumber;

        send("PagesMoved", new object[] { "", 7, 8, 2 });   // a block moved in front of the page
        Assert.Equal(7, page());
        send("PagesMoved", new object[] { "", 6, 7, 9 });   // the page inside a block moved back
        Assert.Equal(8, page());
        send("PagesMoved", new object[] { "", 1, 3, 2 });   // a move into its own range changes nothing
        send("PageInserted", new object[] { "", 8 });
        Assert.Equal(9, page());
        send("PagesDeleted", new object[] { "", 10, 12 });
        send("PagesDeleted", new object[] { "", 0, 2 });
        Assert.Equal(6, page());
        Assert.Equal(0, removed);
        send("PagesDeleted", new object[] { "", 4, 6 });
        Assert.Equal(1, removed);
        Assert.Equal(6, page());
    }

    [Fact]
    public void PageSideDisposesItsStreamsAndCopiesBarcodes()
    {
        List<Barcode> found = new List<Barcode> { new Barcode { Type = PixBarcodeType.QRCode, Text = "A" } };
        BarcodeList barcodes = BarcodeList.Create(found);
        found.Clear();
        Assert.Equal("A", barcodes[0].Text);
        Assert.Equal(0, BarcodeList.Create(null).Count);

        PixImage image = new PixImage();
        PageSide side = new PageSide { SideSource = SideSource.Feeder };
        side.Streams.Add(image);
        Assert.Same(image, side.PrimaryStream);
        Assert.Null(side.SecondaryStream);
        side.Dispose();
        Assert.True(image.IsDisposed);
        Assert.Throws<ObjectDisposedException>(() => side.Streams);
        Assert.Equal(SideSource.Feeder, side.SideSource);
    }

    [Fact]
    public void ErrorsReadTheirTextsFromThePixScanResources()
    {
        PixImage image = new PixImage();
        Assert.Throws<ArgumentException>(() => image.GetTag(TagId.NoneTag));
        PixException invalid = Assert.Throws<PixException>(() => PixImageStorage.Save(image, PixFileType.FILETYPE_INVALID, "x.tif",
            new PixCompressionSettings(ColorFormat.Empty, PixCompression.CMP_DEFAULT), OpenFileMode.Create));
        Assert.False(string.IsNullOrEmpty(invalid.Message));
        string message = new PixScannerNotFoundException("SCANDRV", "Model 7").Message;
        Assert.Contains("SCANDRV", message);
        Assert.Contains("Model 7", message);
    }
}
