#region Using directives

using System;

#endregion

namespace ZaldeRix.Annotation
{
    /// <summary>
    /// Indicates how resizing operations should be transformed.
    /// </summary>
    [Flags]
    public enum TransformOptions
    {
        /// <summary>No transformation should occur.</summary>
        None = 0,
        /// <summary>Transformation should ensure the item keeps its orientation.</summary>
        FixedItemOrientation = 1,
        /// <summary>Transformation should ensure the item keeps its scaling.</summary>
        FixedItemScaling = 2,
        /// <summary>Transformation should ensure the item keeps its scaling and orientation.</summary>
        FixedItemScaleAndOrientation = FixedItemOrientation | FixedItemScaling,
    }

    /// <summary>
    /// Specifies how the string block will be stored in the storage file.
    /// </summary>
    public enum AnnotationStorageFormat
    {
        /// <summary>String data is not stored in block-format.</summary>
        None,
        /// <summary>The block is saved as a pixel stream where each pixel represents a certain character.</summary>
        Pixel,
        /// <summary>The block is saved as a Wang stream, optimized for graphical reproduction.</summary>
        Wang,
        /// <summary>The block of the classic TIFF annotation tag: a pixel stream.</summary>
        Custom = Pixel,
        /// <summary>The block of the custom TIFF annotation tag, as CommonAnnotationStorage saves it: a Wang stream.</summary>
        Bintags = Wang,
        /// <summary>The block CommonAnnotationStorage saves outside a TIFF file: a Wang stream.</summary>
        Internal = Wang,
    }

    /// <summary>
    /// Specifies the formatter used to encode block-annotation data, if stored in block text format.
    /// </summary>
    public enum AnnotationFormatterType
    {
        /// <summary>Wang formatter.</summary>
        WangFormatter,
        /// <summary>Belsania formatter.</summary>
        BelsaniaFormatter
    }
}
