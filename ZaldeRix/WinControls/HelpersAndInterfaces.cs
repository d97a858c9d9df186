using System;
using System.Windows.Forms;


namespace ZaldeRix.WinControls
{
	#region Enums

	/// <summary>
	/// Defines thumbnail owner
	/// </summary>
	public enum ThumbnailOwner
	{
		/// <summary>
		/// Client software defines thumbnail
		/// </summary>
		Client,
		/// <summary>
		/// ThumbnailView control defines thumbnail
		/// </summary>
		Control
	}

	/// <summary>
	/// Defines scroll type
	/// </summary>
	public enum ScrollType
	{
		/// <summary>
		/// Large step scrolling upward/left
		/// </summary>
		LargeDecrement,
		/// <summary>
		/// Large step scrolling downward/right
		/// </summary>
		LargeIncrement,
		/// <summary>
		/// Small step scrolling upward/left
		/// </summary>
		SmallDecrement,
		/// <summary>
		/// Small step scrolling downward/right
		/// </summary>
		SmallIncrement,
		/// <summary>
		/// Scrolling to first position
		/// </summary>
		First,		
		/// <summary>
		/// Scrolling to last position
		/// </summary>
		Last
	}


	/// <summary>
	/// Defines vertical alignment
	/// </summary>
	public enum ScrollVerticalAlign
	{
		/// <summary>
		/// Align to top side
		/// </summary>
		Top,
		/// <summary>
		/// Align to middle of view
		/// </summary>
		Center,
		/// <summary>
		/// Align to bottom side
		/// </summary>
		Bottom
	}


	/// <summary>
	/// Defines horizontal alignment
	/// </summary>
	internal enum ScrollHorizontalAlign
	{
		Left,
		Center,
		Right
	}

	/// <summary>
	/// Says why a layout must be recalculated.
	/// </summary>
	internal enum RecalcReason
	{
		AddNode,
		DeleteNode,
		ExpandNode,
		CollapseNode,
		Refresh
	}

	/// <summary>
	/// Defines thumbnail display quality
	/// </summary>
	public enum ThumbnailQuality
	{
		/// <summary>
		/// Low quality
		/// </summary>
		Normal,
		/// <summary>
		/// High quality
		/// </summary>
		Good
	}


	/// <summary>
	/// Tells how thumbnails should be generated
	/// </summary>
	[Flags]
	public enum ThumbnailViewFlags
	{
		/// <summary>
		/// Flags may be combined with bitwise OR; each value takes its own bit.
		/// </summary>
		None = 0,
		DisableAutomaticSelection = 0x1,
		DisableThumbnailsToolTips = 0x2,
		EnableAutoScrollDuringAdding = 0x4,
		/// <summary>
		/// Makes calls to image.GetThumbnail in DrawThumbnail async 
		/// i.e. ThumbnailView will be redrawn when thumbnail will become 
		/// available. Thumbnails are loaded in background (if required).
		/// </summary>
		UseAsyncThumbnailRequests = 0x8
	}


	/// <summary>
	/// Defines subscriber of the tree events
	/// </summary>
	internal interface ITreeModelSubscriber
	{
		/// <summary>
		/// Matches the TreeEngine events one for one, so a subscriber can wire each handler to the
		/// event of the same name. The level event is named LevelVisibleChanged and the node event
		/// NodeVisibleChanged.
		/// </summary>
		void RootNodeChanged(object sender, EventArgs e);
		void NodeAdding(object sender, NodeOperationEventArgs e);
		void NodeAdded(object sender, NodeAddedEventArgs e);
		void NodeRemoving(object sender, NodeEventArgs e);
		void NodeRemoved(object sender, NodeEventArgs e);
		void NodeSelecting(object sender, NodeOperationEventArgs e);
		void NodeSelected(object sender, NodeEventArgs e);
		void NodeExpanded(object sender, NodeExpandedEventArgs e);
		void CurrentNodeChanging(object sender, NodeOperationEventArgs e);
		void CurrentNodeChanged(object sender, NodeEventArgs e);

		void LevelVisibilityChanged(object sender, EventArgs e);
		void NodeVisibilityChanged(object sender, NodeVisibilityChangedEventArgs e);
	}


	/// <summary>
	/// Defines subscriber of the scrolling
	/// </summary>
	internal interface IScrollManagerSubscriber
	{
		void Scroll(object sender, EventArgs e);
		void VisibilityChanged(object sender, EventArgs e);

		/// <summary>
		/// Called by the scroll manager to ask the subscriber for an amount of empty space.
		/// </summary>
		int EmptySpaceRequest();
	}

	
	
	/// <summary>
	/// Defines subscriber of node visual settings
	/// </summary>
	internal interface INodeVisualSettingsSubscriber
	{
		void PlaceSizeChanged(object sender, EventArgs e);
		void RefreshNeeded(object sender, EventArgs e);
	}

	
	/// <summary>
	/// Defines subscriber of the thumbnail generation events
	/// </summary>
	internal interface IThumbnailsGeneratorSubscriber
	{
		/// <summary>
		/// Handles requests for a thumbnail and for updating an existing one.
		/// </summary>
		void ThumbnailRequest(object sender, NodeThumbnailRequestEventArgs e);
		void ThumbnailUpdateRequest(object sender, NodeEventArgs e);
	}


	/// <summary>
	/// Defines subscriber of draw events
	/// </summary>
	internal interface IDrawEngineSubscriber
	{
		void ThumbnailDrawing(object sender, NodeDrawEventArgs e);
	}


	#endregion


	/// <summary>
	/// Defines thumbnail view input handler interface
	/// </summary>
	public interface IViewInputHandler<T> where T : Control
	{
		/// <summary>
		/// Get view to which this input handler is attached
		/// </summary>
		T AssociatedView { get; }

		/// <summary>
		/// Subscribes input handler to view and initializes environment
		/// </summary>
		/// <param name="view"></param>
		void Subscribe(T view);

		/// <summary>
		/// Unsubscribes input handler from view and clears environment
		/// </summary>
		void Unsubscribe();
	}
}
