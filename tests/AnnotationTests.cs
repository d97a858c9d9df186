using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using Xunit;
using ZaldeRix;
using ZaldeRix.Annotation;
using ZaldeRix.Annotation.Controls;
using ZaldeRix.PixImaging;
using ZaldeRix.WinControls;

public class AnnotationTests
{
    private static AnnotationDocument NewDocument()
    {
        AnnotationDocument document = new AnnotationDocument();
        BoxAnnotation box = new BoxAnnotation();
        box.Bounds = new RectangleF(10, 20, 100, 50);
        TextAnnotation text = new TextAnnotation();
        text.Bounds = new RectangleF(30, 40, 200, 60);
        ItemText itemText = text.Text;
        itemText.Text = "note";
        text.Text = itemText;
        LineAnnotation line = new LineAnnotation();
        ItemPoints points = line.Points;
        points.Points.Clear();
        points.Points.Add(new PointF(5, 6));
        points.Points.Add(new PointF(70, 80));
        line.Points = points;
        document.Items.Add(box);
        document.Items.Add(text);
        document.Items.Add(line);
        document.Items.Add(new HighlightAnnotation());
        return document;
    }

    [Fact]
    public void DocumentChangeCanBeVetoed()
    {
        AnnotationDocument document = NewDocument();
        AnnotationItem box = document.Items[0];
        document.Changing += (sender, e) => e.AllowChange = e.Method != "set_Bounds";
        Assert.Throws<SecurityException>(() => box.Bounds = new RectangleF(0, 0, 5, 5));
        Assert.Equal(new RectangleF(10, 20, 100, 50), box.Bounds);
        Assert.Equal(4, document.Items.Count);
    }

    [Fact]
    public void WangSaveThenLoadGivesTheSameItems()
    {
        AnnotationDocument document = NewDocument();
        ItemCaption caption = document.Items[0].Caption;
        ItemText centered = caption.Text;
        centered.Text = "caption";
        centered.VerticalAlignment = System.Windows.Forms.VisualStyles.VerticalAlignment.Center;
        caption.Text = centered;
        caption.Visible = true;
        document.Items[0].Caption = caption;
        MemoryStream stream = new MemoryStream();
        CommonAnnotationStorage.Save(document, stream);
        stream.Position = 0;
        AnnotationDocument back = CommonAnnotationStorage.Load(stream, AnnotationStorageFormat.Wang);

        Assert.Equal(document.Items.Select(i => i.GetType()), back.Items.Select(i => i.GetType()));
        Assert.Equal(document.Items.Select(i => i.Bounds), back.Items.Select(i => i.Bounds));
        Assert.Equal("note", ((TextAnnotation)back.Items[1]).Text.Text);
        Assert.Equal(System.Windows.Forms.VisualStyles.VerticalAlignment.Center, back.Items[0].Caption.Text.VerticalAlignment);
        Assert.Equal(back.Items.ToArray(), back.Items.ToList());   // the list copies out
        Assert.Equal(new PointF(70, 80), ((LineAnnotation)back.Items[2]).Points.Points[1]);
    }

    [Fact]
    public void BelsaniaStreamIsRead()
    {
        // A NOTES stream: file header, then per item a 22-byte link and a 36-byte item header,
        // plus the item's own data (a box has its minor operation and line width).
        MemoryStream stream = new MemoryStream();
        BinaryWriter w = new BinaryWriter(stream);
        w.Write((short)0); w.Write(140u); w.Write(22u); w.Write(new byte[10]); w.Write((short)0);
        Action<byte, ushort, uint, Color, byte[]> item = (op, size, next, color, data) =>
        {
            w.Write(size); w.Write((ushort)1); w.Write((ushort)0); w.Write(0u); w.Write(next); w.Write(0u); w.Write(0u);
            w.Write(op); w.Write((byte)0); w.Write((ushort)0);
            foreach (short v in new short[] { 0, 0, 0, 0, 10, 20, 110, 70, 10, 20, 110, 70 }) w.Write(v);
            w.Write(new byte[] { color.R, color.G, color.B, 0, 0, 0, 0, 0 });
            w.Write(data);
        };
        item(4, 58, 80, Color.Yellow, new byte[0]);          // highlight
        item(1, 60, 0, Color.Red, new byte[] { 0, 3 });      // box, line width 3
        stream.Position = 0;

        AnnotationDocument document = CommonAnnotationStorage.Load(stream, AnnotationStorageFormat.Pixel);

        Assert.Equal(AnnotationStorageFormat.Pixel, document.Format);
        // The stream lists the items in the reverse order of the document.
        Assert.Equal(2, document.Items.Count);
        Assert.Equal(Color.Yellow.ToArgb(), document.Items[1].BackColor.ToArgb());
        BoxAnnotation box = (BoxAnnotation)document.Items[0];
        Assert.Equal(new RectangleF(10, 20, 100, 50), box.Bounds);
        Assert.Equal(3f, box.Border.Width);
        Assert.Equal(Color.Red.ToArgb(), box.Border.Color.ToArgb());
    }

    // The test double of the licence stand-in (tests/native/pixpermz.c) refuses until a test
    // grants a section.
    [DllImport("pixpermz")]
    static extern void PixPermTestGrant(string section, uint permissions);

    const int MouseMove = 0x200, LeftDown = 0x201, LeftUp = 0x202, LeftDoubleClick = 0x203, RightDown = 0x204, RightUp = 0x205;

    // Hands a mouse message to the control's window procedure, which raises the mouse events and
    // takes and releases the capture as for a message from the window system.
    static void Mouse(Control control, int message, int x, int y)
    {
        int buttons = message == LeftDown || message == LeftDoubleClick ? 1 : message == RightDown ? 2 : 0;
        object[] args = { Message.Create(control.Handle, message, (IntPtr)buttons, (IntPtr)((y << 16) | x)) };
        typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, args);
        Application.DoEvents();
    }

    static void Drag(Control control, int x0, int y0, int x1, int y1)
    {
        Mouse(control, MouseMove, x0, y0);
        Mouse(control, LeftDown, x0, y0);
        Mouse(control, MouseMove, x1, y1);
        Mouse(control, LeftUp, x1, y1);
    }

    // Over a page in a PixView, items are created, selected, moved, resized, edited and
    // deleted with the mouse, and the overlay follows zoom and scroll.
    [Fact]
    public void HostOverAViewEditsItemsWithTheMouse()
    {
        PixPermTestGrant("PIXANNOT", uint.MaxValue);
        try
        {
            PixImage page = new PixImage();
            using (Bitmap bitmap = new Bitmap(400, 300))
            {
                bitmap.SetResolution(100, 100);
                page.Import(bitmap);
            }
            using (Form form = new Form { ClientSize = new Size(500, 400) })
            {
                PixView view = new PixView { Dock = DockStyle.Fill };
                form.Controls.Add(view);
                form.Show();
                view.Image = page;
                view.AnnotationMode = AnnotationMode.Edit;
                AnnotationHost host = view.AnnotationHost;
                Action<AnnotationItem> create = item =>
                {
                    host.ItemToCreate = item;
                    host.HostMode = AnnotationHost.HostModeType.Create;
                };

                // A box and a text are dragged out (the text opens its editor); a line takes a
                // click per point and ends with a right click.
                create(new BoxAnnotation());
                Drag(host, 20, 20, 120, 80);
                create(new TextAnnotation());
                Drag(host, 150, 30, 300, 90);
                TextBox editor = host.Controls.OfType<TextBox>().Single();
                Assert.True(editor.Visible);
                create(new LineAnnotation());
                Drag(host, 30, 150, 30, 150);
                Mouse(host, MouseMove, 200, 250);
                Mouse(host, RightDown, 200, 250);
                Mouse(host, RightUp, 200, 250);
                Assert.Same(page.Annotations, host.Document);
                Assert.Equal(AnnotationHost.HostModeType.Edit, host.HostMode);
                AnnotationItem line = host.Document.Items[0], text = host.Document.Items[1], box = host.Document.Items[2];
                Assert.Equal(new[] { new PointF(30, 150), new PointF(200, 250) }, ((LineAnnotation)line).Points.Points);
                Assert.Equal(new RectangleF(150, 30, 150, 60), text.Bounds);

                // A drag on the box's edge moves the box, one from its lower right resize box
                // resizes it; a click beside the line selects the line alone.
                Drag(host, 40, 20, 70, 40);
                Assert.Equal(new RectangleF(50, 40, 100, 60), box.Bounds);
                Drag(host, 150, 100, 170, 120);
                Assert.Equal(new RectangleF(50, 40, 120, 80), box.Bounds);
                Drag(host, 115, 202, 115, 202);
                Assert.Equal(new[] { line }, host.SelectedItems);

                // A double click opens the text's editor, whose text goes into the item; the
                // selected item deleted from the document loses its control.
                Drag(host, 200, 60, 200, 60);
                Mouse(host, LeftDoubleClick, 200, 60);
                Mouse(host, LeftUp, 200, 60);
                Assert.True(editor.Visible && editor.Focused);
                editor.Text = "hello";
                Assert.Equal("hello", ((TextAnnotation)text).Text.Text);
                host.Document.Items.Remove(host.SelectedItems.Single());
                Assert.Equal(2, host.Controls.OfType<AnnotationControl>().Count());

                // Zoomed 2x and scrolled by (100, 50), the box's top edge is at y 30 and a click
                // there selects it.
                view.Scale = new Scaling(2, 2);
                view.AutoScrollPosition = new Point(100, 50);
                Application.DoEvents();
                Assert.Equal(new RectangleF(0, 30, 240, 160), host.ControlOfItem(box).TransformedItem.Bounds);
                Drag(host, 100, 30, 100, 30);
                Assert.Equal(new[] { box }, host.SelectedItems);
            }
        }
        finally
        {
            PixPermTestGrant("", 0);
        }
    }

    static GridItem Child(GridItem parent, string label)
    {
        return parent.GridItems.Cast<GridItem>().Single(item => item.Label == label);
    }

    // A property grid on an item shows the names, categories and values the resources give
    // them, and edits go back through the converters the way the grid applies them: a typed text
    // through the property's converter, a structure's subproperty through the structure's
    // converter rebuilding it.
    [Fact]
    public void PropertyGridShowsLocalizedPropertiesAndSetsThemThroughConverters()
    {
        TextAnnotation text = new TextAnnotation();
        text.Bounds = new RectangleF(10, 20, 100, 50);
        using (Form form = new Form())
        {
            PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill };
            form.Controls.Add(grid);
            form.Show();
            grid.SelectedObject = text;
            Func<string, GridItem> category = name =>
            {
                GridItem root = grid.SelectedGridItem;
                while (root.Parent != null)
                    root = root.Parent;
                return Child(root, name);
            };

            Assert.Equal("BackColor", Child(category("Appearance"), "Back Color").PropertyDescriptor.Name);
            GridItem size = Child(category("Layout"), "Size");
            GridItem textItem = Child(category("Misc"), "Text");
            GridItem orientation = Child(textItem, "Orientation");

            TypeConverter converter = size.PropertyDescriptor.Converter;
            size.PropertyDescriptor.SetValue(text, converter.ConvertFromString("150, 60"));
            Assert.Equal(new RectangleF(10, 20, 150, 60), text.Bounds);
            Assert.Throws<NotSupportedException>(() => converter.ConvertFromString("-1, 10"));

            Hashtable values = new Hashtable();
            foreach (GridItem item in textItem.GridItems)
                values[item.PropertyDescriptor.Name] = item.Value;
            values["Orientation"] = orientation.PropertyDescriptor.Converter.ConvertFromString("Rotated 180 Mirrored");
            textItem.PropertyDescriptor.SetValue(text,
                textItem.PropertyDescriptor.Converter.CreateInstance((ITypeDescriptorContext)textItem, values));
            Assert.Equal(PixOrientation.Rotated180M, text.Text.Orientation);
            grid.Refresh();
            orientation = Child(Child(category("Misc"), "Text"), "Orientation");
            Assert.Equal("Rotated 180 Mirrored", orientation.PropertyDescriptor.Converter.ConvertToString(orientation.Value));

            // The font expands to its name, size and style, which take typed values.
            textItem = Child(category("Misc"), "Text");
            GridItem font = Child(textItem, "Font");
            Hashtable fontValues = new Hashtable();
            foreach (string[] typed in new[] { new[] { "Name", "Courier" }, new[] { "Size", "14" }, new[] { "Style", "Bold, Italic" } })
            {
                PropertyDescriptor sub = Child(font, typed[0]).PropertyDescriptor;
                fontValues[sub.Name] = sub.Converter.ConvertFromString(typed[1]);
            }
            values["FontInfo"] = font.PropertyDescriptor.Converter.CreateInstance((ITypeDescriptorContext)font, fontValues);
            textItem.PropertyDescriptor.SetValue(text,
                textItem.PropertyDescriptor.Converter.CreateInstance((ITypeDescriptorContext)textItem, values));
            Assert.Equal(new object[] { "Courier", 14f, FontStyle.Bold | FontStyle.Italic },
                new object[] { text.Text.FontInfo.Name, text.Text.FontInfo.Size, text.Text.FontInfo.Style });
        }
    }

    [Fact]
    public void LicenceCheckRefusesAndCopyIsDenied()
    {
        Assert.Equal(0, PixRegister.CheckRegister("PIXANNOT") & KeyRegisterValues.KeyValidated);
        Assert.Throws<SecurityException>(() => new AnnotationDocument(NewDocument()));
    }
}
