/*
 * Holds a byte buffer along with a separately stored data size and index. Neither value is checked
 * against the buffer, so the caller keeps them consistent with its length.
 */
using System;


namespace ZaldeRix.PixCore
{
    public class BaseData : ZaldeRix.PixCore.IData
		{
		private byte [] m_Buffer;
		private int m_PassedDataSize;
		private int m_PassedIndex;

		/// <summary>
		/// The index is not set here, so it starts at 0.
		/// </summary>
		public BaseData(byte [] buffer, int  passedDataSize)
			{
			m_Buffer = buffer;
			m_PassedDataSize = passedDataSize;
			}

		public byte[] Buffer
			{
			get
				{
				return m_Buffer;
				}
			set
				{
				m_Buffer = value;
				}
			}

		/// <summary>
		/// Returns 0 rather than throwing when no buffer is set.
		/// </summary>
		public int BufferSize
			{
			get
				{
				if (m_Buffer != null)
					{
					return m_Buffer.Length;
					}
				return 0;
				}
			}

		public int PassedDataSize
			{
			get
				{
				return m_PassedDataSize;
				}
			set
				{
				m_PassedDataSize = value;
				}
			}

		public int PassedIndex
			{
			get
				{
				return m_PassedIndex;
				}
			set
				{
				m_PassedIndex = value;
				}
			}

		public override string ToString()
			{
			return String.Format("BaseData: BufferSize={0} Index={1} PassedDataSize={2}",
				m_Buffer != null ? m_Buffer.Length : 0, m_PassedIndex, m_PassedDataSize);
			}
		}

    }
