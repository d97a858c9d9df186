/*
 * Provides an abstract input handler for the thumbnail view and a manager typed to that view; a
 * handler keeps the view it was subscribed to until it is unsubscribed.
 */
using System.Windows.Forms;

namespace ZaldeRix.WinControls
{
   public class ThumbnailViewInputHandlersManager : ViewInputHandlerManager<ThumbnailView, ThumbnailViewInputHandler>
   {
      public ThumbnailViewInputHandlersManager(ThumbnailView view) : base(view)
      {
      }
   }
   public abstract class ThumbnailViewInputHandler : IViewInputHandler<ThumbnailView>
   {
      private ThumbnailView m_AssociatedView;
      public ThumbnailView AssociatedView
      {
         get { return m_AssociatedView; }
      }
      /// <summary>
      /// Overrides should call this base method, or AssociatedView stays null.
      /// </summary>
      public virtual void Subscribe(ThumbnailView view)
      {
         m_AssociatedView = view;
      }
      /// <summary>
      /// After this call, AssociatedView returns null.
      /// </summary>
      public virtual void Unsubscribe()
      {
         m_AssociatedView = null;
      }
   }
}
