using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.Security;
using System.Windows.Markup;

namespace ZaldeRix.Annotation.Controls
{
	/// <summary>
	/// Captures the mouse input events while an annotation item is being created
	/// and raises <see cref="ItemCreated"/> when creating is done.
	/// </summary>
	public class WpfCreationControl : CanvasChild
	{
		private WpfAnnotationControl _control;

		public WpfCreationControl()
		{
		}

		static WpfCreationControl()
		{
			// Makes WPF look up the default template keyed to this type rather than to the base
			// class.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WpfCreationControl), new FrameworkPropertyMetadata(typeof(WpfCreationControl)));
		}
	
		/// <summary>
		/// Occurs when item created.
		/// </summary>
		public event EventHandler<ChangeEventArgs> ItemCreated;

		public static readonly DependencyProperty CreationMouseButtonProperty
			= DependencyProperty.Register("CreationMouseButton", typeof(MouseButton), typeof(WpfCreationControl), new PropertyMetadata(MouseButton.Left));

		public MouseButton CreationMouseButton
		{
			get { return (MouseButton)GetValue(CreationMouseButtonProperty); }
			set { SetValue(CreationMouseButtonProperty, value); }
		}

		/// <summary>
		/// Ends the creation in progress and raises ItemCreated. It does nothing when no creation
		/// is running. The event args are built first because they read the item and the document
		/// through _control.
		/// </summary>
		public void BreakCreating()
		{
			if (_control == null)
				return;
			var e = new ChangeEventArgs(this, _control.Item.Document, _control.Item,
				MethodBase.GetCurrentMethod().Name, _control);
			// cease control for creating
			_control.DoCreationEnd();
			// Cleared before the event is raised, so a handler sees no creation running and a
			// nested BreakCreating call returns at once.
			_control = null;
			// on finish (cancel)
			if (ItemCreated != null)
				ItemCreated(this, e);
		}
		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			// Losing keyboard focus ends creation. The Focus() call on mouse down is what lets
			// this fire.
			BreakCreating();
			base.OnLostKeyboardFocus(e);
		}
		protected override void OnIsMouseCapturedChanged(DependencyPropertyChangedEventArgs e)
		{
			if (_control != null)
			{
				try
				{
					if (_control.DoCreationMouseCaptureChanged(e) == true)
						BreakCreating();
				}
				catch (System.Security.SecurityException)
				{
					BreakCreating();
				}
			}
			base.OnIsMouseCapturedChanged(e);
		}
		protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			if (Parent == null)
				return;
			// A double click goes to the active control and never starts a new item.
			if (e.ClickCount == 2)
			{
				DoOnMouseDoubleClick(e);
				return;
			}
			// Only a plain press of the creation button starts a new item, and only when no
			// creation is running and a document is open.
			if (e.ChangedButton == CreationMouseButton && Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None && _control == null
				&& ((WpfAnnotationHost)Parent).Document != null)
			{
				Focus();
				WpfAnnotationHost host = (WpfAnnotationHost)Parent;
				// Cloned so the host's template item stays unchanged.
				AnnotationItem item = host.ItemToCreate.Clone();
				// Maps the item into document space. Orientation is reversed from the display's.
				// Scale per axis is document dpi / item dpi * host ratio, so 300 / 100 * 1 gives
				// 3.
				AnnotationTransform tr = new AnnotationTransform(PixCore.Transformation.ReverseOrientation(host.DrawingTransform.Orientation),
					new System.Drawing.PointF( 
						(float)(host.Document.ReferencedDpi.X / item.ReferencedDpi.X * host.DpiRatio.X), 
						(float)(host.Document.ReferencedDpi.Y / item.ReferencedDpi.Y * host.DpiRatio.Y)), new System.Drawing.PointF(0, 0),
						host.Document.ReferencedImageSize);
				item.PreprocessTransformFactors(ref tr);
				item.Transform(tr);
                try
                {
                    // The new item goes in at index 0. If the insert is refused, nothing else
                    // changes and no creation starts.
                    host.Document.Items.Insert(0, item);
                }
                catch (System.Security.SecurityException)
                {
                    return;
                }
				host.DropSelection();
				_control = host.ControlOfItem(item);
				_control.CreationMouseButton = CreationMouseButton;
			}
			// Also runs for a newly started item, so the same press reaches its control.
			if (_control != null)
			{
				try
				{
					// A true result, or a SecurityException, ends creation and raises ItemCreated.
					if (_control.DoCreationMouseDown(e) == true)
						BreakCreating();
				}
				// May be parameters are bad, or server don't accept the right to work with files.
				catch (System.Security.SecurityException)
				{
					BreakCreating();
				}
			}
			base.OnMouseDown(e);
		}
		protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
		{
			if (_control != null)
			{
				try
				{
					if (_control.DoCreationMouseUp(e) == true)
						BreakCreating();
				}
				// May be parameters are bad, or server don't accept the right to work with files.
				catch (System.Security.SecurityException)
				{
					BreakCreating();
				}
			}
			base.OnMouseUp(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (_control != null)
			{
				try
				{
					if (_control.DoCreationMouseMove(e) == true)
						BreakCreating();
				}
				// May be parameters are bad, or server don't accept the right to work with files.
				catch (System.Security.SecurityException)
				{
					BreakCreating();
				}
			}
			base.OnMouseMove(e);
		}
		protected void DoOnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
		{
			if (_control != null)
			{
				try
				{
					if (_control.DoCreationMouseDoubleClick(e) == true)
						BreakCreating();
				}
				// May be parameters are bad, or server don't accept the right to work with files.
				catch (System.Security.SecurityException)
				{
					BreakCreating();
				}
			}
			base.OnMouseDown(e);
		}
	}
}
