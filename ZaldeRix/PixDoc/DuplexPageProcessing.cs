using System;
using System.Collections.ObjectModel;

using ZaldeRix.PixCore;
using ZaldeRix.PixScan;



namespace ZaldeRix.PixDoc
{
   /// <summary>
   /// The class for "duplex" creating PixNodes including tracing each images and creation, pages and sides creation.
   /// </summary>
   [Serializable]
   class DuplexPageProcessing : PageProcessing
   {
      /// <summary>
      /// Side ID of the last counted side. A back side that follows another back side counts as a
      /// new page.
      /// </summary>
      private PixPageSide m_PreviousPageSide;
      private Page m_CurrentPage = new Page();

      public DuplexPageProcessing(PixDocument rootDoc, BatchCounters initialCounters)
         : base(rootDoc, initialCounters)
      {
      }

      /// <summary>
      /// A front side always starts a new Page. A back side of a discarded page or of a discarded
      /// back side returns null and leaves the counters unchanged.
      /// </summary>
      protected override ReadOnlyCollection<PixNode> Add(PageSide side)
      {
         if (side.SideID == PixPageSide.Side1)
         {
            m_CurrentPage = new Page();
            IncreaseCounters(side);

            var pixNodes = new System.Collections.Generic.List<PixNode>();

            foreach (PixImage img in side.Streams)
            {
               PixNode newNode = CreateNewImageNode(img);
               pixNodes.Add(CurrentDocument.Add(newNode));
               m_CurrentPage.FrontSide.AddNode(newNode);
            }

            return pixNodes.AsReadOnly();
         }
         else if (m_CurrentPage.PageDiscarded || m_CurrentPage.BackSide.SideDiscarded)
         {
            return null;
         }
         else
         {
            IncreaseCounters(side);

            var pixNodes = new System.Collections.Generic.List<PixNode>();

            foreach (PixImage img in side.Streams)
            {
               PixNode newNode = CreateNewImageNode(img);
               pixNodes.Add(CurrentDocument.Add(newNode));
               m_CurrentPage.BackSide.AddNode(newNode);
            }

            return pixNodes.AsReadOnly();
         }
      }

      private void IncreaseCounters(PageSide side)
      {
         if (side.SideID == PixPageSide.Side1)
         {
            Counters.PageCount++;
         }
         // Increase page counter for a back side if the front side was discarded
         // or the previous side has the same side index
         else if (m_CurrentPage.FrontSide.SideDiscarded || side.SideID == m_PreviousPageSide)
         {
            Counters.PageCount++;
         }

         Counters.SideCount++;

         m_PreviousPageSide = side.SideID;
      }
      
      private PixNode CreateNewImageNode(PixImage image)
      {
         var eventArgs = new RequestNameEventArgs(image, Counters);
         OnRequestImageName(eventArgs);

         return new PixImageNode(image) { Name = eventArgs.Name };
      }

      /// <summary>
      /// A discarded front side opens a new Page with that side marked. The back side then still
      /// counts as a page in IncreaseCounters.
      /// </summary>
      public override void DiscardSide(PageSide side)
      {
         // 'Discard page'  must be checked before
         // call 'Discard side'
         if (side.SideID == PixPageSide.Side1)
         {
            m_CurrentPage = new Page();
            m_CurrentPage.FrontSide.SetSideDiscard(true);
         }
         else
         {
            m_CurrentPage.BackSide.SetSideDiscard(true);
         }
      }

      /// <summary>
      /// A front side has not been counted yet, so only a new discarded Page is set up.
      /// </summary>
      public override void DiscardPage(PageSide side)
      {
         if (side.SideID == PixPageSide.Side1)
         {
            m_CurrentPage = new Page();
            m_CurrentPage.PageDiscarded = true;
            return;
         }
         
         // An already discarded page is left alone, so the counters are not lowered twice for it.
         if (!m_CurrentPage.PageDiscarded)
         {
            // The front side's nodes are taken out of RootDocument, and its side and page counts
            // dropped, only if the front side was kept; a discarded front side counted neither.
            if (!m_CurrentPage.FrontSide.SideDiscarded)
            {
               // remove PixNodes from PixDocument
               foreach (PixImageNode imag in m_CurrentPage.FrontSide.ImageNodes)
               {
                  RootDocument.Remove(imag);
               }

               // clear side images
               m_CurrentPage.FrontSide.ClearImages();

               Counters.SideCount--;
               Counters.PageCount--;
            }

            m_CurrentPage.PageDiscarded = true;
         }
      }
   }
}
