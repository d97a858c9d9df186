using System;
using System.IO;
using System.Collections.Generic;

namespace ZaldeRix.PixCore
{


    #region IData interface 
    /// <summary>
    /// Data transport items. This interface specifies the exact data fields expected for 
    /// the data transported around ISIS network
    /// </summary>
    public interface IData
    {
        /// <summary>
        /// Buffer may be larger than the data passed; BufferSize gives capacity while
        /// PassedDataSize and PassedIndex mark the valid slice.
        /// </summary>
        byte[] Buffer { get; set; }
        int BufferSize { get; }
        int PassedDataSize { get; set; }
        /// <summary>
        /// Start offset of the passed data within Buffer, so PassedIndex plus PassedDataSize must
        /// not exceed BufferSize.
        /// </summary>
        int PassedIndex { get; set; }
    }
    #endregion

    #region ITag interface

    /// <summary>
    /// This interface specifies the object which will be passed via SaveTagValue and 
    /// RestoreTagValue methods. These objects shall be comparable to "a merge of 
    /// a tag and of a rect" object
    /// </summary>
    public interface ITag: ICloneable 
    {
        TagId TagId { get; }
        /// <summary>
        /// Value and Values expose the same content; a single-valued tag uses Value, a multi-valued
        /// one Values.
        /// </summary>
        System.Collections.IList Values { get; set;}
        object Value { get;set;}

        Type ValueType { get; }
        Int32 Length { get; }

        /// <summary>
        /// Copies values only; TagId is read-only and stays that of the receiving tag.
        /// </summary>
        void CopyValuesFrom(ITag tag);
    }
    #endregion

    #region IIsisDriverInformation interface

    public interface IIsisDriverInformation: ICloneable
    {
        string Name { get; }
        string FullPath { get;}
        string[] SupportedModels { get; }
        string[] ConnectedScanners { get; }
        DriverType DriverType { get; }
        int DriverLevel { get; }
        Version DriverVersion { get; }
        bool IsNativeDriver { get; }
        DriverPlatform DriverPlatform { get; }
    }

    #endregion

    #region IChoiceItem interface
    /// <summary>
    /// The IChoiceItem interface specifies a single choice item within
    /// an IChoice enumeration. Choice items can be a discrete set (list) of 
    /// items, or a range of items. In a range further specification 
    /// is done by the First, Last, Step attributes. Conditions should be 
    /// set if dependencies to other tags are present.
    /// </summary>
    public interface IChoiceItem
    {
        ChoiceType Type { get; }
        Type ValueType { get; }
        System.Collections.IList Values { get; }
        IList<string> StringValues { get; }
        IList<ChoiceCondition> Conditions { get; }

        /// <summary>
        /// First, Last and Step carry meaning only when Type is Range; a List item uses Values
        /// instead.
        /// </summary>
        object First { get; }
        object Last { get; }
        object Step { get; }
        IChoiceItem Clone();
    }
    #endregion


    #region IChoice interface
    /// <summary>
    /// The IChoice interface specifies a choice enumeration for a tag. The enumeration
    /// is done using the choice item interfaces given above
    /// </summary>
    public interface IChoice
    {
        /// <summary>
        /// If true the application based on a tag usage shall put a runtime 
        /// check on the value to set to this tag 
        /// </summary>
        bool StrongCheck { get; }    

        /// <summary>
        /// Reference to the current IChoiceItem 
        /// </summary>
        IChoiceItem Current { get; }

        /// <summary>
        /// A list of choice items
        /// </summary>
        IList<IChoiceItem> Choices { get; }

        IChoice Clone();
    }
    #endregion

	#region IReplaceableIO interface
	/// <summary>
	/// File access hooks that let a host replace disk I/O; file handles are opaque objects returned
	/// by Create or Open and passed back unchanged.
	/// </summary>
	public interface IReplaceableIO
	{
	    object Create(string fileName, PixFileType type);
	    object Open(string fileName, PixFileType type, PixFileAccess fileAccess,
	                       PixFileShare shareMode);
	    bool Close(object file);
	    /// <summary>
	    /// Returns the number of bytes read, which can be less than count at end of file.
	    /// </summary>
	    int Read(object file, byte[] buffer, int count);
	    bool Write(object file, byte[] buffer);
	    int Seek(object file, int offset, SeekOrigin origin);
	    bool Unlink(string fileName);
	    string NormalizeFileName(string fileName);
	}
	#endregion
}
