/*
 * Builds the cooperating parts behind a ThumbnailView and wires their events together.
 * ControlBuilder creates a tree engine, scroll manager, thumbnail cache and generator, two
 * visual-settings objects, an insertion mark and a draw engine, all around one control.
 * ControlBinder.Link then attaches each part's handlers to the events of the parts it listens to.
 * Unlink removes the same handlers in reverse order and detaches the tree engine's document, and
 * ControlBuilder.Dispose releases the parts it owns.
 */
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.PixDoc;

namespace ZaldeRix.WinControls
{
    internal static class ControlBinder
    {
        /// <summary>
        /// Expects a fully constructed builder. Each private overload is chosen by the static types
        /// of the arguments, so TreeEngine is linked once to the draw engine's handlers and once,
        /// through a different overload, to the control's.
        /// </summary>
        public static void Link(ControlBuilder builder)
        {
            Link(builder.ScrollManager, builder.DrawEngine);
            // Both settings objects go through the one overload that takes NodeVisualSettings. If
            // the draw engine did not implement INodeVisualSettingsSubscriber, the as cast would
            // give null and creating the handler delegate would throw NullReferenceException.
            Link(builder.ThumbnailSettings, builder.DrawEngine as INodeVisualSettingsSubscriber);
            Link(builder.ContainerSettings, builder.DrawEngine as INodeVisualSettingsSubscriber);

            Link(builder.TreeEngine, builder.DrawEngine);
            Link(builder.DrawEngine, builder.Control as IDrawEngineSubscriber);

            // NodeAdded and NodeRemoved were already subscribed for the draw engine above, so each
            // of these two events reaches both the draw engine and the control.
            Link(builder.TreeEngine, builder.Control);
            Link(builder.ThumbnailsGenerator, builder.Control);
            // The generator feeds two listeners: ThumbnailRequest goes to the control and
            // ThumbnailUpdateRequest goes to the cache.
            Link(builder.ThumbnailsGenerator, builder.ThumbnailsCache);
        }
        /// <summary>
        /// Mirrors Link step by step in reverse order. Removing a handler that was never added
        /// leaves the event unchanged.
        /// </summary>
        public static void Unlink(ControlBuilder builder)
        {
            Unlink(builder.ThumbnailsGenerator, builder.ThumbnailsCache);
            Unlink(builder.ThumbnailsGenerator, builder.Control);

            Unlink(builder.TreeEngine, builder.Control);
            Unlink(builder.DrawEngine, builder.Control as IDrawEngineSubscriber);
            Unlink(builder.TreeEngine, builder.DrawEngine);

            Unlink(builder.ContainerSettings, builder.DrawEngine as INodeVisualSettingsSubscriber);
            Unlink(builder.ThumbnailSettings, builder.DrawEngine as INodeVisualSettingsSubscriber);
            Unlink(builder.ScrollManager, builder.DrawEngine);
            
            // Runs only after every handler is removed, so any event the tree engine raises while
            // detaching no longer reaches the draw engine or the control.
            builder.TreeEngine.DetachDocument();
        }

        private static void Link(TreeEngine source, DrawEngine drawEngine)
        {
            // Assigning to an interface-typed local binds the handlers to the ITreeModelSubscriber
            // members, which works even when the draw engine implements them explicitly.
            ITreeModelSubscriber subscriber = drawEngine;
            source.NodeVisibleChanged += subscriber.NodeVisibilityChanged;
            source.NodeAdded += subscriber.NodeAdded;
            source.NodeRemoving += subscriber.NodeRemoving;
            source.NodeRemoved += subscriber.NodeRemoved;
            source.LevelVisibleChanged += subscriber.LevelVisibilityChanged;
            source.NodeExpanded += subscriber.NodeExpanded;
            source.RootNodeChanged += subscriber.RootNodeChanged;
        }
        private static void Unlink(TreeEngine source, DrawEngine drawEngine)
        {
            ITreeModelSubscriber subscriber = drawEngine;
            // Handlers come off in the reverse order of the matching Link; a -= only drops a
            // delegate with the same target and method.
            source.RootNodeChanged -= subscriber.RootNodeChanged;
            source.NodeExpanded -= subscriber.NodeExpanded;
            source.LevelVisibleChanged -= subscriber.LevelVisibilityChanged;
            source.NodeRemoved -= subscriber.NodeRemoved;
            source.NodeRemoving -= subscriber.NodeRemoving;
            source.NodeAdded -= subscriber.NodeAdded;
            source.NodeVisibleChanged -= subscriber.NodeVisibilityChanged;
        }

        /// <summary>
        /// The draw engine is passed here as IScrollManagerSubscriber by implicit conversion, so it
        /// must implement that interface for Link to compile.
        /// </summary>
        private static void Link(ScrollManager source, IScrollManagerSubscriber subscriber)
        {
            source.Scroll += subscriber.Scroll;
            source.VisibilityChanged += subscriber.VisibilityChanged;
            source.EmptySpaceRequest += subscriber.EmptySpaceRequest;
        }
        private static void Unlink(ScrollManager source, IScrollManagerSubscriber subscriber)
        {
            source.EmptySpaceRequest -= subscriber.EmptySpaceRequest;
            source.VisibilityChanged -= subscriber.VisibilityChanged;
            source.Scroll -= subscriber.Scroll;
        }

        private static void Link(NodeVisualSettings source, INodeVisualSettingsSubscriber subscriber)
        {
            source.RefreshNeeded += subscriber.RefreshNeeded;
            source.PlaceSizeChanged += subscriber.PlaceSizeChanged;
        }
        private static void Unlink(NodeVisualSettings source, INodeVisualSettingsSubscriber subscriber)
        {
            source.PlaceSizeChanged -= subscriber.PlaceSizeChanged;
            source.RefreshNeeded -= subscriber.RefreshNeeded;
        }
        
        private static void Link(ThumbnailsGenerator source, ThumbnailsCache cache)
        {
            // Goes through the interface for the same reason as the tree overloads, so an explicit
            // implementation on the cache is still reached.
            IThumbnailsGeneratorSubscriber subscriber = cache;
            source.ThumbnailUpdateRequest += subscriber.ThumbnailUpdateRequest;
        }        
        private static void Unlink(ThumbnailsGenerator source, ThumbnailsCache cache)
        {
            IThumbnailsGeneratorSubscriber subscriber = cache;
            source.ThumbnailUpdateRequest -= subscriber.ThumbnailUpdateRequest;
        }

        private static void Link(TreeEngine source, ThumbnailView control)
        {
            ITreeModelSubscriber subscriber = control;
            // Unlike the draw engine, the control also gets the pre-change events NodeAdding,
            // NodeSelecting and CurrentNodeChanging, plus selection and current-node changes.
            source.NodeAdding += subscriber.NodeAdding;
            source.NodeAdded += subscriber.NodeAdded;
            source.NodeRemoved += subscriber.NodeRemoved;
            source.NodeSelecting += subscriber.NodeSelecting;
            source.NodeSelected += subscriber.NodeSelected;
            source.CurrentNodeChanging += subscriber.CurrentNodeChanging;
            source.CurrentNodeChanged += subscriber.CurrentNodeChanged;
        }
        private static void Unlink(TreeEngine source, ThumbnailView control)
        {
            ITreeModelSubscriber subscriber = control;
            source.CurrentNodeChanged -= subscriber.CurrentNodeChanged;
            source.CurrentNodeChanging -= subscriber.CurrentNodeChanging;
            source.NodeSelected -= subscriber.NodeSelected;
            source.NodeSelecting -= subscriber.NodeSelecting;
            source.NodeRemoved -= subscriber.NodeRemoved;
            source.NodeAdded -= subscriber.NodeAdded;
            source.NodeAdding -= subscriber.NodeAdding;
        }

        private static void Link(ThumbnailsGenerator source, ThumbnailView control)
        {
            IThumbnailsGeneratorSubscriber subscriber = control;
            source.ThumbnailRequest += subscriber.ThumbnailRequest;
        }
        private static void Unlink(ThumbnailsGenerator source, ThumbnailView control)
        {
            IThumbnailsGeneratorSubscriber subscriber = control;
            source.ThumbnailRequest -= subscriber.ThumbnailRequest;
        }

        private static void Link(DrawEngine source, IDrawEngineSubscriber subscriber)
        {
            // This is the only draw engine event routed anywhere, and it goes to the control; a
            // null result from the as cast in Link would make this line throw.
            source.ThumbnailDrawing += subscriber.ThumbnailDrawing;
        }
        private static void Unlink(DrawEngine source, IDrawEngineSubscriber subscriber)
        {
            source.ThumbnailDrawing -= subscriber.ThumbnailDrawing;
        }
    }

    /// <summary>
    /// Owns one instance of each part for a single control and exposes them through read-only
    /// properties that ControlBinder reads.
    /// </summary>
    internal class ControlBuilder
      : System.IDisposable
    {
        private readonly ThumbnailView m_Control;
        private readonly TreeEngine m_TreeEngine;
        private readonly DrawEngine m_DrawEngine;

        private readonly ThumbnailsCache m_ThumbnailsCache;
        private readonly ThumbnailsGenerator m_ThumbnailsGenerator;

        private readonly ThumbnailVisualSettings m_ThumbnailSettings;
        private readonly ContainerVisualSettings m_ContainerSettings;

        private readonly ThumbnailViewInsertionMark m_InsertionMark;
        
        private readonly ScrollManager m_ScrollManager;

        public ControlBuilder(ThumbnailView control)
        {
            m_Control = control;
            m_TreeEngine = new TreeEngine(m_Control);
            m_ScrollManager = new ScrollManager(m_Control);

            m_ThumbnailsCache = new ThumbnailsCache();
            m_ThumbnailsGenerator = new ThumbnailsGenerator(m_Control);
            
            m_ThumbnailSettings = new ThumbnailVisualSettings(m_Control);
            m_ContainerSettings = new ContainerVisualSettings(m_Control);

            m_InsertionMark = new ThumbnailViewInsertionMark(m_Control);
            // Created last and handed the builder itself, so every other field is already assigned
            // when the draw engine's constructor receives it.
            m_DrawEngine = new DrawEngine(this);
        }
        /// <summary>
        /// Disposes the generator, the draw engine, the cache and both settings objects in that
        /// order. The tree engine only has its root document node cleared, and the scroll manager
        /// and insertion mark are left as they are.
        /// </summary>
        public void Dispose()
        {
            m_ThumbnailsGenerator.Dispose();
            m_DrawEngine.Dispose();
            m_ThumbnailsCache.Dispose();
            m_ThumbnailSettings.Dispose();
            m_ContainerSettings.Dispose();
            
            m_TreeEngine.RootDocumentNode = null;
        }

        public virtual ThumbnailView Control { get { return m_Control; } }

        public virtual TreeEngine TreeEngine { get { return m_TreeEngine; } }
        public virtual DrawEngine DrawEngine { get { return m_DrawEngine; } }

        public virtual ThumbnailViewInsertionMark InsertionMark { get { return m_InsertionMark; } }

        public virtual ContainerVisualSettings ContainerSettings { get { return m_ContainerSettings; } }
        public virtual ThumbnailVisualSettings ThumbnailSettings { get { return m_ThumbnailSettings; } }
        
        public virtual ThumbnailsGenerator ThumbnailsGenerator { get { return m_ThumbnailsGenerator; } }
        public virtual ThumbnailsCache ThumbnailsCache { get { return m_ThumbnailsCache; } }

        public ScrollManager ScrollManager { get { return m_ScrollManager; } }
    }
}
