#region Using directives


#endregion

namespace ZaldeRix.Annotation
{
    /// <summary>
    /// Allows an application to approve or refuse changes made to annotation documents and items.
    /// </summary>
    public interface ISecurityHandler
    {
        /// <summary>Called when an item is about to be added to a document.</summary>
        bool OnAddItem(AnnotationDocument document, AnnotationItem item);

        /// <summary>Called when an item is about to be removed from a document.</summary>
        bool OnRemoveItem(AnnotationDocument document, AnnotationItem item);

        /// <summary>Called when a property of a document is about to be set.</summary>
        bool OnSetDocumentProperty(AnnotationDocument document, string method, object newValue);

        /// <summary>Called when a property of an item is about to be set.</summary>
        bool OnSetItemProperty(AnnotationDocument document, AnnotationItem item, string method, object newValue);
    }
}
