using System;
using System.IO;
using System.Windows.Forms;
using ZaldeRix;
using ZaldeRix.Dialogs;
using ZaldeRix.PixCore;
using ZaldeRix.PixDoc;
using ZaldeRix.PixImaging;
using ZaldeRix.PixIp.Dialogs;
using ZaldeRix.PixScan;
using ZaldeRix.WinControls;

namespace Example
{
    /// <summary>
    /// A host of the SDK: the files named on the command line go into a PixDocument, shown in a
    /// ThumbnailView beside a PixView of the current page.
    /// </summary>
    public class MainForm : Form
    {
        private readonly PixDocument m_Document = new PixDocument();
        private readonly ThumbnailView m_Thumbnails = new ThumbnailView();
        private readonly PixView m_View = new PixView();
        private ScanDriver m_Scanner;

        public MainForm(string[] files)
        {
            Text = "ZaldeRix example";
            Width = 900;
            Height = 650;

            m_Thumbnails.Dock = DockStyle.Left;
            m_Thumbnails.Width = 180;
            m_Thumbnails.Document = m_Document;
            m_Thumbnails.CursorPositionChanged += (sender, e) => ShowCurrentPage();
            m_View.Dock = DockStyle.Fill;
            m_View.ScaleMode = PixScaleMode.FitPage;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open...", null, (sender, e) => Open());
            file.DropDownItems.Add("Save &as...", null, (sender, e) => SaveAs());
            file.DropDownItems.Add("Print pre&view", null, (sender, e) => m_View.PrintPreview());
            file.DropDownItems.Add("E&xit", null, (sender, e) => Close());
            ToolStripMenuItem view = new ToolStripMenuItem("&View");
            view.DropDownItems.Add("&Pan window", null, (sender, e) => new PixPanWindow(m_View).Show(this));
            view.DropDownItems.Add("Edit &filters...", null, (sender, e) => EditFilters());
            view.DropDownItems.Add("&Annotation mode", null, (sender, e) =>
                m_View.AnnotationMode = m_View.AnnotationMode == AnnotationMode.Edit ? AnnotationMode.None : AnnotationMode.Edit);
            ToolStripMenuItem scan = new ToolStripMenuItem("&Scan");
            scan.DropDownItems.Add("Select &scanner...", null, (sender, e) => SelectScanner());
            scan.DropDownItems.Add("Scan into the &document", null, (sender, e) => Scan());
            menu.Items.Add(file);
            menu.Items.Add(view);
            menu.Items.Add(scan);

            Controls.Add(m_View);
            Controls.Add(m_Thumbnails);
            Controls.Add(menu);
            MainMenuStrip = menu;

            foreach (string name in files)
            {
                Add(name);
            }
            ShowCurrentPage();
        }

        private void Add(string fileName)
        {
            int count = PixImageStorage.GetImagesCount(fileName);
            for (int page = 0; page < count; page++)
            {
                m_Document.Add(new PixImage(fileName, page));
            }
        }

        private PixImage CurrentImage
        {
            get
            {
                PixThumbnailNode node = m_Thumbnails.CurrentNode;
                PixImageNode imageNode = (node == null ? null : node.DocNode) as PixImageNode;
                if (imageNode != null)
                {
                    return imageNode.Image;
                }
                foreach (PixImageNode first in m_Document.Images)
                {
                    return first.Image;
                }
                return null;
            }
        }

        private void ShowCurrentPage()
        {
            m_View.Image = CurrentImage;
        }

        private void EditFilters()
        {
            PixImage image = CurrentImage;
            if (image == null)
            {
                return;
            }
            using (PixIpConfigForm form = new PixIpConfigForm(image, PreviewState.ShowFiltersStackPreview, 0))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    m_View.Image = form.FilterProcessor.Run(image).Image ?? image;
                }
            }
        }

        private void SelectScanner()
        {
            PixSelectScannerDialog dialog = new PixSelectScannerDialog();
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                m_Scanner = dialog.ScanDriver;
            }
        }

        private void Scan()
        {
            if (m_Scanner == null)
            {
                SelectScanner();
            }
            if (m_Scanner == null)
            {
                return;
            }
            using (ToPixImageDriver target = new ToPixImageDriver())
            using (PipeProcess process = new PipeProcess(m_Scanner, target))
            {
                try
                {
                    for (;;)
                    {
                        m_Document.Add(process.Run());
                    }
                }
                catch (PixFeederEmptyException)
                {
                }
            }
            ShowCurrentPage();
        }

        private void Open()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Add(dialog.FileName);
                    ShowCurrentPage();
                }
            }
        }

        private void SaveAs()
        {
            PixSaveDialog dialog = new PixSaveDialog(this);
            if (dialog.Show() != DialogResult.OK)
            {
                return;
            }
            File.Delete(dialog.FileName);
            using (PixImageStorage storage = PixImageStorage.Create(dialog.FileName, dialog.FileType))
            {
                foreach (PixImageNode node in m_Document.Images)
                {
                    storage.Append(node.Image, new PixCompressionSettings(dialog.ColorFormat, dialog.Compression));
                }
            }
        }

        private static void Report(Exception error)
        {
            Console.Error.WriteLine(error);
            MessageBox.Show(error.Message, "ZaldeRix example", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // The scanner drivers keep their settings in this folder.
            DriversManager.BelsaniaDir = Path.GetTempPath();
            Application.ThreadException += (sender, e) => Report(e.Exception);
            Application.Run(new MainForm(args));
        }
    }
}
