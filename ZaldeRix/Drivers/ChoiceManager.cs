/*
 * Reads a driver's choice tree through the native choice API and turns native nodes into managed
 * choice items, with a per-tag cache of built choices. The static constructor sets the three flag
 * masks before any instance exists. AddChoiceItem then uses the branch mask to choose how a node
 * becomes an item.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Schema;
using ZaldeRix.PixCore;
using System.Runtime.InteropServices;
using System.Security;

namespace ZaldeRix.Drivers {
    partial class ChoiceManager {
        static Int32 PIXCHOICEFLAG_BRANCH;
        static Int32 PIXCHOICEFLAG_RANGE;
        static Int32 PIXCHOICEFLAG_LIST;

        /// <summary>
        /// Each getter reads one field of a choice for a driver, tag and index. It writes the value
        /// through a pointer and returns an Int32 status. Text takes two calls: one reports a
        /// length, the other fills a caller-supplied buffer.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        class NativeMethods {                     // async. wrapper DLL driven by native device driver
            [DllImport("pixdfltz.dll", EntryPoint = "PixDrvDhChoiceList")]
            public unsafe static extern void** PixGetChoiceList(IntPtr drv);

            [DllImport("pixdfltz.dll", EntryPoint = "PixDrvDnChoiceSize")]
            public static extern unsafe Int16* PixGetChoiceSize(IntPtr drv);

            [DllImport("pixdfltz.dll")]
            public static extern unsafe Int32 PixChoiceGetLong(PixDriverHandle drv, Int32 tag, Int32 index, Int32* val);

            [DllImport("pixdfltz.dll")]
            public static extern unsafe Int32 PixChoiceGetAsciiLen(PixDriverHandle drv, Int32 tagId, Int32 index, Int32* length);

            [DllImport("pixdfltz.dll")]
            public static extern Int32 PixChoiceGetAscii(PixDriverHandle drv, Int32 tagId, Int32 index, IntPtr str);

            [DllImport("pixdfltz.dll")]
            public static extern unsafe Int32 PixChoiceGetRational(PixDriverHandle drv, Int32 tagId, Int32 index, RAT* pRat);

            [DllImport("pixdfltz.dll")]
            public static extern unsafe Int32 PixChoiceGetFlags(PixDriverHandle drv, Int32 tagId, Int32* value);
        }
        
        static ChoiceManager() {
            PIXCHOICEFLAG_LIST = 0x00040000;
            PIXCHOICEFLAG_RANGE = 0x00020000;
            PIXCHOICEFLAG_BRANCH = 0x00010000;
        }
        #region members

        private PixDriverHandle m_Driver; // proxy driver that claimed the choice openning  
        /// <summary>
        /// Starts empty in the constructor and is keyed by TagId, so each tag has at most one
        /// cached choice.
        /// </summary>
        private Dictionary<TagId, IChoice> m_Choices; // holds all known choices (cached)
        #endregion

        #region construction and destruction

        public ChoiceManager(PixDriverHandle drv) {
            m_Driver = drv;
            m_Choices = new Dictionary<TagId, IChoice>();
        }
        #endregion

        #region interface

        /// <summary>
        /// Only the branch bit decides the path. Flags 0x00050000 contain 0x00010000 and go to
        /// AddBranchChoiceItem, while a node with just the range bit 0x00020000 goes to
        /// AddListChoiceItem like a plain list node.
        /// </summary>
        private unsafe void AddChoiceItem(TagId* tagId, List<IChoiceItem> items, PixChoiceNode* choiceNode) {
            if ((choiceNode->flags & PIXCHOICEFLAG_BRANCH) != 0)
                AddBranchChoiceItem(tagId, items, choiceNode);
            else
                AddListChoiceItem(tagId, items, choiceNode);
        }
        #endregion
    }
}
