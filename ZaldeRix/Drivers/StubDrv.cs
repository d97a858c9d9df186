/*
 * Bridges a native driver chain to managed tag objects. The Stub constructor creates and
 * initializes a driver handle, wraps PixMain in a delegate kept alive through a GCHandle, and
 * stores its function pointer in that driver under tag 1898 so native code can call back into
 * managed code. The PixTagSet helpers turn raw native parameters into ITag objects, either one
 * value at once or, while m_TagInf is set, by collecting values until the tag reaches its declared
 * length. The PixTagGet helpers forward a request to the next driver through m_NativeDrv and
 * unwrap the returned tag.
 */
namespace ZaldeRix.Drivers
{
	using System;
	using ZaldeRix.PixCore;
	using System.Collections;
	using System.Runtime.InteropServices;
	using System.Runtime.ExceptionServices;
	using System.IO;

	/// <summary>
	/// Collects the values of a multi-value tag as they arrive one call at a time.
	/// </summary>
	internal class TagInfo
	{
		public TagInfo(int tagID,int Length)
		{
			m_TagId = tagID;
			m_Length = Length;
			m_Vals = new ArrayList();			
		}
		
		/// <summary>
		/// The Index argument is ignored; values are stored in arrival order. Returns true exactly
		/// when the count reaches Length, for example on the third call when Length is 3, and false
		/// on later calls because the count has passed it.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool AddValue(int Index,object val)
            {
				m_Vals.Add(val);
				return (m_Vals.Count == m_Length);
            }

		#region Properties

		public int Length
		{
			get
			{ return m_Length; }
		}

		public int TagId
		{
			get
			{ return m_TagId; }
		}

		public ArrayList Values
		{
			get
			{ return m_Vals; }
		}
		
		#endregion
		
		#region Private variables
		int m_TagId;
		int m_Length;
		ArrayList m_Vals;

		#endregion
	}

	#region Stub Driver Class
  internal partial class Stub : IDisposable
  {
  	#region Variables

  	bool							m_IsCustomCommand;

  	PixDriverHandle					m_Drv;
  	IData							m_Data;

		PixMainDelegate					m_Delegate;
		ValueType						m_GchDelegate;	// prevent Delegates from being collected by the GC, store them as ValueTypes
		NativeDriver					m_NativeDrv;
  	TagInfo							m_TagInf;
  	PixException					m_Exception;

  	private static string			m_StubName	= "stubdrv";

  	#endregion

  	#region Construction
    public Stub(NativeDriver nativeDrv)
    {
		m_Data			= null;
		m_Delegate		= null;
		m_GchDelegate	= null;
		m_NativeDrv		= null;
		m_TagInf		= null;
		m_Exception		= null;
		
		m_NativeDrv 	= nativeDrv;

      	// The driver handle is created and initialized before the callback pointer is stored into
      	// it, as tag 1898 is set on this handle.
      	m_Drv			= PixDriverHandle.Create(m_StubName);

	  	RetVal retVal
			= new RetVal( m_Drv
						, PixDflt.PixDrvInitialize
							( m_Drv
							, m_StubName
							, 0
							)
						);

	  	m_Delegate		= new PixMainDelegate( this.PixMain );
	  	m_GchDelegate	= GCHandle.Alloc(m_Delegate);
		// Converted to a 64-bit integer because the tag-setting call takes the pointer as a long
		// value.
		long pixMain	= Marshal.GetFunctionPointerForDelegate(m_Delegate).ToInt64();

      	retVal			= new RetVal
							( m_Drv
							, PixDflt.PixTagSetLongPtr
								( m_Drv
								, 1898
								, 0
								, pixMain
								)
							);
	}
	#endregion

    #region IDisposable Members
    private void DoDispose()
      {
  		FreeResources();
	  }
	  
	public void Dispose()
  	{
  		Dispose(true);

		GC.SuppressFinalize(this);
    }

  	[HandleProcessCorruptedStateExceptions]
  	protected virtual void Dispose( bool disposing )
  	{
  		// Both branches end in FreeResources; the disposing branch only goes through DoDispose
  		// first.
  		if(disposing)
  			DoDispose();
  		else
  			FreeResources();
  	}
    
    #endregion

  	#region Stub custom commands

  	public void SetIData( IData Data )
  	{
  		m_Data = Data;
  	}

	public PixDriverHandle GetHandle()
	{
  		return m_Drv;
	}

	public PixException GetException()
	{
  		return m_Exception;
	}

	public void ResetException()
	{
  		m_Exception = null;
	}

	/// <summary>
	/// Raises the m_IsCustomCommand flag until FinishCustomCommand clears it; the two are meant to
	/// be called as a pair.
	/// </summary>
	public void StartCustomCommand()
	{
  		m_IsCustomCommand = true;
	}

	public void FinishCustomCommand()
	{
  		m_IsCustomCommand = false;
	}

    #endregion

	#region PixTagSetLong

  	private ITag PixTagSetLong( long Drv, int drvMsg, long nParam1, long nParam2 )
    {
  		ITag	retVal = null;
  
      	// When a multi-value tag is pending, the low 16 bits of nParam1 hold the tag id and the
      	// high 16 bits the value's index; for example nParam1 0x00020010 gives tag 0x10 and index
      	// 2.
      	if(null!=m_TagInf)
		{
      		int		param1		= (int) nParam1;
			ushort	paramId		= (ushort) param1;
			// Index of current value in tag
			int		param1_hi	= (ushort) (param1 >> 16);

			if(m_TagInf.TagId!=paramId)
				throw new PixInvalidTypeException();

			// Returns null until the last value arrives; then all collected values are copied into
			// one tag and m_TagInf is cleared so the next call is treated as a single-value set.
			if(m_TagInf.AddValue(param1_hi,(int) nParam2))
			{
  				retVal = new Tag<int>((TagId) paramId);

	      		int i = 0;
	      		for(;i<m_TagInf.Values.Count;++i)
	      			retVal.Values.Add(m_TagInf.Values[i]);
	      			
	      		m_TagInf = null;
			}
		}
		else
      		retVal		= new Tag<int>((TagId)(ushort) nParam1, (int) nParam2);

  		return retVal;
	}

	#endregion
  	#region PixTagSetAscii

  	private ITag PixTagSetAscii( long Drv, int drvMsg, long nParam1, long nParam2 )
  	{
  		ITag	retVal = null;
  
      	if(null!=m_TagInf)
      	{
      		ushort	paramId		= (ushort) (int) nParam1;
      		
      		if( m_TagInf.TagId != paramId )
				throw new PixInvalidTypeException();
      		
	      	// With a pending tag the string is read as exactly Length bytes from the pointer, with
	      	// no terminator needed; otherwise it is read up to the first zero byte.
	      	unsafe
	      	{
      			sbyte * p = (sbyte*)nParam2;
				string tag = new string(p,0,m_TagInf.Length);

				retVal = new Tag<string>((TagId) paramId, tag);
			}
	      		
      		m_TagInf = null;
		}
		else
		{
	      	unsafe
	      	{
      			sbyte * p = (sbyte*)nParam2;
				string tag = new string(p);

			  	retVal = new Tag<string>((TagId)(ushort) nParam1, tag);
			}
		}
  		
  		return retVal;
  	}


	#endregion

	#region PixTagGetLong
  	private int PixTagGetLong( long Drv, int drvMsg, long nParam1, long nParam2 )
  	{
  		Tag<int>	tag;
  		TagId		tid	= (TagId)(ushort) (int) nParam1;

  		// The cast throws if the next driver returns something other than Tag<int>, before the
  		// ValueType check runs.
  		tag = (Tag<int>) m_NativeDrv.SendToNextForStub( (CommandId) drvMsg, tid );

  		if(tag.ValueType!=typeof(int))
  			throw new PixInvalidTypeException();
  		
  		return tag.Value;
  	}
  	private void PixTagGetAscii( long Drv, int drvMsg, long nParam1, long nParam2 )
  	{
  		throw new PixNotImplementedException();
  	}
  	private void PixTagGetRational( long Drv, int drvMsg, long nParam1, long nParam2 )
  	{
  		throw new PixNotImplementedException();
  	}
  	/// <summary>
  	/// Returns the pointer as a 64-bit integer so it fits the long-based native return path.
  	/// </summary>
  	private long PixTagGetLongPtr( long Drv, int drvMsg, long nParam1, long nParam2 )
  	{
  		Tag<IntPtr>	tag;
  		TagId		tid	= (TagId)(ushort) (int) nParam1;

  		tag = (Tag<IntPtr>) m_NativeDrv.SendToNextForStub( (CommandId) drvMsg, tid );

  		if(tag.ValueType!=typeof(IntPtr))
  			throw new PixInvalidTypeException();
  		
  		return tag.Value.ToInt64();
  	}
  	
	#endregion
	#region PixTagSetLongPtr

  	private ITag PixTagSetLongPtr( long Drv, int drvMsg, long nParam1, long nParam2 )
  	{
  		ITag	retVal = null;
  
      	if(null!=m_TagInf)
      	{
      		int		param1		= (int) nParam1;
			ushort	paramId		= (ushort) param1;
			int		param1_hi	= (ushort) (param1 >> 16);

			if(m_TagInf.TagId!=paramId)
				throw new PixInvalidTypeException();

			// nParam2 is boxed as a long, which is why each stored value is unboxed as long before
			// the IntPtr conversion below.
			if(m_TagInf.AddValue(param1_hi,nParam2))
			{
  				retVal = new Tag<IntPtr>((TagId) paramId);

	      		int i = 0;
	      		for(;i<m_TagInf.Values.Count;++i)
	      		{
	      			IntPtr valAsPtr = (IntPtr)(long) m_TagInf.Values[i];
	      			retVal.Values.Add( valAsPtr );
				}
	      		m_TagInf = null;
			}
		}
		else
		{
			IntPtr	ptr		= (IntPtr) nParam2;
			
      		retVal			= new Tag<IntPtr>((TagId)(ushort) nParam1, ptr);
      	}
  		return retVal;
	}

	#endregion

  	#region Native callback wrapper

  	/// <summary>
  	/// Signature native code calls through the pointer stored in the constructor: a driver handle,
  	/// a message number and two 64-bit parameters, returning an int.
  	/// </summary>
  	private delegate int PixMainDelegate
		( long				Drv
  		, int				drvMsg
  		, long				nParam1
  		, long				nParam2
  		);
  	#endregion
  }
  #endregion
}
