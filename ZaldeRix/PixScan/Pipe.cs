using System;
using System.Collections.Generic;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
	/// <summary>
	/// Ordered chain of drivers; it owns every wrapper added and disposes them all when it is
	/// disposed.
	/// </summary>
	public class Pipe : DisposableObject
	{
		#region Constructors
		public Pipe( DriverWrapper head )
		{
			m_HeadDriver = head;
			// Adding the same wrapper twice throws, so one wrapper never appears twice in the
			// chain.
			AddPipeDriver( head );
		}
		#endregion

		#region Implementation of IDisposable
		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					foreach( DriverWrapper driver in m_PipeDrivers )
					{
						if( driver != null )
						{
							driver.Dispose();
						}
					}
					m_PipeDrivers.Clear();
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}
		#endregion

		#region Properties
		public DriverWrapper Head
		{
			get
			{
				CheckDisposed();
				return m_HeadDriver;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Adds a new driver to the pipe and specifies where in the pipe to add it.
		/// </summary>
		/// <param name="toDriver">The driver that the new driver should connect to.</param>
		/// <param name="driver">The driver to add to the pipe.</param>
		/// <remarks>
		/// This method works just like the SplitPipe method and can be used to add a connection to an image driver without the use of the SplitPipeEvent.
		/// However, this method does not support callbacks, so support for images and images streams and for the isparent, isfinished, and ispixmready parent messages will not be handled.
		/// </remarks>
		public void Add( DriverWrapper toDriver, DriverWrapper driver )
		{
			CheckDisposed();
			// The wrapper is recorded before linking; if it is a duplicate this throws and no link
			// is made.
			AddPipeDriver( driver );
			toDriver.IsisDriver.Link( driver.IsisDriver.Driver );
		}

		private void AddPipeDriver( DriverWrapper driver )
		{
			if( !m_PipeDrivers.Contains( driver ) )
			{
				m_PipeDrivers.Add( driver );
			}
			else
			{
				throw new ZaldeRix.PixCore.PixException( resources.DriverAlreadyLinked );
			}
		}

		/// <summary>
		/// Adds a new driver to the end of the pipe.
		/// </summary>
		/// <param name="driver">The driver to add to the pipe.</param>
		public void Add( DriverWrapper driver )
		{
			Add( FindTail(), driver );
		}

		/// <summary>
		/// Adds a new Pipe object to the end of the pipe.
		/// </summary>
		/// <param name="pipe">The Pipe to add to the pipe.</param>
		public void Add( Pipe pipe )
		{
			Add( FindTail(), pipe.Head );
		}

		/// <summary>
		/// Splits (adds a new connection to) the pipe.
		/// </summary>
		/// <param name="toDriver">The driver to create the connection from.</param>
		/// <param name="driver">The driver to create the connection to.</param>
		public void Split( DriverWrapper toDriver, DriverWrapper driver )
		{
			CheckDisposed();
			// The split hangs off the parent of toDriver, so the new branch runs next to toDriver;
			// toDriver being the head has no parent and throws.
			var tmpDriverWrapper = FindParent( Head.IsisDriver, toDriver.IsisDriver );
			if( tmpDriverWrapper == null )
				throw new PixException( resources.SplitFirstDriver );
			AddPipeDriver( driver );
			tmpDriverWrapper.Link( driver.IsisDriver.Driver );
		}

		/// <summary>
		/// Inserts a driver into the pipe.
		/// </summary>
		/// <param name="toDriver">
		/// The driver that the new driver should receive input from.
		/// Specifying null indicates that the new driver should be put at the beginning of the pipe.
		/// </param>
		/// <param name="driver">The driver to be inserted into the pipe.</param>
		public void Insert( DriverWrapper toDriver, DriverWrapper driver )
		{
			CheckDisposed();
			if( toDriver == null )
			{
				// With a null toDriver the new driver becomes the head and feeds the old head.
				driver.IsisDriver.Link( m_HeadDriver.IsisDriver.Driver );
				m_HeadDriver = driver;
				AddPipeDriver( driver );
			}
			else
			{
				if( toDriver.IsisDriver.LinkedDrivers != null )
				{
					// The new driver takes over all of toDriver's outputs, then toDriver is
					// unlinked from all of them and feeds only the new driver.
					foreach( IIsisDriver isisDriver in toDriver.IsisDriver.LinkedDrivers )
					{
						driver.IsisDriver.Link( isisDriver );
					}
					toDriver.IsisDriver.Unlink( null );
				}

				AddPipeDriver( driver );
				toDriver.IsisDriver.Link( driver.IsisDriver.Driver );
			}
		}

		/// <summary>
		/// Removes a driver from the pipe.
		/// </summary>
		/// <param name="driver">The drivere to remove.</param>
		public void Remove( DriverWrapper driver )
		{
			CheckDisposed();
			if( Head == null || Head.IsisDriver == null ) return;
			BaseIsisDriver driverParent = FindParent( Head.IsisDriver, driver.IsisDriver );
			// The removed driver's outputs are relinked to its parent before the parent drops it,
			// so the chain stays connected.
			if( driverParent != null && driver.IsisDriver.LinkedDrivers != null )
			{
				foreach( IIsisDriver linkedDriver in driver.IsisDriver.LinkedDrivers )
				{
					driverParent.Link( linkedDriver );
				}
			}

			if( driverParent != null )
			{
				driverParent.Unlink( driver.IsisDriver.Driver );
			}
			else if( driver.IsisDriver.Driver == Head.IsisDriver.Driver && driver.IsisDriver.LinkedDrivers != null ) // Passed wrapper is the head...
			{
				// With no parent the driver is the head, so its first output becomes the new head;
				// that is null if the output is not a wrapper in this pipe.
				IEnumerator<IIsisDriver> enumerator = driver.IsisDriver.LinkedDrivers.GetEnumerator();
				enumerator.Reset();
				enumerator.MoveNext();
				m_HeadDriver = enumerator.Current != null ? FindPipeDriver( enumerator.Current ) : null;
			}

			if( driver.IsisDriver.LinkedDrivers != null && driver.IsisDriver.LinkedDrivers.Count > 0 )
				driver.IsisDriver.Unlink( null );
			// The removed wrapper is no longer owned and will not be disposed with the pipe.
			if( m_PipeDrivers.Contains( driver ) )
				m_PipeDrivers.Remove( driver );
		}

		/// <summary>
		/// Returns null when the native driver belongs to no wrapper held by this pipe.
		/// </summary>
		private DriverWrapper FindPipeDriver( IIsisDriver isisDriver )
		{
			DriverWrapper dw = null;
			foreach( DriverWrapper localDw in m_PipeDrivers )
			{
				if( localDw.IsisDriver.Driver == isisDriver )
				{
					dw = localDw;
					break;
				}
			}
			return dw;
		}

		/// <summary>
		/// Runs the pipe.
		/// </summary>
		public void Run()
		{
			CheckDisposed();
			if( Head != null )
			{
				Head.LockDriver();
				try
				{
					Head.IsisDriver.Run();
				}
				finally
				{
					Head.UnlockDriver();
				}
			}
		}

		/// <summary>
		/// Finds the last driver in the pipe.
		/// </summary>
		/// <returns>The tail of the pipe.</returns>
		public DriverWrapper FindTail()
		{
			CheckDisposed();
			var ret = Head;
			if( ret != null )
			{
				var bid = FindTail( ret.IsisDriver );
				if( bid != null )
				{
					// A tail the pipe has no wrapper for gets a new wrapper that the pipe does not
					// own.
					ret = FindPipeDriver( bid.Driver ) ?? new DriverWrapper( bid );
				}
			}
			return ret;
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Follows only the first output at each step, so after a split the tail is the end of the
		/// first branch.
		/// </summary>
		private static BaseIsisDriver FindTail( BaseIsisDriver parent )
		{
			BaseIsisDriver isisDriver = parent;
			if( parent.LinkedDrivers != null && parent.LinkedDrivers.Count > 0 )
			{
				IEnumerator<IIsisDriver> enumerator = parent.LinkedDrivers.GetEnumerator();
				enumerator.Reset();
				enumerator.MoveNext();
				isisDriver = FindTail( new BaseIsisDriver( enumerator.Current, true ) );
			}
			return isisDriver;
		}

		/// <summary>
		/// Depth-first search from startDriver; a disposed driver is skipped, and null is returned
		/// when nothing links to searchDriver.
		/// </summary>
		private static BaseIsisDriver FindParent( BaseIsisDriver startDriver, BaseIsisDriver searchDriver )
		{
			BaseIsisDriver lastParent = null;
			if( !startDriver.IsDisposed )
			{
				if( startDriver.LinkedDrivers != null )
				{
					foreach( IIsisDriver linkedDriver in startDriver.LinkedDrivers )
					{
						BaseIsisDriver isisDriver = new BaseIsisDriver( linkedDriver, true );
						lastParent = ( isisDriver.Driver == searchDriver.Driver ) ? startDriver : FindParent( isisDriver, searchDriver );
						if( lastParent != null ) break;
					}
				}
			}
			return lastParent;
		}
		#endregion
		private DriverWrapper m_HeadDriver;
		private readonly List<DriverWrapper> m_PipeDrivers = new List<DriverWrapper>();
	}

	#region PipeEventArgs
	public class PipeEventArgs : EventArgs
	{
		public PipeEventArgs( Pipe pipe )
		{
			m_Pipe = pipe;
		}

		#region Properties
		public Pipe Pipe
		{
			get
			{
				return m_Pipe;
			}
		}
		#endregion
		private readonly Pipe m_Pipe;
	}
	#endregion
}
