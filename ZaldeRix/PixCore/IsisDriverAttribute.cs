using System;



namespace ZaldeRix.PixCore
{   
    /// <summary>
    /// Attribute class representing the driver type.
    /// </summary>
    /// <remarks>Documented by Dev02, 2008-11-05</remarks>
    public class IsisDriverAttribute : Attribute
    {
        /// <summary>
        /// The description of the driver.
        /// </summary>
        private string m_Description;

        /// <summary>
        /// The type of the driver.
        /// </summary>
        private DriverType m_DrvType;

        #region public and internal parts

        /// <summary>
        /// Initializes a new instance of the IsisDriverAttribute class.
        /// Custom attribute to use with driver classes.
        /// </summary>
        /// <param name="description">The description of the driver</param>
        /// <param name="drvType">The type of the driver.</param>
        /// <remarks>Documented by Dev02, 2008-11-05</remarks>
        public IsisDriverAttribute(string description, DriverType drvType)
        {
            // Only the description is used when DriverInformation is built; the driver type there
            // is always Filter, not this value.
            m_Description = description;
            m_DrvType = drvType;
        }

        /// <summary>
        /// Gets the description of the driver.
        /// </summary>
        public string Description
        {
            get { return m_Description; }
        }

        /// <summary>
        /// Gets the type of the driver.
        /// </summary>
        public DriverType DrvType
        {
            get { return m_DrvType; }
        }
        #endregion
    }
}
