/*
 * Public wrapper around the PixSelectScanner form, which has no access modifier and so stays
 * internal. Each constructor creates the form at once, which already scans for scanners and shows
 * the progress form. ShowDialog and both properties forward to that single instance, so ScanDriver
 * is meaningful only after a dialog closed with OK.
 */
using System.Windows.Forms;
using ZaldeRix.PixScan;
using ZaldeRix.PixCore;
using Microsoft.Win32;



namespace ZaldeRix.Dialogs
{
    public class PixSelectScannerDialog
    {
        private readonly PixSelectScanner selectScanner;

        public PixSelectScannerDialog()
        {
            selectScanner = new PixSelectScanner();
        }

        public PixSelectScannerDialog(string scannerName)
        {
            selectScanner = new PixSelectScanner(scannerName);
        }

        public PixSelectScannerDialog(string scannerName, bool connectedStatus)
        {
            selectScanner = new PixSelectScanner(scannerName, connectedStatus);
        }

        public PixSelectScannerDialog(string scannerName, bool connectedStatus, string[] prohibitedScanners, string[] licensedScanners)
        {
            selectScanner = new PixSelectScanner(scannerName, connectedStatus, prohibitedScanners, licensedScanners);
        }

        public DialogResult ShowDialog()
        {
            return selectScanner.ShowDialog();
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            return selectScanner.ShowDialog(owner);
        }

        public ScanDriver ScanDriver
        {
            get
            {
                return selectScanner.ScanDriver;
            }
        }

        public bool ShowOnlyConnectedScanners
        {
            get
            {
                return selectScanner.ShowOnlyConnectedScanners;
            }
            set
            {
                // Changing the value rebuilds the list and subscribes to or unsubscribes from plug
                // events; setting the current value does nothing.
                selectScanner.ShowOnlyConnectedScanners = value;
            }
        }
    }
}
