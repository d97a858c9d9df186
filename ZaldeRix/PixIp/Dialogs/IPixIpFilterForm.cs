/*
 * Contract for a filter form: it gets and sets the filter, the image and an expanded flag, and the
 * image path can only be set.
 */
using System.Windows.Forms;

namespace ZaldeRix.PixIp.Dialogs {
    public interface IPixIpFilterForm {
        PixIpFilter FilterObject { get; set; }
        PixImage Image { get; set; }
        string ImagePath { set; }
        bool Expanded { get; set; }
    }
}
