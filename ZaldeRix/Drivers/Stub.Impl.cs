namespace ZaldeRix.Drivers
{
	using System;
	using System.Runtime.InteropServices;
	using ZaldeRix.PixCore;

	internal partial class Stub
	{
		~Stub()
		{
			Dispose(false);
		}

		/// <summary>
		/// Frees the callback delegate's handle and closes the stub driver.
		/// </summary>
		private void FreeResources()
		{
			if (m_GchDelegate != null)
			{
				((GCHandle)m_GchDelegate).Free();
				m_GchDelegate = null;
			}
			if (m_Drv != null)
			{
				m_Drv.Close();
				m_Drv = null;
			}
		}

		/// <summary>
		/// Receives what the native chain sends on to the stub driver and passes it to the managed
		/// drivers linked after the native one. Returns 0 (PIX_SUCCESS) or a negative error; a
		/// failure is kept for GetException. PutData returns 1 when the managed chain wants no
		/// more data; the tag getters write the value to the address in nParam2.
		/// </summary>
		private int PixMain(long Drv, int drvMsg, long nParam1, long nParam2)
		{
			try
			{
				switch (drvMsg)
				{
					case (int)PixDflt.TagId.PIX_TAG_SET_LENGTH:
						m_TagInf = new TagInfo((ushort)nParam1, (int)nParam2);
						break;

					case (int)PixDflt.TagId.PIX_TAG_SET_LONG:
						SendTag(PixTagSetLong(Drv, drvMsg, nParam1, nParam2));
						break;

					case (int)PixDflt.TagId.PIX_TAG_SET_ASCII:
						SendTag(PixTagSetAscii(Drv, drvMsg, nParam1, nParam2));
						break;

					case (int)PixDflt.TagId.PIX_TAG_SET_LONG_PTR:
						SendTag(PixTagSetLongPtr(Drv, drvMsg, nParam1, nParam2));
						break;

					case (int)PixDflt.TagId.PIX_TAG_GET_LONG:
						unsafe
						{
							*(int*)nParam2 = PixTagGetLong(Drv, (int)CommandId.GetTag, nParam1, nParam2);
						}
						break;

					case (int)PixDflt.TagId.PIX_TAG_GET_LONG_PTR:
						unsafe
						{
							*(long*)nParam2 = PixTagGetLongPtr(Drv, (int)CommandId.GetTag, nParam1, nParam2);
						}
						break;

					case (int)PixDflt.TagId.PIX_TAG_GET_ASCII:
						PixTagGetAscii(Drv, drvMsg, nParam1, nParam2);
						break;

					case (int)PixDflt.TagId.PIX_TAG_GET_RATIONAL:
						PixTagGetRational(Drv, drvMsg, nParam1, nParam2);
						break;

					case (int)CommandId.StartStack:
					case (int)CommandId.StartPage:
					case (int)CommandId.StartZone:
					case (int)CommandId.StartData:
					case (int)CommandId.EndZone:
					case (int)CommandId.EndPage:
					case (int)CommandId.EndStack:
					case (int)CommandId.ForwardTags:
						m_NativeDrv.SendToNextForStub((CommandId)drvMsg, null);
						break;

					case (int)CommandId.PutData:
						return PutData(nParam1, (int)nParam2) ? 0 : 1;

					case (int)CommandId.CheckPage:
						return (int)(StackPage)m_NativeDrv.SendToNextForStub(CommandId.CheckPage, (FeederType)(int)nParam1);

					default:
						// While a custom command runs, the driver's own messages go on as custom
						// commands; outside one they have no managed counterpart.
						if (m_IsCustomCommand)
						{
							m_NativeDrv.SendToNextForStub(CommandId.CustomCommand,
								new CustomCommand((ushort)drvMsg, new IntPtr(nParam1), new IntPtr(nParam2)));
						}
						break;
				}
			}
			catch (PixException e)
			{
				m_Exception = e;
				return (e.ErrCode < 0) ? e.ErrCode : (int)PixDflt.Errors.PIX_ERROR;
			}
			catch (Exception e)
			{
				m_Exception = new PixException(e.Message, e);
				return (int)PixDflt.Errors.PIX_ERROR;
			}

			return (int)PixDflt.Errors.PIX_SUCCESS;
		}

		/// <summary>
		/// Passes a completed tag on; a tag still waiting for values is null.
		/// </summary>
		private void SendTag(ITag tag)
		{
			if (tag != null)
			{
				m_NativeDrv.SendToNextForStub(CommandId.SetTag, tag);
			}
		}

		/// <summary>
		/// Copies the native buffer into the data the managed caller put into the native driver
		/// when it is large enough, else into new data.
		/// </summary>
		private bool PutData(long buffer, int size)
		{
			IData data = m_Data;
			if (data == null || data.BufferSize < size)
			{
				data = new BaseData(new byte[size], size);
			}
			if (size > 0)
			{
				Marshal.Copy(new IntPtr(buffer), data.Buffer, 0, size);
			}
			data.PassedIndex = 0;
			data.PassedDataSize = size;

			object result = m_NativeDrv.SendToNextForStub(CommandId.PutData, data);
			return (result == null) || (bool)result;
		}
	}
}
