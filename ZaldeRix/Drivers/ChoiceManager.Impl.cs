using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers {
    partial class ChoiceManager {
        /// <summary>
        /// Native tag types of choice values other than long.
        /// </summary>
        private const int AsciiType = 2;
        private const int RationalType = 5;

        /// <summary>
        /// Returns the whole choice configuration of the tag: an item for each list or range node
        /// of the tag in the driver's choice table, with the conditions of the branches above it.
        /// </summary>
        public unsafe IChoice GetTagChoiceConfiguration(TagId tagID) {
            IChoice choice;
            if (m_Choices.TryGetValue(tagID, out choice))
                return choice;

            ChoiceCollection collection = new ChoiceCollection(false);
            List<IChoiceItem> items = new List<IChoiceItem>();
            void** list = NativeMethods.PixGetChoiceList(m_Driver.DangerousGetHandle());
            Int16* sizes = NativeMethods.PixGetChoiceSize(m_Driver.DangerousGetHandle());
            TagId tagId = tagID;
            for (int i = 0; list != null && list[i] != null; i++) {
                PixChoiceNode* nodes = (PixChoiceNode*)list[i];
                for (int k = 0; k < sizes[i]; k++)
                    AddChoiceItem(&tagId, items, &nodes[k]);
            }
            foreach (IChoiceItem item in items)
                collection.Choices.Add(item);

            m_Choices[tagID] = collection;
            return collection;
        }

        /// <summary>
        /// Returns the values the tag allows in the driver's current configuration, or null when
        /// the tag has no choice. The low 16 bits of the choice flags count the values of a list.
        /// </summary>
        public unsafe IChoiceItem GetTagChoice(TagId tagID) {
            int tag = (int)tagID;
            int flags;
            if (NativeMethods.PixChoiceGetFlags(m_Driver, tag, &flags) < 0)
                return null;

            int type = PixDflt.PixTagGetType(m_Driver, tag);
            new RetVal(m_Driver, type);
            bool range = (flags & PIXCHOICEFLAG_RANGE) != 0;
            int count = range ? 3 : (flags & 0xFFFF);
            List<object> values = new List<object>(count);
            for (int index = 0; index < count; index++) {
                if (type == AsciiType) {
                    int length;
                    new RetVal(m_Driver, NativeMethods.PixChoiceGetAsciiLen(m_Driver, tag, index, &length));
                    IntPtr buffer = Marshal.AllocHGlobal(length + 1);
                    try {
                        Marshal.WriteByte(buffer, length, 0);
                        new RetVal(m_Driver, NativeMethods.PixChoiceGetAscii(m_Driver, tag, index, buffer));
                        values.Add(Marshal.PtrToStringAnsi(buffer));
                    } finally {
                        Marshal.FreeHGlobal(buffer);
                    }
                } else if (type == RationalType) {
                    RAT value;
                    new RetVal(m_Driver, NativeMethods.PixChoiceGetRational(m_Driver, tag, index, &value));
                    values.Add(new Rational(value.numerator, value.denominator));
                } else {
                    int value;
                    new RetVal(m_Driver, NativeMethods.PixChoiceGetLong(m_Driver, tag, index, &value));
                    values.Add(value);
                }
            }
            return CreateChoiceItem(type, range, values);
        }

        /// <summary>
        /// Adds the items below a branch node, each with the branch's condition: the condition tag
        /// must have the node's value.
        /// </summary>
        private unsafe void AddBranchChoiceItem(TagId* tagId, List<IChoiceItem> items, PixChoiceNode* choiceNode) {
            List<IChoiceItem> branchItems = new List<IChoiceItem>();
            for (int k = 0; k < choiceNode->count; k++)
                AddChoiceItem(tagId, branchItems, &choiceNode->children[k]);

            ITag condition = new TagInt((TagId)choiceNode->tag, *(int*)choiceNode->values);
            foreach (IChoiceItem item in branchItems) {
                item.Conditions.Add(new ChoiceCondition(condition));
                items.Add(item);
            }
        }

        /// <summary>
        /// Adds the list or range a node holds, if it is one of the tag's.
        /// </summary>
        private unsafe void AddListChoiceItem(TagId* tagId, List<IChoiceItem> items, PixChoiceNode* choiceNode) {
            if (choiceNode->tag != (int)*tagId)
                return;

            bool range = (choiceNode->flags & PIXCHOICEFLAG_RANGE) != 0;
            List<object> values = new List<object>(choiceNode->count);
            for (int i = 0; i < choiceNode->count; i++) {
                if (choiceNode->type == AsciiType)
                    values.Add(new string(((sbyte**)choiceNode->values)[i]));
                else if (choiceNode->type == RationalType)
                    values.Add(new Rational(((RAT*)choiceNode->values)[i].numerator, ((RAT*)choiceNode->values)[i].denominator));
                else
                    values.Add(((int*)choiceNode->values)[i]);
            }
            items.Add(CreateChoiceItem(choiceNode->type, range, values));
        }

        /// <summary>
        /// A range holds first, last and step in that order.
        /// </summary>
        private static IChoiceItem CreateChoiceItem(int type, bool range, List<object> values) {
            if (type == AsciiType)
                return new ChoiceItem<string> { Values = values.Cast<string>().ToList() };
            if (type == RationalType) {
                if (range)
                    return new RationalRangeChoiceItem((Rational)values[0], (Rational)values[1], (Rational)values[2]);
                return new ChoiceItem<Rational> { Values = values.Cast<Rational>().ToList() };
            }
            if (range)
                return new IntRangeChoiceItem((int)values[0], (int)values[1], (int)values[2]);
            return new ChoiceItem<int> { Values = values.Cast<int>().ToList() };
        }
    }
}
