/*
 * Provides the base for PixView input handlers and a manager type for them. A handler is attached
 * with Subscribe, which stores the view and listens for its annotation mode changes. It is
 * detached with Unsubscribe, which needs Subscribe to have run first, since the view is null until
 * then. Subclasses hook an AnnotationHost through two virtual methods, which are called again
 * whenever the mode changes. CheckKeys tests the current modifier keys and mouse buttons against
 * the required and optional key sets, while IsProcessed and SetProcessed read and write the
 * processed flag on event arguments that support it.
 */
using System;
using System.Windows.Forms;
using ZaldeRix.Annotation;

namespace ZaldeRix.WinControls
{
	public sealed class PixViewInputHandlersManager: ViewInputHandlerManager<PixView, PixViewInputHandler>
	{
		public PixViewInputHandlersManager(PixView view)
			: base(view)
		{
		}
	}

	public abstract class PixViewInputHandler : IViewInputHandler<PixView>
	{
		private Keys	m_RequiredModifiers = Keys.None;
		private Keys	m_OptionalModifiers = Keys.None;
		private PixView	m_View = null;

		public PixView AssociatedView
		{
			get
			{
				return m_View;
			}
		}

		public virtual Keys RequiredModifiers
		{
			get {return m_RequiredModifiers;}
			set
			{
				if(PixViewTracer.Trace.Enabled())
					PixViewTracer.Trace.Info("RequiredModifiers sets to {0}", value.ToString());
				m_RequiredModifiers = value;
			}
		}

		public virtual Keys OptionalModifiers
		{
			get {return m_OptionalModifiers;}
			set
			{
				if(PixViewTracer.Trace.Enabled())
					PixViewTracer.Trace.Info("OptionalModifiers sets to {0}", value.ToString());
				m_OptionalModifiers = value;
			}
		}

		#region IViewInputHandler Members
		public virtual void Subscribe(PixView view)
		{
			if(view == null)
				throw new ArgumentNullException("view");

			m_View = view;
			AssociatedView.AnnotationModeChanged += new EventHandler(AnnotationModeChanged);
			if(AssociatedView.AnnotationHost != null)
				SubscribeAnnotationHost(AssociatedView.AnnotationHost);
		}

		public virtual void Unsubscribe()
		{
			AssociatedView.AnnotationModeChanged -= new EventHandler(AnnotationModeChanged);
			if(AssociatedView.AnnotationHost != null)
				UnsubscribeAnnotationHost(AssociatedView.AnnotationHost);
		}
		#endregion

		protected virtual void SubscribeAnnotationHost(AnnotationHost host)
		{
		}

		protected virtual void UnsubscribeAnnotationHost(AnnotationHost host)
		{
		}

		/// <summary>
		/// Rebinds the view's current host by unsubscribing and then subscribing it again; nothing
		/// is done while the view has no host.
		/// </summary>
		private void AnnotationModeChanged(object sender, EventArgs e)
		{
			if(AssociatedView.AnnotationHost != null)
			{
				UnsubscribeAnnotationHost(AssociatedView.AnnotationHost);
				SubscribeAnnotationHost(AssociatedView.AnnotationHost);
			}
		}

		/// <summary>
		/// Passes only when every required key is down and every other pressed key is optional,
		/// with mouse buttons added as button bits. Example: required is Control|LButton, optional
		/// is Shift, and a left press with Control and Shift down gives Control|Shift|LButton;
		/// removing the required keys leaves Shift, which the optional set covers, so the result is
		/// true.
		/// </summary>
		protected bool CheckKeys(MouseButtons mouseButtons)
		{
			Keys currentKeys = Control.ModifierKeys;

			if((mouseButtons & MouseButtons.Left) == MouseButtons.Left)
			{
				currentKeys = currentKeys | Keys.LButton;
			}

			if((mouseButtons & MouseButtons.Right) == MouseButtons.Right)
			{
				currentKeys = currentKeys | Keys.RButton;
			}

			if((mouseButtons & MouseButtons.Middle) == MouseButtons.Middle)
			{
				currentKeys = currentKeys | Keys.MButton;
			}

			// With no button given, all three button bits are assumed so that any button
			// requirement is met, then they are stripped below so they never count as extra keys.
			if(mouseButtons == MouseButtons.None)
				currentKeys = currentKeys | Keys.LButton | Keys.RButton | Keys.MButton;

			if(PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("Check keys for input handler - pressed keys: {0}", currentKeys.ToString());

			if(PixViewTracer.Trace.Enabled())
			{
				PixViewTracer.Trace.Info("Required keys: {0}, Optional keys: {1}", m_RequiredModifiers.ToString(), m_OptionalModifiers.ToString());
			}

			if((currentKeys & m_RequiredModifiers) != m_RequiredModifiers)
				return false;

			currentKeys &= ~m_RequiredModifiers;
			if(mouseButtons == MouseButtons.None)
				currentKeys &= ~(Keys.LButton | Keys.RButton | Keys.MButton);

			if((currentKeys & ~m_OptionalModifiers) != Keys.None)
				return false;

			return true;
		}

		protected bool IsProcessed(EventArgs args)
		{
			bool processed = false;
			IProcessableEventArgs processableArgs = args as IProcessableEventArgs;
			if(processableArgs != null)
				processed = processableArgs.Processed;
			return processed;
		}

		protected void SetProcessed(EventArgs args, bool processed)
		{
			IProcessableEventArgs processableArgs = args as IProcessableEventArgs;
			if(processableArgs != null)
				processableArgs.Processed = processed;
		}
	}
}
