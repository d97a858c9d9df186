using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;


namespace ZaldeRix.PixCore
{
    /// <summary>
    /// Abstact ISIS driver class supporting common ISIS functionality.
    /// </summary>
    /// <remarks>Documented by Dev05, 2009-01-20</remarks>
    public abstract class IsisDriver : DisposableObject, IIsisDriver
    {
        /// <summary>
        /// Initial capacity of the Tags collection, to minimize resizes
        /// </summary>
        /// <remarks>Documented by Dev03, 2010-04-22</remarks>
        protected const int InitialTagsCapacity = 10;

        /// <summary>
        /// Keeps information (compatible with IIsisDriverInformation interface) about current driver.
        /// </summary>
        private IIsisDriverInformation m_DriverInformation;

        /// <summary>
        /// Keeps linked drivers list.
        /// </summary>
        private List<IIsisDriver> m_LinkedDrivers;

        /// <summary>
        /// List of tags that are saved from the scanner configuration.
        /// </summary>
        private List<ITag> m_Tags = new List<ITag>(InitialTagsCapacity);

        /// <summary>
        /// Indicates whether driver is initialized
        /// </summary>
        private bool m_Initialized = false;

        #region public part

        /// <summary>
        /// Dispose clean-up the object
        /// </summary>
        /// <param name="disposing">True, if called from Dispose() method.</param>
        /// <remarks>Documented by Dev02, 2008-11-11</remarks>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (m_LinkedDrivers != null)
                    {
                        // Linked drivers are only forgotten here, not disposed; their owners
                        // remain responsible for them.
                        m_LinkedDrivers.Clear();
                    }
                }

                // DriverInformation is read here, which may create it through reflection even
                // during disposal.
                if (PixIsisTracer.Trace.Enabled())
                {
                    PixIsisTracer.Trace.Info("Driver {0} is disposed.",
                        DriverInformation != null ? DriverInformation.Name : "Unknown");
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region private & protected parts
        
        /// <summary>
        /// Reports if driver is initialized ok
        /// </summary>
        /// <remarks>Documented by Dev02, 2009-02-04</remarks>
        private void CheckInitialized()
        {
            if (!Initialized)
            {
                // DriverInformation is null when the class lacks IsisDriverAttribute and none was
                // assigned, in which case this throws NullReferenceException instead.
                throw new PixDriverNotInitializedException(DriverInformation.Name);
            }
        }

        /// <summary>Function for internal use and TWAIN layer.
        /// <para></para>
        /// <para>First command that is always used must be an INITIALIZE command.</para></summary>
        /// <param name="commandId">The command that is to be used.</param>
        /// <param name="obj">A parameter object.</param>
        /// <example>
        /// <para>
        /// </para>
        /// <code>
        /// // Example of using the PixMain to command the driver in order to start a scan.
        /// object obj = "Start stack scan";
        /// PixMain(CommandId.StartStack, obj);
        /// </code>
        /// </example>
        /// <returns></returns>
        /// <remarks>Documented by Dev05, 2008-11-27</remarks>
        public virtual object PixMain(CommandId commandId, object obj)
        {
            CheckDisposed();
            
            // OnBegin runs before dispatch and OnEnd only after it returns normally; if the
            // command throws, neither OnEnd nor the end trace runs.
            TraceBegin(commandId, obj);
            OnBegin(commandId, obj);
            object retVal = OnPixMain(commandId, obj);
            OnEnd(commandId, obj);
            TraceEnd(commandId, retVal);
            
            return retVal;
        }

        /// <summary>
        /// Sends a message to all linked drivers. This function is exception safe in a way that it 
        /// sends the command to all linked drivers till exception thrown and rethrows the exception 
        /// even if all other driver is throw a different exception. This could cause some problems 
        /// if a driver needs clean-up in communicating with a linked driver. Using finally statement 
        /// instead can solve this problem.
        /// </summary>
        /// <param name="commandId">Id of the command.</param>
        /// <param name="obj">Parameter object.</param>
        /// <returns>Returns the value of first linked driver returning anything.</returns>
        protected virtual object SendToLinkedDrivers(CommandId commandId, object obj)
        {
            object firstResult = null;

            if (m_LinkedDrivers != null)
            {
                for (int i = 0; i < m_LinkedDrivers.Count; i++)
                {
                    IIsisDriver driver = m_LinkedDrivers[i];
                    // Every linked driver receives the command, but only the first one's return
                    // value is kept, even when it is null and later ones return something.
                    if (i == 0)
                    {
                        // An exception from any driver stops the loop, so drivers after it never
                        // see the command.
                        firstResult = driver.PixMain(commandId, obj);
                    }
                    else
                    {
                        driver.PixMain(commandId, obj); // in v1.0 always return value of the first driver
                    }
                }
            }
            
            return firstResult;
        }

        /// <summary>
        /// Create a tag.
        /// </summary>
        /// <param name="tag">Tag to be created.</param>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void CreateTag(ITag tag)
        {
            // Duplicates are not checked; FindTag returns the first tag with a matching id, so a
            // later duplicate is never found.
            m_Tags.Add(tag);
        }

        /// <summary>
        /// Gets the driver information.
        /// </summary>
        /// <value>DriverInformation.</value>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected IIsisDriverInformation DriverInformation
        {
            get
            {
                // first create default DriverInfromation for this driver
                if (m_DriverInformation == null)
                {
                    // Get attribute information
                    IsisDriverAttribute driverAttribute =
                        (IsisDriverAttribute)Attribute.GetCustomAttribute(
                        GetType(),
                        typeof(IsisDriverAttribute));

                    // If attribute is specified
                    if (driverAttribute != null)
                    {
                        // Create new driver infromation
                        m_DriverInformation = new BaseDriverInformation(
                            GetType().ToString(),
                            // Driver full path
                            Assembly.GetAssembly(GetType()).Location,
                            // Description of driver -> Claimed MFR + model name
                            new string[] { driverAttribute.Description },
                            // Driver version
                            Assembly.GetExecutingAssembly().GetName().Version,
                            // Driver type
                            DriverType.Filter,
                            // Driver compatibility level -> 0=Filter
                            0,
                            // Pure ISIS module -> Not a Native driver
                            false,
                            null,
                            IntPtr.Size == 4
                                ? DriverPlatform.Platform32Bit
                                : DriverPlatform.Platform64Bit);
                    }
                }
                return m_DriverInformation;
            }
            set
            {
                m_DriverInformation = value;
            }
        }

        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        /// <value>The tags.</value>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected ICollection<ITag> Tags
        {
            get
            {
                return m_Tags;
            }
            set
            {
                // The cast requires a List<ITag>; other collection types throw
                // InvalidCastException.
                m_Tags = (List<ITag>)value;
            }
        }

        /// <summary>Gets initializing state of driver.</summary>
        /// <value>Initializing state of driver.</value>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected bool Initialized
        {
            get
            {
                return m_Initialized;
            }
        }

        /// <summary>
        /// Gets or sets the linked drivers.
        /// </summary>
        /// <value>The linked drivers.</value>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected ICollection<IIsisDriver> LinkedDrivers
        {
            get
            {
                return m_LinkedDrivers;
            }
            set
            {
                // The cast requires a List<IIsisDriver>; a null value resets the driver to having
                // no links.
                m_LinkedDrivers = (List<IIsisDriver>)value;
            }
        }

        /// <summary>Initializes the driver.</summary>
        /// <param name="settings">A settings parameter object.</param>
        /// <example>
        /// <code>
        /// PixMain(CommandId.Initialize, "Initialize is done with settings parameter object");
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnInitialize(object settings)
        {
            // Settings are ignored here; overrides that use them should still call this base
            // method so the driver counts as initialized.
            m_Initialized = true;
        }

        /// <summary>
        /// Start data transfer to next driver in stack 
        /// </summary>
        protected virtual void OnStartData()
        {
            CheckInitialized();
            SendToLinkedDrivers(CommandId.StartData, null);
        }

        /// <summary>
        /// put data for next driver in stack further 
        /// </summary>
        /// <param name="data">Data buffer to pass on.</param>
        /// <returns>Result of the first linked driver, true if none.</returns>
        protected virtual bool OnPutData(IData data)
        {
            bool result = true;
            CheckInitialized();
            // PutData from an unlinked driver, or one whose first linked driver returns null,
            // reports true so the data loop keeps going.
            object returned = SendToLinkedDrivers(CommandId.PutData, data);
            if (returned != null)
            {
                result = (bool) returned;
            }
            return result;
        }

        /// <summary>
        /// Send all tags from this driver into the linked driver.
        /// </summary>
        /// <remarks>Documented by Dev02, 2009-04-22</remarks>
        protected virtual void OnForwardTags()
        {
            CheckInitialized();
            // Every tag is sent before ForwardTags is passed on, so each linked driver has its
            // settings before forwarding to its own links.
            foreach (ITag tag in m_Tags)
            {
                SendToLinkedDrivers(CommandId.SetTag, tag);
            }
            SendToLinkedDrivers(CommandId.ForwardTags, null);    
        }

        /// <summary>Used within the implementation of the OnLink function to link a driver instance.</summary>
        /// <param name="driver">
        /// A driver implementing IIsisDriver interface, meaning a driver must be able to perform 
        /// PixMain executions.
        /// </param>
        /// <example>
        /// <para>
        /// </para>
        /// <code>
        /// // Example of linking a driver implementing idummydrv driver.
        /// // Idummydrv is a reference to a driver that can and must be plugged in the target driver to function successfully.
        /// OnLink(idummydrv);
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnLink(IIsisDriver driver)
        {
            // Linking requires prior initialization, and the same driver can be added more than
            // once.
            CheckInitialized();

            if (m_LinkedDrivers == null)
            {
                m_LinkedDrivers = new List<IIsisDriver>();
            }
            
            m_LinkedDrivers.Add(driver);
        }

        /// <summary>Used within an overrided function OnUnlink, removes a driver from the list of linked drivers.</summary>
        /// <param name="driver">
        /// A driver implementing IIsisDriver interface, meaning a driver must be able to perform 
        /// PixMain executions.
        /// </param>
        /// <example>
        /// <para>
        /// </para>
        /// <code>
        /// OnUnlink(idummydrv);
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnUnlink(IIsisDriver driver)
        {
            CheckInitialized();

            // A null driver unlinks all drivers; Remove drops only the first occurrence of a
            // driver linked twice.
            if (LinkedDrivers != null)
            {
                if (driver == null)
                {
                    m_LinkedDrivers.Clear();
                }
                else
                {
                    m_LinkedDrivers.Remove(driver);
                }
            }
        }


        /// <summary>This function informs the driver that a single page scan process has just been started.</summary>
        /// <example>
        /// <code>
        /// public virtual void OnStartPage()
        /// {
        ///     // Page initializing code
        /// }
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnStartPage()
        {
            CheckInitialized();
            
            SendToLinkedDrivers(CommandId.StartPage, null);
        }

        /// <summary>
        /// This function informs the driver that a single page scan process has just been ended.
        /// </summary>
        /// <example>
        /// <code>
        /// public virtual void OnEndPage()
        /// {
        ///     // Page ending code.
        /// }
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnEndPage()
        {
            CheckInitialized();
            
            SendToLinkedDrivers(CommandId.EndPage, null);
        }

        /// <summary>This function informs the driver that a scan process (batch of scanned pages) has been started.</summary>
        /// <example>
        /// <code>
        /// public virtual void OnStartStack()
        /// {
        ///     // Stack initialization
        /// }
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnStartStack()
        {
            CheckInitialized();
            SendToLinkedDrivers(CommandId.StartStack, null);
        }

        /// <summary>This function informs the driver that a scan process has just been ended.</summary>
        /// <example>
        /// <code>
        /// public virtual void OnEndStack()
        /// {
        ///     // Ending of a scan.
        /// }
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnEndStack()
        {
            CheckInitialized();
            
            SendToLinkedDrivers(CommandId.EndStack, null);
        }

        /// <summary>
        /// This function informs the driver that a zone scan process has been started.
        /// </summary>
        /// <example>
        /// <code>
        /// public virtual void OnStartZone()
        /// {
        ///     //Zone initialization code.
        /// }
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnStartZone()
        {
            CheckInitialized();
            
            SendToLinkedDrivers(CommandId.StartZone, null);
        }

        /// <summary>This function informs the driver that a zone scan process has just been ended.</summary>
        /// <example>
        /// <code>
        /// public virtual void OnEndZone()
        /// {
        ///     // Zone ending code
        /// }
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnEndZone()
        {
            CheckInitialized();
            
            SendToLinkedDrivers(CommandId.EndZone, null);
        }

        /// <summary>Function for executing a custom command.</summary>
        /// <param name="customCommand">The sequence of custom commands defined by the CustomCommand class.</param>
        /// <example>
        /// <code>
        /// public virtual void SendCustomCommand(CustomCommand command)
        /// {
        ///     // Your custom command code
        /// }
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnCustomCommand(CustomCommand customCommand)
        {
            CheckInitialized();
            SendToLinkedDrivers(CommandId.CustomCommand, customCommand);
        }

        /// <summary>Function for displaying the settings configuration dialog.</summary>
        /// <param name="parameter">
        /// A device configuration dialog parameter. Supplies a HWND(-1 default) handle where the 
        /// dialog belongs.
        /// </param>
        /// <exception cref="PixNotImplementedException"> Exception is  thrown when the 
        /// ShowSettingsDialog is not implemented in a driver.
        /// </exception>
        /// <example>
        /// <code>
        /// public virtual void OnShowSettingsDialog(object parameter)
        /// {
        ///     // Code for displaying a dialog.
        /// }
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual DialogResult OnShowSettingsDialog(ConfigurationDialogParameter parameter)
        {
            // The default has no dialog, so drivers that offer settings must override this.
            CheckInitialized();
            throw new PixNotImplementedException();
        }

        /// <summary>Returns all drivers linked with one after another.</summary>
        /// <returns>All drivers linked with one after another.</returns>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual ICollection<IIsisDriver> OnGetLinkedDrivers()
        {
            // Returns the live list, or null when nothing was ever linked.
            return m_LinkedDrivers;
        }

        /// <summary>
        /// Function implementing the actions that is ought to be done when entering a PixMain function
        /// of a driver implementation.<para/>
        /// In case of inherited drivers the actions that must or may be executed PixMain handling
        /// is defined here. The overridden OnBegin function in inherited class must call OnBegin
        /// function of the immediate parent driver in order to enable nested drivers. This method
        /// should not be overridden if there is no exact knowledge about internals of this class,
        /// otherwise strange errors may occur or such inherited driver may not properly handle
        /// linked drivers.
        /// </summary>
        /// <param name="commandId">The command that is to be executed in this PixMain call.</param>
        /// <param name="obj">Parameter supplied with a command.</param>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnBegin(CommandId commandId, object obj)
        {
            // Overrides must still call this so disposed drivers are refused before dispatch.
            CheckDisposed();
        }

        /// <summary>
        /// Function implementing the PixMain communication with the ISIS driver. All communication 
        /// with a driver is bound to PixMain overload. PixMain must only populate commands.
        /// That means that the specific functionality must be implemented in the PixMain handling 
        /// overloaded methods.
        /// </summary>
        /// <param name="commandId">The command that is to be executed in this PixMain call.</param>
        /// <param name="obj">Parameter supplied with a command.</param>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual object OnPixMain(CommandId commandId, object obj)
        {
            object retVal = null;

            switch (commandId)
            {
                case CommandId.Initialize:
                    OnInitialize(obj);
                    break;


                case CommandId.DriverInitialized:
                    retVal = OnDriverInitialized();
                    break;


                case CommandId.Link:
                    // A null or non-driver parameter is refused, since a linked null would fail
                    // every later broadcast.
                    IIsisDriver linkedDriver = obj as IIsisDriver;
                    if (linkedDriver == null)
                    {
                        throw new PixInvalidTypeException();
                    }
                    OnLink(linkedDriver);
                    break;


                case CommandId.Unlink:
                    // A null or non-driver parameter becomes null here and unlinks every driver.
                    IIsisDriver unlinkDriver = obj as IIsisDriver;
                    OnUnlink(unlinkDriver);
                    break;


                case CommandId.StartData:
                    OnStartData();
                    break;


                case CommandId.PutData:
                    IData data = obj as IData;
                    // A null buffer is allowed and passed on, but a non-null object of another
                    // type is refused.
                    if ((obj != null) && (data == null))
                    {
                        throw new PixInvalidTypeException();
                    }
                    retVal = OnPutData(data);
                    break;


                case CommandId.SetTag:
                    ITag tag = obj as ITag;
                    if (tag == null)
                    {
                        throw new PixInvalidTypeException();
                    }
                    OnSetTag(tag);
                    break;


                case CommandId.GetTag:
                    // An unboxing cast; a null or non-TagId parameter throws rather than reaching
                    // the Invalid check.
                    TagId tagId = (TagId)obj;
                    if (tagId == TagId.Invalid)
                    {
                        throw new PixInvalidTypeException();
                    }
                    retVal = OnGetTag(tagId);
                    break;


                case CommandId.GetDefaultTag:
                    TagId defaultTagId = (TagId)obj;
                    if (defaultTagId == TagId.Invalid)
                    {
                        throw new PixInvalidTypeException();
                    }
                    retVal = OnGetDefaultTag(defaultTagId);
                    break;

                case CommandId.TagExists:
                    TagId existsTagId = (TagId)obj;
                    if (existsTagId == TagId.Invalid)
                    {
                        throw new PixInvalidTypeException();
                    }
                    retVal = OnTagExists(existsTagId);
                    break;

                case CommandId.TagSaveValue:
                    // Unlike GetTag, TagId.Invalid is not rejected for save, restore and flush.
                    TagId saveTagId = (TagId)obj;
                    OnTagSaveValue(saveTagId);
                    break;


                case CommandId.TagRestoreValue:
                    TagId restoreTagId = (TagId)obj;
                    OnTagRestoreValue(restoreTagId);
                    break;


                case CommandId.TagFlushValue:
                    TagId flushTagId = (TagId)obj;
                    OnTagFlashValue(flushTagId);
                    break;


                case CommandId.CheckPage:
                    FeederType feeder = (FeederType)obj;
                    retVal = OnCheckPage(feeder);
                    break;


                case CommandId.GetDriverString:
                    int intDriverId = (int)obj;
                    retVal = OnGetDriverString(intDriverId);
                    break;


                case CommandId.TagSaveFileEx:
                    OnTagSaveFileEx((SaveTagParameters)obj);
                    break;


                case CommandId.TagRestoreFileEx:
                    OnTagRestoreFileEx((LoadTagParameters)obj);
                    break;


                case CommandId.GetLinkedDrivers:
                    retVal = OnGetLinkedDrivers();
                    break;


                case CommandId.StartPage:
                    OnStartPage();
                    break;


                case CommandId.EndPage:
                    OnEndPage();
                    break;


                case CommandId.StartStack:
                    OnStartStack();
                    break;


                case CommandId.EndStack:
                    OnEndStack();
                    break;


                case CommandId.StartZone:
                    OnStartZone();
                    break;


                case CommandId.EndZone:
                    OnEndZone();
                    break;


                case CommandId.ShowConfigurationDialog:
                    retVal = OnShowSettingsDialog((ConfigurationDialogParameter)obj);
                    break;


                case CommandId.GetDriverInfo:
                    retVal = OnGetDriverInformation();
                    break;


                case CommandId.GetSupportedTags:
                    // Matching platform returns cloned tags from this driver; otherwise
                    // OnGetSupportedTags is used, which returns null by default.
                    if ((IntPtr.Size == 4 && DriverInformation.DriverPlatform == DriverPlatform.Platform32Bit)
                        || (IntPtr.Size == 8 && DriverInformation.DriverPlatform == DriverPlatform.Platform64Bit))
                    {
                        retVal = OnGetTagList();
                    }
                    else
                    {
                        retVal = OnGetSupportedTags();
                    }
                    break;


                case CommandId.GetTagChoiceConfiguration:
                    TagId choiceConfigurationTagId = (TagId)obj;
                    if (choiceConfigurationTagId == TagId.Invalid)
                    {
                        throw new PixInvalidTypeException();
                    }
                    retVal = OnGetTagChoiceConfiguration(choiceConfigurationTagId);
                    break;


                case CommandId.GetTagChoice:
                    TagId choiceTagId = (TagId)obj;
                    if (choiceTagId == TagId.Invalid)
                    {
                        throw new PixInvalidTypeException();
                    }
                    retVal = OnGetTagChoice(choiceTagId);
                    break;


                case CommandId.ForwardTags:
                    OnForwardTags();
                    break;


                case CommandId.UnloadDriver:
                    // The driver disposes itself; OnEnd and tracing still run afterwards in
                    // PixMain, and later commands throw from CheckDisposed.
                    Dispose();
                    break;


                case CommandId.CustomCommand:
                    CustomCommand customCommand = (CustomCommand)obj;
                    OnCustomCommand(customCommand);
                    break;


                default:
                    // Commands without a case here, including all end commands, are passed to
                    // linked drivers unchanged.
                    retVal = SendToLinkedDrivers(commandId, obj);
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Function implementing the actions that is ought to be done when leaving a PixMain function
        /// of a driver implementation.
        /// </summary>
        /// <param name="commandId">The command that is to be executed in this PixMain call.</param>
        /// <param name="obj">Parameter supplied with a command.</param>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual void OnEnd(CommandId commandId, object obj)
        {
            // Empty implementation
        }

        /// <summary>
        /// Sets the specified tag and forwards it to linked drivers.
        /// </summary>
        /// <param name="tag">The tag that is set.</param>
        /// <remarks>Documented by Dev04, 2010-03-12</remarks>
        protected virtual void OnSetTag(ITag tag)
        {
            // Only tags already held by this driver are updated; an unknown tag is not added to
            // the list.
            ITag cachedTag = FindTag(tag.TagId);
            if (cachedTag != null)
            {
                cachedTag.CopyValuesFrom(tag);
            }

            // Tags in the duplex-interleave id range are kept by this driver and not passed on;
            // all other tags go to linked drivers.
            if ((tag.TagId < TagId.DuplexInterleaveOnDeskew) ||
                (tag.TagId > TagId.DuplexInterleaveExtension4))
            {
                SendToLinkedDrivers(CommandId.SetTag, tag);
            }
        }

        /// <summary>
        /// Gets the tag information.
        /// </summary>
        /// <param name="tagId">TagId of the tag of which information should be retrieved.</param>
        /// <returns>Tag that has its information filled in</returns>
        /// <remarks>
        /// Added clone verification to confirm that object filled with current data is returned
        /// Documented Dev02, 2012-10-18
        /// </remarks>
        protected virtual ITag OnGetTag(TagId tagId)
        {
            ITag tag = FindTag(tagId);

            if (tag == null)
            {
                throw new PixNotSupportedTagException(tagId);
            }

            // A clone is returned so callers cannot change the cached tag without SetTag.
            return (ITag)tag.Clone();
        }

        /// <summary>
        /// Gets the default tag information.
        /// </summary>
        /// <param name="tagId">TagId of the tag of which information should be retrieved.</param>
        /// <returns>Tag that has it's information filled in.</returns>
        /// <remarks>Documented by Dev04, 2010-03-12</remarks>
        protected virtual ITag OnGetDefaultTag(TagId tagId)
        {
            // Left as not implemented method to Wrapper.
            throw new PixNotImplementedException();
        }

        /// <summary>
        /// Gets the tags supported in this driver as a result of OBTAIN/SetTag operations.
        /// </summary>
        /// <returns>Lasted driver tags collection.</returns>
        /// <remarks>Documented by Dev03, 2010-04-22</remarks>
        protected virtual List<ITag> OnGetSupportedTags()
        {
            return null;
        }

        /// <summary>
        /// Gets the status of the feeder.
        /// </summary>
        /// <param name="type">The type of the feeder.</param>
        /// <returns>Feeder status.</returns>
        /// <remarks>Documented by Dev04, 2010-03-12</remarks>
        protected virtual StackPage OnCheckPage(FeederType type)
        {
            // This method is virtual to enable optional use of this function!
            return StackPage.Unknown;
        }

        /// <summary>
        /// Driver facility to get driver string from .DLL. If no string is found an empty string  
        /// with 'no message' is returned. String indices are devided into System/User Error strings.
        /// User Error strings indices are 0...xxx, System Error strings are starting at 10000.
        /// System Error strings are defined inside PixCore.
        /// </summary>
        /// <param name="stringId">Driver string id as defined in the driver .rc file.</param>
        /// <returns>Driver string as it was defined in .rc files.</returns>
        /// <exception cref="PixNotImplementedException"/> 
        /// <remarks>Documented by Dev04, 2010-03-12</remarks>
        protected virtual string OnGetDriverString(int stringId)
        {
            // This method is virtual to enable optional use of this function!
            throw new PixNotImplementedException();
        }

        /// <summary>
        /// Saves tag settings and other generic values for later use with ISIS DS TAG-WIN-DERIVED-EX-SAVE-FILE-INVOKE-CALLBACK feature.
        /// </summary>
        /// <param name="saveParams">Save file generic parameters passed into driver from UI application.</param>
        /// <exception cref="PixNotImplementedException"/>
        /// <remarks>Documented by Dev01, 2010-03-12</remarks>
        protected virtual void OnTagSaveFileEx(SaveTagParameters saveParams)
        {
            throw new PixNotImplementedException();
        }

        /// <summary>
        /// Restores tag settings and other generic values for later use with ISIS DS TAG-WIN-DERIVED-EX-SAVE-FILE-INVOKE-CALLBACK feature.
        /// </summary>
        /// <param name="loadParams">Load file generic parameters passed into driver from UI application.</param>
        /// <exception cref="PixNotImplementedException"/>
        /// <remarks>Documented by Dev01, 2010-03-12</remarks>
        protected virtual void OnTagRestoreFileEx(LoadTagParameters loadParams)
        {
            throw new PixNotImplementedException();
        }

        /// <summary>
        /// Checks if the tag has been set in the driver.
        /// </summary>
        /// <param name="tagId">TagId of the tag of which information should be retrieved.</param>
        /// <returns>True - if tag has been initialized.</returns>
        /// <remarks>Documented by Dev04, 2010-03-12</remarks>
        protected virtual bool OnTagExists(TagId tagId)
        {
            /* Default implementation, driver developer may supply different checks for if the
             * tag exists or not. Changes should affect only visibility of tags, allowed tag 
             * value. Command is not supposed to create tags. */

            ITag tag = FindTag(tagId);

            if (tag == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the initialization state of the driver.
        /// </summary>
        /// <returns>True - if driver is initialized.</returns>
        /// <remarks>
        /// Documented by Dev02, 2012-02-23
        /// </remarks>
        protected virtual bool OnDriverInitialized()
        {
            bool initialized = m_Initialized;

            return initialized;
        }

        /// <summary>
        /// Saves the specified tags current setting.
        /// </summary>
        /// <param name="tagId">The id of the tag to be saved.</param>
        /// <remarks>Documented by Dev04, 2010-03-12</remarks>
        protected virtual void OnTagSaveValue(TagId tagId)
        {
            // This method is virtual to enable optional use of this function!
            throw new PixNotImplementedException();
        }

        /// <summary>
        /// Flushes the specified tags current setting.
        /// </summary>
        /// <param name="tagId">The id of the tag to be flushed.</param>
        /// <remarks>Documented by Dev04, 2010-03-12</remarks>
        protected virtual void OnTagFlashValue(TagId tagId)
        {
            // This method is virtual to enable optional use of this function!
            throw new PixNotImplementedException();
        }

        /// <summary>
        /// Restores the specified tags saveed setting.
        /// </summary>
        /// <param name="tagId">The id of the tag to be restored.</param>
        /// <remarks>Documented by Dev04, 2010-03-12</remarks>
        protected virtual void OnTagRestoreValue(TagId tagId)
        {
            // This method is virtual to enable optional use of this function!
            throw new PixNotImplementedException();
        }

        /// <summary>
        /// Searches for the tag with passed id.
        /// </summary>
        /// <param name="tagId">The id of a tag to search for.</param>
        /// <returns>Current tag.</returns>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual ITag FindTag(TagId tagId)
        {
            foreach (ITag discoveredTag in m_Tags)
            {
                if (tagId == discoveredTag.TagId)
                {
                    return discoveredTag;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the information on this driver.
        /// </summary>
        /// <returns>Returns the specified driver information object.</returns>
        /// <remarks>Documented by Dev05, 2009-01-20</remarks>
        protected virtual IIsisDriverInformation OnGetDriverInformation()
        {
            return DriverInformation;
        }        
        
        /// <summary>
        /// Gets the tag list from driver back to Wrapper
        /// </summary>
        /// <returns>Current content of driver tag list.</returns>
        /// <remarks>Documented by Dev02, 2009-02-09</remarks>
        /// <remarks>
        /// Added check to return copy of current tag list to let Wrapper read the content of list.
        /// Documented by Dev02, 2012-10-30
        /// </remarks>
        protected virtual ICollection<ITag> OnGetTagList()
        {
            // Tags are cloned so the caller cannot change this driver's cached tags.
            List<ITag> tagList = new List<ITag>();
            
            foreach (ITag tag in m_Tags)
            {
                tagList.Add((ITag)tag.Clone());
            }

            return tagList;
        }

        /// <summary>
        /// Gets the choice configuration.
        /// </summary>
        /// <param name="tagId">The id of the scanner setting to get configuration for.</param>
        /// <returns>The choice configuration.</returns>
        /// <remarks>Documented by Dev04, 2010-03-12</remarks>
        protected virtual IChoice OnGetTagChoiceConfiguration(TagId tagId)
        {
            // This method is virtual to enable optional use of this function!
            throw new PixNotImplementedException();
        }

        /// <summary>
        /// Gets the TagId choice.
        /// </summary>
        /// <param name="tagId">The id of the setting to get choice for.</param>
        /// <returns>The choice itself.</returns>
        /// <remarks>Documented by Dev04, 2010-03-12</remarks>
        protected virtual IChoiceItem OnGetTagChoice(TagId tagId)
        {
            // This method is virtual to enable optional use of this function!
            throw new PixNotImplementedException();
        }

        /// <summary>
        /// Traces ISIS driver commands when needed, creates comment which includes
        /// some extra information about the driver (useful if user has more than
        /// one drivers and is being traced).
        /// </summary>
        /// <param name="tracer">Instance of the tracer object</param>
        /// <param name="commandId">Command id passed</param>
        /// <param name="commentForValue">Comment for parameter or return value</param>
        /// <param name="value">Value to be traced</param>
        /// <remarks>Documented by Dev02, 2012-02-10</remarks>
        protected virtual void Trace(ZaldeRixTracer tracer, CommandId commandId, string commentForValue, 
                                    object value)
        {
            if (tracer.Enabled())
            {
                // Byte tags longer than 1000 are traced by id and length only, keeping large
                // buffers out of the trace.
                if (value is Tag<byte>
                    && ((Tag<byte>)value).Length > 1000)
                {
                    string tagVak = "TagId: " + ((Tag<byte>)value).TagId.ToString()
                        + ", length: " + ((Tag<byte>)value).Length.ToString();

                    tracer.Info("ISISDriver = {0} CommandID = {1} {2} = {3}",
                                DriverInformation == null ? "no driver info" : DriverInformation.Name,
                                commandId.ToString(), commentForValue, tagVak);
                }
                else
                {
                    tracer.Info("ISISDriver = {0} CommandID = {1} {2} = {3}",
                                DriverInformation == null ? "no driver info" : DriverInformation.Name,
                                commandId.ToString(), commentForValue, value == null ? "null" : value.ToString());
                }
            }
        }

        /// <summary>
        /// Traces command call begin.
        /// </summary>
        /// <param name="commandId">Id of the command.</param>
        /// <param name="parameter">Parameter of the command.</param>
        /// <remarks>Documented by Dev02, 2009-02-10</remarks>
        private void TraceBegin(CommandId commandId, object parameter)
        {
            Trace(PixIsisTracer.Trace, commandId, "Param", parameter);
        }

        /// <summary>
        /// End tracing of the command call.
        /// </summary>
        /// <param name="commandId">Id of the command.</param>
        /// <param name="returnValue">Value returned by the command.</param>
        /// <remarks>Documented by Dev02, 2009-02-10</remarks>
        private void TraceEnd(CommandId commandId, object returnValue)
        {
            Trace(PixIsisTracer.Trace, commandId, "Return", returnValue);
        }

        /// <summary>
        /// Comparer class to find a particular tag from the list when using a binary search.
        /// </summary>
        /// <remarks>Documented by Dev02, 2010-04-22</remarks>
        private class TagSearcher : IComparer<ITag>
        {
            private TagId m_TagId;

            public TagSearcher(TagId tagId)
            {
                m_TagId = tagId;
            }

            #region IComparer<ITag> Members

            public int Compare(ITag x, ITag y)
            {
                // Compares only x with the searched id and ignores y, so it suits a search where x
                // is the list element.
                return x.TagId - m_TagId;
            }

            #endregion
        }

        #endregion
    }
}
