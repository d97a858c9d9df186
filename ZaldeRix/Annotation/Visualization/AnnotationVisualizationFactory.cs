using System;
using System.Reflection;
using ZaldeRix.Annotation.Controls;

namespace ZaldeRix.Annotation.Visualization
{
    /// <summary>
    /// Names the visualizer type that draws and edits an annotation item type. The type derives
    /// from <see cref="AnnotationVisualizer"/> and has a constructor taking the
    /// <see cref="AnnotationControl"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    internal sealed class AnnotationVisualizerAttribute : Attribute
    {
        private Type m_VisualizerType;

        public AnnotationVisualizerAttribute(Type visualizerType)
        {
            m_VisualizerType = visualizerType;
        }

        public Type VisualizerType
        {
            get { return m_VisualizerType; }
        }
    }

    /// <summary>
    /// Creates the visualizer of an item from the <see cref="AnnotationVisualizerAttribute"/> of
    /// its type.
    /// </summary>
    internal static class AnnotationVisualizationFactory
    {
        /// <exception cref="ArgumentException">The item type names no visualizer.</exception>
        public static AnnotationVisualizer GetVisualizer(AnnotationItem item, AnnotationControl control)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            AnnotationVisualizerAttribute attribute = (AnnotationVisualizerAttribute)Attribute.GetCustomAttribute(
                item.GetType(), typeof(AnnotationVisualizerAttribute), true);
            if (attribute == null)
                throw new ArgumentException(AnnStrings.InvalidArgumentItem, "item");

            return (AnnotationVisualizer)Activator.CreateInstance(attribute.VisualizerType,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { control }, null);
        }
    }
}
