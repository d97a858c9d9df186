using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;


namespace ZaldeRix.PixCore
{
    /// <summary>
    /// Main scanning functionality wrapper class. Enables scanning/configuration/scanner's status
    /// synchronized functionality. Places a base abstraction layer between UI and ISIS functionality.
    /// </summary>
    /// <remarks>Documented by Dev04, 2010-02-23</remarks>
    public sealed class BaseIsisDriver : DisposableObject
    {
        #region private fields

        /// <summary>
        /// ISIS driver instance.
        /// </summary>
        private IIsisDriver m_Driver;

        #endregion

        #region public interface

        #region contructor(s) and co.

        /// <summary>
        /// Main constructor of BaseIsisDriver class.
        /// </summary>
        /// <param name="driver">Driver to use.</param>
        /// <remarks>Documented by Dev04, 2010-02-23</remarks>
        public BaseIsisDriver(IIsisDriver driver)
        {
            m_Driver = driver;
            // Every construction through this overload sends Initialize with null settings to the
            // driver immediately.
            Initialize(null);
        }

        /// <summary>
        /// Constructor of BaseIsisDriver class.
        /// </summary>
        /// <param name="driver">Driver to use.</param>
        /// <param name="initialize">Parameter for driver initialization.</param>
        /// <remarks>Documented by Dev04, 2010-02-23</remarks>
        public BaseIsisDriver(IIsisDriver driver, object initialize)
        {
            m_Driver = driver;
            Initialize(initialize);
        }

        /// <summary>
        /// Driver initialization switch choice constructor.
        /// </summary>
        /// <param name="driver">Driver to use.</param>
        /// <param name="delayInitialize">
        /// If true no initialization is typed in for driver. Initialization is typed in manually 
        /// after driver is constructed. If false driver is automaticaly initialized after it is 
        /// constructed.
        /// </param>
        /// <remarks>Documented by Dev04, 2011-03-22</remarks>
        public BaseIsisDriver(IIsisDriver driver, bool delayInitialize)
        {
            m_Driver = driver;
            // With delayed initialization the caller must call Initialize before any command that
            // checks it, or the driver throws PixDriverNotInitializedException.
            if (!delayInitialize)
            {
                Initialize(null);
            }
        }

        #endregion

        /// <summary>
        /// Gets the supported tags.
        /// </summary>
        /// <value>The supported tags.</value>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public IList SupportedTags
        {
            get
            {
                CheckDisposed();
                // The result is either a list of cloned tags or, when the driver's platform
                // differs from the current process, whatever OnGetSupportedTags returns, which may
                // be null.
                return (IList)m_Driver.PixMain(CommandId.GetSupportedTags, null);
            }
        }

        /// <summary>
        /// Initialize the driver with settings.
        /// </summary>
        /// <remarks>Documented by Dev04, 2009-02-18</remarks>
        public void Initialize(object settings)
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.Initialize, settings);
        }

        /// <summary>
        /// Links the specified driver.
        /// </summary>
        /// <param name="driver">Driver to be linked.</param>
        /// <remarks>Documented by Dev04, 2010-02-23</remarks>
        public void Link(IIsisDriver driver)
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.Link, driver);
        }

        /// <summary>
        /// Unlinks the specified driver.
        /// </summary>
        /// <param name="driver">Driver to be unlinked.</param>
        /// <remarks>Documented by Dev04, 2010-02-23</remarks>
        public void Unlink(IIsisDriver driver)
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.Unlink, driver);
        }

        /// <summary>
        /// Checks if any paper is in the feeder.
        /// </summary>
        /// <param name="feeder">The feeder to check the presence of paper in.</param>
        /// <returns></returns>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public StackPage CheckPage(FeederType feeder)
        {
            CheckDisposed();
            return (StackPage)m_Driver.PixMain(CommandId.CheckPage, feeder);
        }

        /// <summary>
        /// Gets the driver string.
        /// </summary>
        /// <param name="id">The driver string identifier.</param>
        /// <returns>Specified driver string.</returns>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public string GetDriverString(int id)
        {
            CheckDisposed();
            return (string)m_Driver.PixMain(CommandId.GetDriverString, id);
        }

        /// <summary><para>Tag save file function with additional generic parameters.</para></summary>
        /// <param name="saveParams">The parameters used with the 'save' function as the call in time.</param>
        /// <param name="saveFunc">Function call procedure used in users 'save' function procedure.</param>
        /// <seealso cref="TagSaveFileEx"/>
        /// <seealso cref="SaveTagParameters"/>
        /// <example>
        /// <code>
        /// public void TagSaveFileEx()
        /// {
        ///     int intagSaveExValue = 1;
        ///     string inTagSaveExString = "TästäJokinMerkkijono";
        ///     TagSaveFileEx(new Arrangement3(intagSaveExValue, inTagSaveExString), TagSaveExFunction);
        /// }
        /// 
        /// public void TagSaveExFunction(object obj)
        /// {
        ///    if ((int)((Arrangement3)obj).m_First == 1 && (string)((Arrangement3)obj).m_Second == "TästäJokinMerkkijono")
        ///    {
        ///        IisTrace.Info("TagSaveExFunction Testing SUCCEEDED!");
        ///    }
        ///    else
        ///    {
        ///        IisTrace.Info("TagSaveExFunction tesing DID NOT SUCCEEDED!");
        ///    }
        /// }
        /// 
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public void TagSaveFileEx(object saveParams, SaveTagParameters.Save saveFunc)
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.TagSaveFileEx, new SaveTagParameters(saveParams, saveFunc));
        }

        /// <summary>
        /// Tag restore file function with additional generic parameters.
        /// </summary>
        /// <param name="loadParams">The parameters used with the 'load' function as the call in time.</param>
        /// <param name="loadFunc">The delegate of function used in users 'load' function procedure.</param>
        /// <seealso cref="TagSaveFileEx"/>
        /// <seealso cref="SaveTagParameters"/>
        /// <example>
        /// <code>
        /// public void TagRestoreFileEx()
        /// {
        ///     int intagRestoreExValue = 1;
        ///     string inTagRestoreExString = "TestString";
        ///     TagRestoreFileEx(new Arrangement3(intagRestoreExValue, inTagRestoreExString), TagRestoreExFunction);
        /// }
        /// 
        /// public void TagRestoreExFunction(object obj)
        /// {
        ///    if((int)((object[]) obj)[0] == 1 && (string)((object[]) obj)[1] == "TestString")
        ///    {
        ///        IisTrace.Info("TagRestoreExFunction Testing SUCCEEDED!");
        ///    }
        ///    else
        ///    {
        ///        IisTrace.Info("TagRestoreExFunction tesing DID NOT SUCCEEDED!");
        ///    }
        /// }
        /// </code>
        /// </example>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public void TagRestoreFileEx(object loadParams, LoadTagParameters.Load loadFunc)
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.TagRestoreFileEx, new LoadTagParameters(loadParams, loadFunc));
        }

        /// <summary>
        /// Gets the list of drivers linked with this driver.
        /// </summary>
        /// <value>A collection of linked drivers with this driver.</value>
        /// <remarks>Documented by Dev04, 2010-02-23</remarks>
        public ICollection<IIsisDriver> LinkedDrivers
        {
            get
            {
                CheckDisposed();
                return (ICollection<IIsisDriver>)m_Driver.PixMain(CommandId.GetLinkedDrivers, null);
            }
        }

        /// <summary>
        /// Gets or sets the driver object in the wrapper.
        /// </summary>
        /// <value>
        /// The driver.
        /// </value>
        public IIsisDriver Driver
        {
            get { return m_Driver; }
            // Replacing the driver does not dispose the previous one, and Dispose only disposes
            // the instance held at that time.
            set { m_Driver = value; }
        }

        /// <summary>
        /// Driver initialized flag.
        /// </summary>
        /// <value>
        /// True - driver is initialized, otherwise - false.
        /// </value>
        /// <remarks>Documented by Dev04, 2010-02-23</remarks>
        public bool DriverInitialized
        {
            get
            {
                CheckDisposed();
                return (bool)m_Driver.PixMain(CommandId.DriverInitialized, null);
            }
        }

        /// <summary>
        /// Gets the driver information.
        /// </summary>
        /// <value>Information about the driver (mode information).</value>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public IIsisDriverInformation DriverInfo
        {
            get
            {
                CheckDisposed();
                return (IIsisDriverInformation)m_Driver.PixMain(CommandId.GetDriverInfo, null);
            }
        }

        /// <summary>
        /// Starts the scanning process.
        /// </summary>
        /// <remarks>Documented by Dev04, 2009-02-19</remarks>
        public void Run()
        {
            CheckDisposed();
            // Starts the nested command sequence at StartStack; the private Run walks inward one
            // command id at a time until StartZone.
            Run(CommandId.StartStack);
        }

        /// <summary>
        /// Sets a tag.
        /// </summary>
        /// <param name="tag">The tag to be set.</param>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public void SetTag(ITag tag)
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.SetTag, tag);
        }

        /// <summary>
        /// Gets a tag.
        /// </summary>
        /// <param name="tagId">The id of the tag to obtain.</param>
        /// <returns>A copy of the specified tag.</returns>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public ITag GetTag(TagId tagId)
        {
            CheckDisposed();
            return (ITag)m_Driver.PixMain(CommandId.GetTag, tagId);
        }

        /// <summary>
        /// Creates a custom command with preparison.
        /// </summary>
        /// <param name="command">A command with the parameters for programming user settings.</param>
        /// <seealso cref="CustomCommand"/>
        public void SendCustomCommand(CustomCommand command)
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.CustomCommand, command);
        }

        /// <summary>
        /// Gets the default tag.
        /// </summary>
        /// <param name="tagId">The id of the tag to obtain.</param>
        /// <returns>A copy of the specified tag.</returns>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public ITag GetDefaultTag(TagId tagId)
        {
            CheckDisposed();
            return (ITag)m_Driver.PixMain(CommandId.GetDefaultTag, tagId);
        }

        /// <summary>
        /// Gets the existance of the tag.
        /// </summary>
        /// <param name="tagId">The TagId of the tag to obtain.</param>
        /// <returns>Existance of the the tag</returns>
        /// <remarks>Documented by Dev02, 2010-05-17</remarks>
        public bool TagExists(TagId tagId)
        {
            CheckDisposed();
            return (bool)m_Driver.PixMain(CommandId.TagExists, tagId);
        }

        /// <summary>
        /// Saves a tag in a file.
        /// </summary>
        /// <param name="tagId">The id of the tag to save.</param>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public void SaveTagValue(TagId tagId)
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.TagSaveValue, tagId);
        }

        /// <summary>
        /// Restores saved tag settings.
        /// </summary>
        /// <param name="tagId">The id of the tag to restore.</param>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public void RestoreTagValue(TagId tagId)
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.TagRestoreValue, tagId);
        }

        /// <summary>
        /// Flushes a tag.
        /// </summary>
        /// <param name="tagId">The id of the tag to flush.</param>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public void FlushTagValue(TagId tagId)
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.TagFlushValue, tagId);
        }

        /// <summary>
        /// Gets the configuration of allowed choices for a particular setting.
        /// </summary>
        /// <param name="tagId">The id of the tag to obtain allowed choices configuration for.</param>
        /// <returns>The configuration of allowed choices for a particular setting.</returns>
        /// <remarks>Documented by Dev04, 2009-02-09</remarks>
        public IChoice GetChoiceConfiguration(TagId tagId)
        {
            // Unlike the other members this call does not check whether the wrapper is disposed,
            // so after disposal it fails on a null driver instead.
            return (IChoice)m_Driver.PixMain(CommandId.GetTagChoiceConfiguration, tagId);
        }

        /// <summary>
        /// Gets ready to use allowed values for the particular tag.
        /// </summary>
        /// <param name="tagId">TagId of the tag to get allowed values for.</param>
        /// <returns>ChoiceItem consisting of all allowed values for the tag.</returns>
        /// <remarks>Documented by Dev04, 2009-09-24</remarks>
        public IChoiceItem GetChoice(TagId tagId)
        {
            return (IChoiceItem)m_Driver.PixMain(CommandId.GetTagChoice, tagId);
        }

        /// <summary>
        /// Shows the device configuration dialog.
        /// </summary>
        /// <param name="parameter">The parameters used in showing the configuration dialog.</param>
        /// <returns>The returned OK or Caneal value.</returns>
        /// <remarks>Documented by Dev05, 2009-01-20, optimized by Dev05, 2009-02-24</remarks>
        public DialogResult ShowConfigurationDialog(ConfigurationDialogParameter parameter)
        {
            CheckDisposed();
            return (DialogResult)m_Driver.PixMain(CommandId.ShowConfigurationDialog, parameter);
        }
        #endregion


        #region protected and private parts

        #region protected part of .Net class pattern

        /// <summary>
        /// Dispose class resources.
        /// </summary>
        /// <param name="disposing">
        /// True - if managed resources should be colseted too, otherwise base object is cleaning for GC.
        /// </param>
        /// <remarks>Documented by Dev04, 2008-10-29</remarks>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The driver is disposed only on explicit disposal; from the finalizer the
                    // reference is only dropped.
                    m_Driver.Dispose();
                }

                m_Driver = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Starts data transceiving.
        /// </summary>
        /// <remarks>Documented by Dev04, 2010-02-23</remarks>
        private void StartData()
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.StartData, null);
        }

        /// <summary>
        /// Put data buffer through write operation.
        /// </summary>
        /// <param name="data">Data buffer.</param>
        /// <returns>True - success</returns>
        /// <remarks>Documented by Dev04, 2010-02-23</remarks>
        private bool PutData(IData data)
        {
            CheckDisposed();
            return (bool)m_Driver.PixMain(CommandId.PutData, data);
        }

        /// <summary>
        /// Forwards tags.
        /// </summary>
        /// <remarks>Documented by Dev04, 2010-02-23</remarks>
        private void ForwardTags()
        {
            CheckDisposed();
            m_Driver.PixMain(CommandId.ForwardTags, null);
        }

        /// <summary>
        /// Run command routine.
        /// </summary>
        /// <param name="command">Command id.</param>
        /// <remarks>Documented by Dev04, 2010-02-23</remarks>
        private void Run(CommandId command)
        {
            CheckDisposed();

            Exception exception = null;

            // The start command is sent outside the try, so if it throws no matching end command
            // is sent for this level.
            m_Driver.PixMain(command, null);

            try
            {
                if (command == CommandId.StartZone)
                {
                    // One 32000-byte buffer is reused for every PutData call; PassedDataSize is
                    // reset to the full size before each further call since the receiver may
                    // change it.
                    BaseData data = new BaseData(new byte[32000], 32000);

                    // Tags are forwarded before data starts so linked drivers receive the settings
                    // for this zone first.
                    ForwardTags();
                    StartData();
                    // Data is pushed until the driver chain returns false; a driver with no linked
                    // drivers returns true, so the loop ends only through a false or an exception.
                    while (PutData(data))
                    {
                        data.PassedDataSize = 32000;
                    }
                }
                else
                {
                    // Relies on the CommandId order: the next inner start command has the value
                    // one higher than this one, ending at StartZone.
                    Run(command + 1);
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                try
                {
                    // Relies on each end command being its start command plus 32, so every started
                    // level is ended even when an inner level failed.
                    m_Driver.PixMain(command + 32, null);
                }
                catch (Exception ex)
                {
                    // The first exception wins; an error from the end command is kept only when
                    // the inner scan succeeded.
                    if (exception == null)
                    {
                        exception = ex;
                    }
                }
            }

            if (exception != null)
            {
                // Rethrowing the saved object resets its stack trace to this point.
                throw exception;
            }
        }

        #endregion

        #endregion
    }
}
