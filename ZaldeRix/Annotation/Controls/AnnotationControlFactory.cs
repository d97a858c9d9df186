using System;
using System.Reflection;

namespace ZaldeRix.Annotation.Controls
{
    /// <summary>
    /// Names the control type that shows an annotation item type on an
    /// <see cref="AnnotationHost"/>. The type needs a constructor taking the item.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    internal sealed class AnnotationControlAttribute : Attribute
    {
        private Type m_ControlType;

        public AnnotationControlAttribute(Type controlType)
        {
            m_ControlType = controlType;
        }

        public Type ControlType
        {
            get { return m_ControlType; }
        }
    }

    /// <summary>
    /// Creates the control of an item from the <see cref="AnnotationControlAttribute"/> of its
    /// type.
    /// </summary>
    internal static class AnnotationControlFactory
    {
        /// <exception cref="ArgumentException">The item type names no control.</exception>
        public static AnnotationControl GetControl(AnnotationItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            AnnotationControlAttribute attribute = (AnnotationControlAttribute)Attribute.GetCustomAttribute(
                item.GetType(), typeof(AnnotationControlAttribute), true);
            if (attribute == null)
                throw new ArgumentException(AnnStrings.InvalidArgumentItem, "item");

            return (AnnotationControl)Activator.CreateInstance(attribute.ControlType,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { item }, null);
        }
    }
}
