/*
 * Shows up to four distances, each as a text box paired with a NumericUpDown, plus a combo box
 * that picks the display unit. Text typed into a box is parsed as a distance (with its own unit)
 * or as a bare number in the combo unit. The matching spinner is then reconfigured and set, and
 * the result is stored in one of the m_DistanceN fields. Spinner changes flow back the other way
 * into the text box and field. A unit change converts all four values through
 * PixIpDistanceConverter, using XResolution for pixel conversions. Two flags guard re-entry:
 * m_InternalCalculations silences the handlers during programmatic updates, and m_InternalChanging
 * silences CoordinatesChanged, which fires only when the unit or a distance differs from the last
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    #region CustomCoordinatesControl

    /// <summary>
    /// CustomCoordinatesControl
    /// </summary>
    internal class CustomCoordinatesControl : UserControl
    {
        #region private data

        /// <summary>
        /// Upper bound for every spinner. When XResolution is positive it is scaled by the unit's
        /// per-inch factor, so it is 5000 inches in the spinner's unit; for example millimetres get
        /// 5000 * 25.4 = 127000. Without a resolution it is a flat 5000 in any unit.
        /// </summary>
        private const int m_MaxImageHeight = 5000;
        /// <summary>
        /// Reference widths and left positions for the layout in CustomCoordinatesControl_Resize.
        /// Any width beyond the reference width is shared out among the columns as offsets.
        /// </summary>
        private const int m_DefaultControlSize = 320;
        private const int m_DefaultLeftTextPosition = 89;
        private const int m_DefaultLeftUpDownPosition = 140;
        private const int m_DefaultLeftLabelPosition = 158;
        private const int m_DefaultLeftText3Position = 249;
        /// <summary>
        /// Unit the spinner values are currently expressed in. During a combo change it still holds
        /// the old unit until all conversions are done, because ChangeUnits and NormalizeValues
        /// read it as the source unit.
        /// </summary>
        private PixIpDistanceUnit m_Units;
        /// <summary>
        /// Pixels-per-inch factor used for pixel conversions. Zero or less turns off unit
        /// conversion on a combo change and removes resolution scaling from the spinner ranges.
        /// </summary>
        private double m_XResolution;
        /// <summary>
        /// While true, the combo, spinner and text handlers return at once, so programmatic changes
        /// to SelectedItem, Value or Text do not recurse into validation or conversion.
        /// </summary>
        private bool m_InternalCalculations;
        /// <summary>
        /// While true, OnCoordinatesChanged does nothing, so a batch of updates does not raise a
        /// series of partial events.
        /// </summary>
        private bool m_InternalChanging;
        private bool m_Expanded;

        /// <summary>
        /// Snapshot of the values last reported through CoordinatesChanged (or last set by
        /// SetCoordinates). It is compared against the current fields to decide whether the event
        /// is due.
        /// </summary>
        private PixIpDistance m_PreviousDistance1;
        private PixIpDistance m_PreviousDistance2;
        private PixIpDistance m_PreviousDistance3;
        private PixIpDistance m_PreviousDistance4;
        private PixIpDistanceUnit m_PreviousUnit;

        /// <summary>
        /// Backing list for the unit combo box. It is also searched in SetCoordinates to find the
        /// item for an incoming unit.
        /// </summary>
        private readonly List<DistanceUnit> m_ComboBoxItems = new List<DistanceUnit>();

        /// <summary>
        /// Combo items pairing a unit with its localized display text. SelectedItem is compared by
        /// these instances, so the same objects are reused rather than recreated.
        /// </summary>
        private readonly DistanceUnit UnitCms=
            new DistanceUnit(PixIpDistanceUnit.Centimeter, Resources.Cm);

        private readonly DistanceUnit UnitInches =
            new DistanceUnit(PixIpDistanceUnit.Inch, Resources.Inches);

        private readonly DistanceUnit UnitMms =
            new DistanceUnit(PixIpDistanceUnit.Millimeter, Resources.Mm);

        private readonly DistanceUnit UnitPixels =
            new DistanceUnit(PixIpDistanceUnit.Pixel, Resources.Pixels);

        private readonly DistanceUnit UnitPoints =
            new DistanceUnit(PixIpDistanceUnit.Point, Resources.Points);
        #endregion

        #region constructror

        public CustomCoordinatesControl()
        {
            // Must run first: it creates comboBoxUnits and the other child controls that the
            // following lines touch.
            InitializeComponent();

            m_ComboBoxItems.Add(UnitCms);
            m_ComboBoxItems.Add(UnitInches);
            m_ComboBoxItems.Add(UnitMms);
            m_ComboBoxItems.Add(UnitPixels);
            m_ComboBoxItems.Add(UnitPoints);

            // Binds the list. SetComboboxDataSourse clears m_InternalCalculations on exit, so the
            // flag is raised again on the next line.
            SetComboboxDataSourse();

            // Keeps comboBoxUnits_SelectedIndexChanged from converting values while the initial
            // unit is selected.
            m_InternalCalculations = true;
            XResolution = 0.0;
            m_Units = UnitInches.Unit;
            comboBoxUnits.SelectedItem = UnitInches;
            // Reads comboBoxUnits.SelectedItem, so it has to follow the selection of inches. With
            // XResolution at 0 the ranges are unscaled.
            ConfigureUpDowns();
            m_InternalCalculations = false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// SetComboboxDataSourse static helper function
        /// </summary>
        private void SetComboboxDataSourse()
        {
            // Rebinding raises SelectedIndexChanged, which would otherwise run a unit conversion
            // against half-built state.
            m_InternalCalculations = true;
            // Clearing the source first forces a fresh binding even when the same list instance is
            // assigned again.
            comboBoxUnits.DataSource = null;
            comboBoxUnits.DataSource = m_ComboBoxItems;
            comboBoxUnits.DisplayMember = "Name";
            comboBoxUnits.ValueMember = "Unit";
            m_InternalCalculations = false;
        }

        /// <summary>
        /// InitControl 
        /// </summary>
        /// <param name="name"> name</param>
        /// <param name="numUpDown"> Control</param>
        /// <param name="txtBox">Control</param>
        /// <param name="label">Control</param>
        private static void InitControl(string name, Control numUpDown, Control txtBox, Control label)
        {
            // A null or empty name hides the whole row: label, text box and spinner. A later
            // non-empty name only sets the label text and does not make the row visible again.
            if (string.IsNullOrEmpty(name))
            {
                label.Visible = txtBox.Visible = numUpDown.Visible = false;
            }
            else
            {
                label.Text = name;
            }
        }
        #endregion

        #region public data

        /// <summary>
        /// Chooses how each spinner's Minimum is set in ConfigureUpDown. It is read each time
        /// ranges are configured, so a change takes effect at the next SetCoordinates, unit change
        /// or text validation.
        /// </summary>
        public UpDownMinimumValueState Distance1MinimumValueState { get; set; } = UpDownMinimumValueState.NegativeNotAllowed;
        public UpDownMinimumValueState Distance2MinimumValueState { get; set; } = UpDownMinimumValueState.NegativeNotAllowed;
        public UpDownMinimumValueState Distance3MinimumValueState { get; set; } = UpDownMinimumValueState.NegativeNotAllowed;
        public UpDownMinimumValueState Distance4MinimumValueState { get; set; } = UpDownMinimumValueState.NegativeNotAllowed;

        /// <summary>
        /// Current value of each row. Handlers replace these whole through ref parameters, and the
        /// Distance properties return them.
        /// </summary>
        PixIpDistance m_Distance1 = new PixIpDistance(0, PixIpDistanceUnit.Inch);
        PixIpDistance m_Distance2 = new PixIpDistance(0, PixIpDistanceUnit.Inch);
        PixIpDistance m_Distance3 = new PixIpDistance(0, PixIpDistanceUnit.Inch);
        PixIpDistance m_Distance4 = new PixIpDistance(0, PixIpDistanceUnit.Inch);

        /// <summary>
        /// Get coordinates of the First point
        /// </summary>
        public PixIpDistance Distance1 { get { return m_Distance1; } }

        /// <summary>
        /// Get coordinates of the Second point
        /// </summary>
        public PixIpDistance Distance2 { get { return m_Distance2; } }

        /// <summary>
        /// Get coordinates of the Third point (enlarged form only)
        /// </summary>
        public PixIpDistance Distance3 { get { return m_Distance3; } }

        /// <summary>
        /// Get coordinates of the Fourth point (enlarged form only)
        /// </summary>
        public PixIpDistance Distance4 { get { return m_Distance4; } }

        /// <summary>
        /// Get/set coordinates of the Custom Dialog resolution
        /// </summary>
        public double XResolution
        {
            // Setting this only stores the value. Spinner ranges pick it up the next time they are
            // configured.
            get { return m_XResolution; }
            set { m_XResolution = value; }
        }

        /// <summary>
        /// Enables or disables the Second, Third and Fourth points
        /// </summary>
        public bool SeparateValues
        {
            set
            {
                // Write-only switch for rows two to four. Row one is left as it is.
                EnableDistance4 = EnableDistance3 = EnableDistance2 = value;
            }
        }

        /// <summary>
        /// Get/set enabled state of the First point
        /// </summary>
        public bool EnableDistance1
        {
            get
            {
                // Reports the text box's state only. The setter keeps text box and spinner in
                // step.
                return textCoord1.Enabled;
            }
            set
            {
                numericUpDownCoord1.Enabled = textCoord1.Enabled = value;
            }
        }

        /// <summary>
        /// Get/set enabled state of the Second point
        /// </summary>
        public bool EnableDistance2
        {
            get
            {
                return textCoord2.Enabled;
            }
            set
            {
                numericUpDownCoord2.Enabled = textCoord2.Enabled = value;
            }
        }

        /// <summary>
        /// Get/set enabled state of the Third point (enlarged form only)
        /// </summary>
        public bool EnableDistance3
        {
            get
            {
                return textCoord3.Enabled;
            }
            set
            {
                numericUpDownCoord3.Enabled = textCoord3.Enabled = value;
            }
        }

        /// <summary>
        /// Get/set enabled state of the Fourth point (enlarged form only)
        /// </summary>
        public bool EnableDistance4
        {
            get
            {
                return textCoord4.Enabled;
            }
            set
            {
                numericUpDownCoord4.Enabled = textCoord4.Enabled = value;
            }
        }

        /// <summary>
        /// Get/set is enlarged form
        /// </summary>
        public bool ExpandedForm
        {
            get
            {
                return m_Expanded;
            }
            set
            {
                // Enables or disables rows three and four (labels included) and stores the flag.
                // The resize call then reruns the layout, which shows or hides those rows and
                // moves rows one and two into compact positions.
                textCoord4.Enabled = textCoord3.Enabled =
                    labelCoord4.Enabled = labelCoord3.Enabled =
                        numericUpDownCoord4.Enabled = numericUpDownCoord3.Enabled = m_Expanded = value;
                CustomCoordinatesControl_Resize(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sets the names of controls.
        /// </summary>
        /// <param name="nameList">Collection of the names</param>
        public void SetCoordinateNames(Collection<String> nameList)
        {
            // Names are applied in order to rows one to four, and a fifth entry becomes label5's
            // text. A shorter list leaves the remaining rows unchanged, and a null list throws on
            // Count.
            if (nameList.Count >= 1)
            {
                InitControl(nameList[0], numericUpDownCoord1, textCoord1, labelCoord1);
            }
            if (nameList.Count >= 2)
            {
                InitControl(nameList[1], numericUpDownCoord2, textCoord2, labelCoord2);
            }
            if (nameList.Count >= 3)
            {
                InitControl(nameList[2], numericUpDownCoord3, textCoord3, labelCoord3);
            }
            if (nameList.Count >= 4)
            {
                InitControl(nameList[3], numericUpDownCoord4, textCoord4, labelCoord4);
            }
            if (nameList.Count >= 5)
            {
                label5.Text = nameList[4];
            }
        }

        /// <summary>
        /// Sets the coordinates.
        /// </summary>
        /// <param name="distance1">First point distance</param>
        /// <param name="distance2">Second point distance</param>
        public void SetCoordinates(PixIpDistance distance1, PixIpDistance distance2)
        {
            // The second distance is reused for the third and fourth rows.
            SetCoordinates(distance1, distance2, distance2, distance2);
        }

        /// <summary>
        /// Sets the coordinates.
        /// </summary>
        /// <param name="distance1">First point distance</param>
        /// <param name="distance2">Second point distance</param>
        /// <param name="distance3">Third point distance</param>
        /// <param name="distance4">Fourth point distance</param>
        public void SetCoordinates(PixIpDistance distance1, PixIpDistance distance2, PixIpDistance distance3,
            PixIpDistance distance4)
        {
            // Only the first distance's unit chooses the combo selection. The other distances may
            // carry different units.
            m_Units = distance1.GetUnit();
            // Matches by unit value. A unit that is not among the five combo items yields null and
            // the ArgumentException below.
            DistanceUnit item = m_ComboBoxItems.Find(delegate(DistanceUnit unit)
                {
                    if (m_Units != unit.Unit)
                    {
                        return false;
                    }
                    return true;
                });
            if (null == item)
            {
                throw new ArgumentException(Resources.SourceUnitException);
            }
            // Suppresses the combo and spinner handlers while selection, ranges and values are
            // written directly.
            m_InternalCalculations = true;
            comboBoxUnits.SelectedItem = item;
            // Each spinner is ranged for its own distance's unit, not the combo unit, so
            // mixed-unit input keeps valid bounds per row.
            ConfigureUpDowns(numericUpDownCoord1, distance1.GetUnit(), Distance1MinimumValueState);
            ConfigureUpDowns(numericUpDownCoord2, distance2.GetUnit(), Distance2MinimumValueState);
            ConfigureUpDowns(numericUpDownCoord3, distance3.GetUnit(), Distance3MinimumValueState);
            ConfigureUpDowns(numericUpDownCoord4, distance4.GetUnit(), Distance4MinimumValueState);
            // Values are rounded to each spinner's decimals. An out-of-range value only shows a
            // message and leaves that spinner unchanged, while the field below still takes the
            // given distance.
            SetUpDownValues(numericUpDownCoord1, (decimal) distance1.GetValue());
            SetUpDownValues(numericUpDownCoord2, (decimal) distance2.GetValue());
            SetUpDownValues(numericUpDownCoord3, (decimal) distance3.GetValue());
            SetUpDownValues(numericUpDownCoord4, (decimal) distance4.GetValue());
            // Taking the snapshot here means no CoordinatesChanged follows from SetCoordinates
            // itself. This method does not raise the event.
            m_PreviousUnit = m_Units;
            m_PreviousDistance1 = distance1;
            m_PreviousDistance2 = distance2;
            m_Distance1 = distance1;
            m_Distance2 = distance2;

            m_PreviousDistance3 = distance3;
            m_PreviousDistance4 = distance4;
            m_Distance3 = distance3;
            m_Distance4 = distance4;

            // With one common unit the boxes show bare numbers in that unit. Otherwise each box
            // shows the distance's own ToString text, which textCoord_Validating later reads back
            // with PixIpDistance.Parse.
            if (distance1.GetUnit() == distance2.GetUnit() && 
                distance2.GetUnit() == distance3.GetUnit() &&
                distance3.GetUnit() == distance4.GetUnit())
            {
                textCoord1.Text = distance1.GetValue().ToString(CultureInfo.CurrentCulture);
                textCoord2.Text = distance2.GetValue().ToString(CultureInfo.CurrentCulture);
                textCoord3.Text = distance3.GetValue().ToString(CultureInfo.CurrentCulture);
                textCoord4.Text = distance4.GetValue().ToString(CultureInfo.CurrentCulture);
            }
            else
            {
                textCoord1.Text = distance1.ToString();
                textCoord2.Text = distance2.ToString();
                textCoord3.Text = distance3.ToString();
                textCoord4.Text = distance4.ToString();
            }
            m_InternalCalculations = false;
        }

        /// <summary>
        /// Sets up down values.
        /// </summary>
        /// <param name="numUpDown">The num up down.</param>
        /// <param name="value">The value.</param>
        private void SetUpDownValues(NumericUpDown numUpDown, decimal value)
        {
            try
            {
                // Rounds to the spinner's precision before assigning; for example, 1.23456 with 4
                // decimal places becomes 1.2346. On ArgumentOutOfRangeException the value stays as
                // it was and the message lists the spinner's current bounds.
                numUpDown.Value = decimal.Round(value, numUpDown.DecimalPlaces);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                MessageBox.Show(String.Format(CultureInfo.CurrentCulture, ex.Message+"\n\rMinimum: {0} Maximum: {1}", numUpDown.Minimum, numUpDown.Maximum),
                        Text, MessageBoxButtons.OK, MessageBoxIcon.None);
            }
        }

        /// <summary>
        /// Compares two distances by unit and value.
        /// </summary>
        /// <param name="unit1">The first distance.</param>
        /// <param name="unit2">The second distance.</param>
        /// <returns>True if equal; False otherwise</returns>
        private static bool UnitsEquals(PixIpDistance unit1, PixIpDistance unit2)
        {
            // Exact comparison of unit and double value, with no tolerance.
            return (unit1.GetUnit() == unit2.GetUnit()) && (unit1.GetValue() == unit2.GetValue());
        }

        /// <summary>
        /// Raises the <see cref="E:CoordinatesChanged"/> event.
        /// </summary>
        private void OnCoordinatesChanged()
        {
            // Silent while a batch is running or when nobody has subscribed. The snapshot is then
            // left as it is, so a later call still sees the pending difference.
            if(!m_InternalChanging && CoordinatesChanged!=null)
            {
                if (m_PreviousUnit != m_Units ||
                    !UnitsEquals(m_PreviousDistance1, m_Distance1) ||
                    !UnitsEquals(m_PreviousDistance2, m_Distance2) ||
                    !UnitsEquals(m_PreviousDistance3, m_Distance3) ||
                    !UnitsEquals(m_PreviousDistance4, m_Distance4))
                {
                    // The snapshot is updated before the event is raised, so a handler that
                    // triggers another check does not fire a second event for the same values.
                    // Note that the event passes null as its arguments.
                    m_PreviousUnit = m_Units;
                    m_PreviousDistance1 = m_Distance1;
                    m_PreviousDistance2 = m_Distance2;
                    m_PreviousDistance3 = m_Distance3;
                    m_PreviousDistance4 = m_Distance4;
                    CoordinatesChanged(this, null);
                }
            }        
        }

        /// <summary>
        /// Changes the units.
        /// </summary>
        /// <param name="numUpDown">The num up down.</param>
        /// <param name="val">The val.</param>
        private void ChangeUnits(NumericUpDown numUpDown, decimal val)
        {
            // Without a positive resolution the spinner is left as it is. The combo handler then
            // re-syncs text and distance through the ValueChanged handlers instead.
            if(0.0 < XResolution)
            {
                decimal newVal;
                // Destination is the newly selected combo unit, while m_Units still holds the
                // source unit at this point.
                PixIpDistanceUnit destinationUnit = ((DistanceUnit)(comboBoxUnits.SelectedItem)).Unit;
                if(m_Units==PixIpDistanceUnit.Pixel)
                {
                    // Pixel values are cast to int before conversion, so a fractional count is
                    // truncated (12.7 becomes 12). The result is rounded to the spinner's
                    // decimals, which ConfigureUpDowns has already set for the new unit.
                    newVal = decimal.Round((decimal)
                        PixIpDistanceConverter.FromPixels((int)val, destinationUnit, XResolution),
                        numUpDown.DecimalPlaces);
                }
                else
                {
                    if(destinationUnit==PixIpDistanceUnit.Pixel)
                    {
                        // Conversion to pixels is not rounded here, unlike the other two branches.
                        newVal = (decimal)
                        PixIpDistanceConverter.ToPixels((double)val, m_Units, XResolution);
                    }
                    else
                    {
                        newVal =
                            decimal.Round((decimal)
                                          PixIpDistanceConverter.ConvertUnits((double) val, m_Units, destinationUnit),
                                          numUpDown.DecimalPlaces);
                    }
                }

                try
                {
                    // Assigning Value raises ValueChanged, which rewrites the text box and the ref
                    // distance in the new unit.
                    numUpDown.Value = newVal;
                }
                catch (ArgumentOutOfRangeException)
                {
                    // A converted value outside the new range is clamped to whichever bound it
                    // crossed, and the spinner gets focus so the user sees the clamped value.
                    numUpDown.Value = (newVal<numUpDown.Minimum)?
                        numUpDown.Minimum:
                        numUpDown.Maximum;
                    numUpDown.Focus();
                }
            }            
        }
        #endregion

        #region UI control handlers

        private void comboBoxUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Set during construction, SetCoordinates and rebinding, so selections made in code do
            // not convert anything.
            if (m_InternalCalculations)
            {
                return;
            }

            // Holds back CoordinatesChanged until every row is converted, so one event covers the
            // whole unit change.
            m_InternalChanging = true;
            // Values are captured before ConfigureUpDowns, because setting Minimum or Maximum on a
            // NumericUpDown clamps its Value and would lose the original.
            decimal val1 = numericUpDownCoord1.Value;
            decimal val2 = numericUpDownCoord2.Value;
            decimal val3 = numericUpDownCoord3.Value;
            decimal val4 = numericUpDownCoord4.Value;

            // Also writes each captured value into its text box as a bare number. Later
            // PixIpDistance.Parse calls therefore fail, and the ValueChanged path falls back to
            // the combo unit.
            NormalizeValues(ref val1, textCoord1, m_Distance1);
            NormalizeValues(ref val2, textCoord2, m_Distance2);
            NormalizeValues(ref val3, textCoord3, m_Distance3);
            NormalizeValues(ref val4, textCoord4, m_Distance4);
            // Reconfigure the ranges of new units.
            ConfigureUpDowns();
            ChangeUnits(numericUpDownCoord1, val1);
            ChangeUnits(numericUpDownCoord2, val2);
            ChangeUnits(numericUpDownCoord3, val3);
            ChangeUnits(numericUpDownCoord4, val4);

            // With no resolution, no conversion happens: the numbers stay and are simply
            // relabelled in the new unit. These calls refresh texts and distances to match.
            if (0.0 == XResolution)
            {
                numericUpDownCoord1_ValueChanged(sender, e);
                numericUpDownCoord2_ValueChanged(sender, e);
                numericUpDownCoord3_ValueChanged(sender, e);
                numericUpDownCoord4_ValueChanged(sender, e);
            }
            
            // Updated only after the conversions, since they read m_Units as the source unit.
            m_Units = ((DistanceUnit) (comboBoxUnits.SelectedItem)).Unit;
            m_InternalChanging = false;
            OnCoordinatesChanged();
        }

        /// <summary>
        /// Normalizes the values.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <param name="txtBox">The text box control.</param>
        /// <param name="distance">The current distance.</param>
        private void NormalizeValues(ref decimal val, Control txtBox, PixIpDistance distance)
        {
            // Sets the text box first, regardless of whether any conversion follows.
            txtBox.Text = val.ToString(CultureInfo.CurrentCulture);
            // Needed when SetCoordinates left a row in a unit other than m_Units. The spinner's
            // number is replaced by the stored distance re-expressed in m_Units, so ChangeUnits
            // can treat every row as m_Units. With no resolution, val stays as read from the
            // spinner.
            if((distance.GetUnit()!=m_Units)&&(0.0 < XResolution))
            {
                if(distance.GetUnit()==PixIpDistanceUnit.Pixel)
                {
                    // Pixel source: the stored value is truncated to int before converting.
                    val = (decimal)PixIpDistanceConverter.FromPixels((int)distance.GetValue(),
                                                                     m_Units, XResolution);
                    return;
                }
                if(m_Units==PixIpDistanceUnit.Pixel)
                {
                    val = (decimal) PixIpDistanceConverter.ToPixels(distance.GetValue(), 
                                                                    distance.GetUnit(), XResolution);
                    return;
                }
                val = (decimal) PixIpDistanceConverter.ConvertUnits(distance.GetValue(),
                                                                    distance.GetUnit(), m_Units);
            }
        }

        /// <summary>
        /// Configures the up DOWNS.
        /// </summary>
        /// <param name="numUpDown">The NumericUpDown control.</param>
        /// <param name="normilizeCoof">The normilize coof.</param>
        /// <param name="minValState">State of the min val.</param>
        /// <param name="decimalPlace">The decimal place.</param>
        /// <param name="increment">The increment.</param>
        /// <param name="minVal">The min val.</param>
        private void ConfigureUpDown(NumericUpDown numUpDown, decimal normilizeCoof, UpDownMinimumValueState minValState,
                                     int decimalPlace, decimal increment, decimal minVal)
        {
            // normilizeCoof is the unit's size per inch as passed by ConfigureUpDowns: 1 for inch,
            // 2.54 for cm, 25.4 for mm, 72 for points, and XResolution for pixels. Multiplying
            // therefore expresses m_MaxImageHeight inches in this unit.
            numUpDown.Maximum = (0.0 < XResolution) ?
                m_MaxImageHeight * normilizeCoof : m_MaxImageHeight;
            if (minValState == UpDownMinimumValueState.NegativeNotAllowed)
            {
                numUpDown.Minimum = 0;
            }
            else if (minValState == UpDownMinimumValueState.GreaterThanZero)
            {
                // minVal is the smallest step of the unit. If that step is less than one pixel
                // (minVal * XResolution / coof < 1), the minimum becomes one pixel in this unit,
                // coof / XResolution. Example: inches at 300 px/in gives 0.0001 * 300 = 0.03 < 1,
                // so the minimum is 1/300, rounded to 4 places as 0.0033. For pixels, 1 * R / R =
                // 1, so the minimum stays 1.
                decimal min_val = minVal;
                if (0 < XResolution)
                {
                    min_val = ((minVal*(decimal)XResolution)/normilizeCoof < 1) ?
                        normilizeCoof/(decimal)XResolution : minVal;
                }
                min_val = decimal.Round(min_val, decimalPlace);
                numUpDown.Minimum = min_val;
            }
            else
            {
                // Any other state allows a symmetric range, from -Maximum to Maximum.
                numUpDown.Minimum = -numUpDown.Maximum;
            }
            // Decimal places and increment are set after the bounds. The GreaterThanZero minimum
            // was already rounded to decimalPlace above.
            numUpDown.DecimalPlaces = decimalPlace;
            numUpDown.Increment = increment;
        }

        /// <summary>
        /// Configures the up DOWNS.
        /// </summary>
        /// <param name="numUpDown">The NumericUpDown control.</param>
        /// <param name="unit">Unit</param>
        private void ConfigureUpDowns(NumericUpDown numUpDown, PixIpDistanceUnit unit, UpDownMinimumValueState minValState)
        {
            // Each unit supplies its per-inch factor, decimal places, increment and smallest
            // value. A unit not listed leaves the spinner unchanged. For pixels with XResolution 0
            // the factor is 0, but the positive-resolution checks in ConfigureUpDown skip every
            // use of it.
            switch (unit)
            {
                case PixIpDistanceUnit.Pixel:
                    ConfigureUpDown(numUpDown, (decimal)XResolution, minValState, 0, 1, 1);
                    break;
                case PixIpDistanceUnit.Millimeter:
                    ConfigureUpDown(numUpDown, (decimal) 25.4, minValState, 2, 0.1m, 0.01m);
                    break;
                case PixIpDistanceUnit.Inch:
                    ConfigureUpDown(numUpDown, 1, minValState, 4, 0.1m, 0.0001m);
                    break;
                case PixIpDistanceUnit.Centimeter:
                    ConfigureUpDown(numUpDown, (decimal)2.54, minValState, 4, 0.1m, 0.0001m);
                    break;
                case PixIpDistanceUnit.Point:
                    ConfigureUpDown(numUpDown, 72, minValState, 2, 0.1m, 0.01m);
                    break;
            }
        }

        /// <summary>
        /// Configures the up Down using default values.
        /// </summary>
        private void ConfigureUpDowns()
        {
            // All four rows take the combo unit and replace any per-row unit set by SetCoordinates
            // or by validating text that names its own unit.
            ConfigureUpDowns(numericUpDownCoord1, ((DistanceUnit) (comboBoxUnits.SelectedItem)).Unit, Distance1MinimumValueState);
            ConfigureUpDowns(numericUpDownCoord2, ((DistanceUnit) (comboBoxUnits.SelectedItem)).Unit, Distance2MinimumValueState);
            ConfigureUpDowns(numericUpDownCoord3, ((DistanceUnit) (comboBoxUnits.SelectedItem)).Unit, Distance3MinimumValueState);
            ConfigureUpDowns(numericUpDownCoord4, ((DistanceUnit) (comboBoxUnits.SelectedItem)).Unit, Distance4MinimumValueState);
        }

        private void numericUpDown_ValueChanged(NumericUpDown numUpDown, Control txtBox,
                                                ref PixIpDistance currDistance)
        {
            if (m_InternalCalculations)
            {
                return;
            }

            String strVal;
            PixIpDistanceUnit unit = ((DistanceUnit) (comboBoxUnits.SelectedItem)).Unit;
            // Round-trips Value through an "F" format with the spinner's decimals, so the double
            // holds exactly the digits shown. For example, 1.23456 with 2 places becomes 1.23.
            Double val = Double.Parse(numUpDown.Value.ToString("F" + numUpDown.DecimalPlaces,
                                                               CultureInfo.CurrentCulture), CultureInfo.CurrentCulture);
            // Default text is the bare number, used when the text box does not parse as a distance
            // with a unit.
            strVal = val.ToString(CultureInfo.CurrentCulture);

            try
            {
                // If the current text names a unit, that unit is kept and the text is rewritten in
                // the distance's own format. A PixDistanceFormatException leaves the combo unit
                // and bare-number text in place.
                unit = PixIpDistance.Parse(txtBox.Text, CultureInfo.CurrentCulture).GetUnit();
                PixIpDistance dist = new PixIpDistance(val, unit);
                strVal = dist.ToString();
            }
            catch (PixDistanceFormatException)
            {
                // Ignore the exceptions raised here. It's OK.
            }

            // The ref parameter is one of the m_DistanceN fields, so this replaces the stored
            // distance directly.
            currDistance = new PixIpDistance(val, unit);
            txtBox.Text = strVal;
        }

        /// <summary>
        /// Texts the coord_ validating.
        /// </summary>
        /// <param name="numUpDown">The num up down.</param>
        /// <param name="txtBox">The text box control.</param>
        /// <param name="currDistance">The current distance.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        /// <returns></returns>
        private bool textCoord_Validating(NumericUpDown numUpDown, Control txtBox, ref PixIpDistance currDistance, 
            CancelEventArgs e, bool preValidating, UpDownMinimumValueState minValState)
        {
            // preValidating is the quiet mode: it shows no message boxes, does not rewrite the
            // text and never cancels. Returns true whenever a distance was stored.
            bool retVal = false;
            if (m_InternalCalculations)
            {
                return retVal;
            }
            // Blocks the spinner ValueChanged handler while Value is set below, so the text the
            // user is typing is not overwritten by it.
            m_InternalCalculations = true;
            try
            {
                // First attempt: text with an explicit unit. The spinner is re-ranged for that
                // unit, which can differ from the combo unit.
                PixIpDistance dist = PixIpDistance.Parse(txtBox.Text, CultureInfo.CurrentCulture);
                ConfigureUpDowns(numUpDown, dist.GetUnit(), minValState);
                try
                {
                    numUpDown.Value = decimal.Round((decimal) dist.GetValue(), numUpDown.DecimalPlaces);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    // Out of range: outside quiet mode the box is reset to the spinner's current
                    // value. Either way the code continues, and the distance below takes the
                    // spinner's current value.
                    if(!preValidating)
                    {
                        MessageBox.Show(String.Format(CultureInfo.CurrentCulture, ex.Message+"\n\rMinimum: {0} Maximum: {1}",
                            numUpDown.Minimum, numUpDown.Maximum), Text, MessageBoxButtons.OK, MessageBoxIcon.None);
                        txtBox.Text = numUpDown.Value.ToString(CultureInfo.CurrentCulture);
                    }
                }
                // Reads the spinner's displayed text rather than the text box, so the stored
                // distance matches what the spinner accepted.
                var val = Double.Parse(numUpDown.Text, CultureInfo.CurrentCulture);
                currDistance = new PixIpDistance(val, dist.GetUnit());
                if (!preValidating)
                {
                    txtBox.Text = currDistance.ToString();
                }
                // The event is raised only for in-range values. OnCoordinatesChanged still checks
                // against the snapshot before firing.
                if (currDistance.GetValue() >= (double)numUpDown.Minimum && currDistance.GetValue() <= (double)numUpDown.Maximum)
                {
                    OnCoordinatesChanged();
                }
                retVal = true;
            }
            catch (PixDistanceFormatException)
            {
                // the Distance is not valid (it's just a number without mesaurement domain identifier)
                // and we will check if it's valid UpDown control's value
                try
                {
                    // Try to set coordinates as value in current units
                    ConfigureUpDowns(numUpDown, ((DistanceUnit) (comboBoxUnits.SelectedItem)).Unit, minValState);
                    // Second attempt: a bare number in the combo unit, with the spinner re-ranged
                    // for that unit first.
                    numUpDown.Value =
                        decimal.Round(decimal.Parse(txtBox.Text, CultureInfo.CurrentCulture),
                                      numUpDown.DecimalPlaces);
                    Double val=Double.Parse(numUpDown.Text, CultureInfo.CurrentCulture);
                    if (!preValidating)
                    {
                        txtBox.Text = val.ToString(CultureInfo.CurrentCulture);
                    }
                    currDistance = new PixIpDistance(val, ((DistanceUnit) (comboBoxUnits.SelectedItem)).Unit);
                    if (currDistance.GetValue() >= (double)numUpDown.Minimum && currDistance.GetValue() <= (double)numUpDown.Maximum)
                    {
                        OnCoordinatesChanged();
                    }
                    retVal = true;
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    // Outside quiet mode an out-of-range number shows the bounds and resets the
                    // text, but does not cancel, so focus may leave the box.
                    if (!preValidating)
                    {
                        MessageBox.Show(String.Format(CultureInfo.CurrentCulture, ex.Message+"\n\rMinimum: {0} Maximum: {1}",
                            numUpDown.Minimum, numUpDown.Maximum), Text, MessageBoxButtons.OK, MessageBoxIcon.None);
                        txtBox.Text = numUpDown.Value.ToString(CultureInfo.CurrentCulture);
                    }
                }
                catch (ArgumentNullException exc)
                {
                    // Text that is not a number, or too large for decimal, cancels validation
                    // outside quiet mode, keeping focus in the box.
                    if(!preValidating)
                    {
                        MessageBox.Show(exc.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.None);
                        e.Cancel = true;
                    }
                }
                catch (FormatException exc)
                {
                    if (!preValidating)
                    {
                        MessageBox.Show(exc.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.None);
                        e.Cancel = true;
                    }
                }
                catch (OverflowException exc)
                {
                    if (!preValidating)
                    {
                        MessageBox.Show(exc.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.None);
                        e.Cancel = true;
                    }
                }
            }
            catch (ArgumentNullException exc)
            {
                // Parse failures other than a missing unit land here, as do failures from reading
                // the spinner text. They are handled like the bare-number failures.
                if (!preValidating)
                {
                    MessageBox.Show(exc.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.None);
                    e.Cancel = true;
                }
            }
            catch (FormatException exc)
            {
                if (!preValidating)
                {
                    MessageBox.Show(exc.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.None);
                    e.Cancel = true;
                }
            }
            catch (OverflowException exc)
            {
                if (!preValidating)
                {
                    MessageBox.Show(exc.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.None);
                    e.Cancel = true;
                }
            }
            // Restores normal handler behaviour on every path that returns from this point.
            m_InternalCalculations = false;
            return retVal;
        }

        #region Resize context menu and text handlers

        private void CustomCoordinatesControl_Resize(object sender, EventArgs e)
        {
            // Reference width is 320 for the expanded form and 160 for the compact one. The extra
            // width is shared out: a quarter to each text box's width, a half to the spinner
            // offset, and three quarters to the third and fourth text boxes.
            int defaultWidth = m_Expanded ? m_DefaultControlSize : 160;
            textCoord1.Width = textCoord1.MinimumSize.Width + (Size.Width - defaultWidth)/4;
            textCoord2.Width = textCoord2.MinimumSize.Width + (Size.Width - defaultWidth)/4;
            textCoord3.Width = textCoord3.MinimumSize.Width + (Size.Width - defaultWidth)/4;
            textCoord4.Width = textCoord4.MinimumSize.Width + (Size.Width - defaultWidth)/4;
            // Example: expanded at width 400 gives extra 80, so text boxes grow by 20. Text one
            // moves to 109, spinners to 180, labels three and four to 198, and text three to 309.
            textCoord1.Left = m_DefaultLeftTextPosition + (Size.Width - defaultWidth)/4;
            textCoord2.Left = m_DefaultLeftTextPosition + (Size.Width - defaultWidth)/4;
            numericUpDownCoord1.Left = m_DefaultLeftUpDownPosition + (Size.Width - defaultWidth)/2;
            numericUpDownCoord2.Left = m_DefaultLeftUpDownPosition + (Size.Width - defaultWidth)/2;
            if(m_Expanded)
            {
                labelCoord3.Left = m_DefaultLeftLabelPosition + (Size.Width - defaultWidth) / 2;
                labelCoord4.Left = m_DefaultLeftLabelPosition + (Size.Width - defaultWidth) / 2;
                textCoord3.Left = m_DefaultLeftText3Position + (Size.Width - defaultWidth) * 3/4;
                textCoord4.Left = m_DefaultLeftText3Position + (Size.Width - defaultWidth) * 3/4;
            }
            else
            {
                // Compact form: spinners one and two take the positions of spinners three and
                // four, and each text box sits just left of its spinner, overlapping it by one
                // pixel.
                numericUpDownCoord1.Left = numericUpDownCoord3.Left;
                numericUpDownCoord2.Left = numericUpDownCoord4.Left;
                textCoord1.Left = numericUpDownCoord1.Left-textCoord1.Width+1;
                textCoord2.Left = numericUpDownCoord2.Left-textCoord2.Width+1;
            }
            numericUpDownCoord3.Visible = m_Expanded;
            numericUpDownCoord4.Visible = m_Expanded;
            labelCoord3.Visible = m_Expanded;
            labelCoord4.Visible = m_Expanded;
            textCoord3.Visible = m_Expanded;
            textCoord4.Visible = m_Expanded;
            // Stretches the combo from its left edge to the right edge of spinner one.
            comboBoxUnits.Width = numericUpDownCoord1.Left - comboBoxUnits.Left + numericUpDownCoord1.Width;
        }

        /// <summary>
        /// Reports spinner changes made with the mouse or keyboard. The snapshot check prevents
        /// duplicate events.
        /// </summary>
        private void numericUpDownCoord_MouseUp(object sender, MouseEventArgs e)
        {
            OnCoordinatesChanged();
        }
        private void numericUpDownCoord_KeyUp(object sender, KeyEventArgs e)
        {
            OnCoordinatesChanged();
        }
        /// <summary>
        /// Validates on every key release, so the stored distance follows the typing. Most keys use
        /// quiet mode; Up and Down run the full mode after TextBox_KeyDown has stepped the spinner.
        /// </summary>
        private void textCoord_KeyUp(KeyEventArgs e, NumericUpDown numUpDown, Control txtBox,
                                     ref PixIpDistance currDistance, UpDownMinimumValueState minValState)
        {
            if (m_InternalCalculations)
            {
                return;
            }

            textCoord_Validating(numUpDown, txtBox, ref currDistance, new CancelEventArgs(), 
                !((e.KeyCode == Keys.Up) || (e.KeyCode == Keys.Down)), minValState);
        }

        /// <summary>
        /// Lets arrow keys in a text box step the paired spinner. The text is validated first, and
        /// the step happens only if a value was stored.
        /// </summary>
        private void TextBox_KeyDown(KeyEventArgs e, NumericUpDown numUpDown, Control txtBox, ref PixIpDistance currDistance,
            UpDownMinimumValueState minValState)
        {
            if (m_InternalCalculations)
            {
                return;
            }
            if (e.KeyCode == Keys.Up)
            {
                // Suppresses CoordinatesChanged during the step. The event comes later from the
                // KeyUp validation.
                m_InternalChanging = true;
                if(textCoord_Validating(numUpDown, txtBox, ref currDistance, new CancelEventArgs(), false, minValState))
                {
                    // Stepping raises ValueChanged, which rewrites the text box and distance with
                    // the stepped value.
                    numUpDown.UpButton();
                }
                m_InternalChanging = false;
                
            }
            if (e.KeyCode == Keys.Down)
            {
                m_InternalChanging = true;
                if (textCoord_Validating(numUpDown, txtBox, ref currDistance, new CancelEventArgs(), false, minValState))
                {
                    numUpDown.DownButton();
                }
                m_InternalChanging = false;
            }
        }

        #endregion

        #region TextBoxes event handlers

        /// <summary>
        /// Full-mode validation when focus leaves the box. Failure to parse cancels, keeping focus
        /// in the box.
        /// </summary>
        private void textCoord1_Validating(object sender, CancelEventArgs e)
        {
            textCoord_Validating(numericUpDownCoord1, textCoord1, ref m_Distance1, e, false, Distance1MinimumValueState);
        }

        private void textCoord2_Validating(object sender, CancelEventArgs e)
        {
            textCoord_Validating(numericUpDownCoord2, textCoord2, ref m_Distance2, e, false, Distance2MinimumValueState);
        }

        private void textCoord3_Validating(object sender, CancelEventArgs e)
        {
            textCoord_Validating(numericUpDownCoord3, textCoord3, ref m_Distance3, e, false, Distance3MinimumValueState);
        }

        private void textCoord4_Validating(object sender, CancelEventArgs e)
        {
            textCoord_Validating(numericUpDownCoord4, textCoord4, ref m_Distance4, e, false, Distance4MinimumValueState);
        }

        #endregion

        #region NumericUpDown event handlers

        /// <summary>
        /// Passes the field by ref, so the shared handler replaces that row's stored distance.
        /// </summary>
        private void numericUpDownCoord1_ValueChanged(object sender, EventArgs e)
        {
            numericUpDown_ValueChanged(numericUpDownCoord1, textCoord1, ref m_Distance1);
        }
        private void numericUpDownCoord2_ValueChanged(object sender, EventArgs e)
        {
            numericUpDown_ValueChanged(numericUpDownCoord2, textCoord2, ref m_Distance2);
        }
        private void numericUpDownCoord3_ValueChanged(object sender, EventArgs e)
        {
            numericUpDown_ValueChanged(numericUpDownCoord3, textCoord3, ref m_Distance3);
        }
        private void numericUpDownCoord4_ValueChanged(object sender, EventArgs e)
        {
            numericUpDown_ValueChanged(numericUpDownCoord4, textCoord4, ref m_Distance4);
        }

        #endregion

        #region TextBoxes keyup handlers

        private void textCoord1_KeyUp(object sender, KeyEventArgs e)
        {
            textCoord_KeyUp(e, numericUpDownCoord1, textCoord1, ref m_Distance1, Distance1MinimumValueState);
        }

        private void textCoord2_KeyUp(object sender, KeyEventArgs e)
        {
            textCoord_KeyUp(e, numericUpDownCoord2, textCoord2, ref m_Distance2, Distance2MinimumValueState);
        }

        private void textCoord3_KeyUp(object sender, KeyEventArgs e)
        {
            textCoord_KeyUp(e, numericUpDownCoord3, textCoord3, ref m_Distance3, Distance3MinimumValueState);
        }

        private void textCoord4_KeyUp(object sender, KeyEventArgs e)
        {
            textCoord_KeyUp(e, numericUpDownCoord4, textCoord4, ref m_Distance4, Distance4MinimumValueState);
        }

        #endregion

        #region TextBoxes keydown handlers

        private void textCoord1_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox_KeyDown(e, numericUpDownCoord1, textCoord1, ref m_Distance1, Distance1MinimumValueState);
        }

        private void textCoord2_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox_KeyDown(e, numericUpDownCoord2, textCoord2, ref m_Distance2, Distance2MinimumValueState);
        }

        private void textCoord3_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox_KeyDown(e, numericUpDownCoord3, textCoord3, ref m_Distance3, Distance3MinimumValueState);
        }

        private void textCoord4_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox_KeyDown(e, numericUpDownCoord4, textCoord4, ref m_Distance4, Distance4MinimumValueState);
        }

        #endregion

        /// <summary>
        /// Runs the layout once at load, then matches each text box's height to its spinner so the
        /// pairs line up.
        /// </summary>
        private void CustomCoordinatesControl_Load(object sender, EventArgs e)
        {
            CustomCoordinatesControl_Resize(sender, e);
            //Height correction
            textCoord1.Height = numericUpDownCoord1.Height;
            textCoord2.Height = numericUpDownCoord2.Height;
            textCoord3.Height = numericUpDownCoord3.Height;
            textCoord4.Height = numericUpDownCoord4.Height;
        }
        #endregion

        #region public events

        /// <summary>
        /// Raised by OnCoordinatesChanged with null event arguments after the unit or any distance
        /// differs from the last reported snapshot.
        /// </summary>
        public event EventHandler CoordinatesChanged;

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Container for components created by InitializeComponent. It is disposed together with
        /// the control.
        /// </summary>
        private IContainer components = null;
        private Label labelCoord1;
        private TextBox textCoord1;
        private NumericUpDown numericUpDownCoord1;
        private NumericUpDown numericUpDownCoord2;
        private Label labelCoord2;
        private TextBox textCoord2;
        private NumericUpDown numericUpDownCoord4;
        private Label labelCoord4;
        private TextBox textCoord4;
        private NumericUpDown numericUpDownCoord3;
        private Label labelCoord3;
        private TextBox textCoord3;
        private ComboBox comboBoxUnits;
        private Label label5;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container only when called from Dispose(), not from a finalizer, then
            // lets the base class release the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls, applies localized resources and wires every handler. The
        /// spinner ranges set here are replaced by ConfigureUpDowns in the constructor. Spinners
        /// have TabStop off, so Tab moves between text boxes and the combo.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CustomCoordinatesControl));
            labelCoord1 = new Label();
            textCoord1 = new TextBox();
            numericUpDownCoord1 = new NumericUpDown();
            numericUpDownCoord2 = new NumericUpDown();
            labelCoord2 = new Label();
            textCoord2 = new TextBox();
            numericUpDownCoord4 = new NumericUpDown();
            labelCoord4 = new Label();
            textCoord4 = new TextBox();
            numericUpDownCoord3 = new NumericUpDown();
            labelCoord3 = new Label();
            textCoord3 = new TextBox();
            comboBoxUnits = new ComboBox();
            label5 = new Label();
            ((ISupportInitialize)(numericUpDownCoord1)).BeginInit();
            ((ISupportInitialize)(numericUpDownCoord2)).BeginInit();
            ((ISupportInitialize)(numericUpDownCoord4)).BeginInit();
            ((ISupportInitialize)(numericUpDownCoord3)).BeginInit();
            SuspendLayout();
            // 
            // labelCoord1
            // 
            resources.ApplyResources(labelCoord1, "labelCoord1");
            labelCoord1.Name = "labelCoord1";
            // 
            // textCoord1
            // 
            resources.ApplyResources(textCoord1, "textCoord1");
            textCoord1.MinimumSize = new Size(55, 20);
            textCoord1.Name = "textCoord1";
            textCoord1.KeyDown += new KeyEventHandler(textCoord1_KeyDown);
            textCoord1.KeyUp += new KeyEventHandler(textCoord1_KeyUp);
            textCoord1.Validating += new CancelEventHandler(textCoord1_Validating);
            // 
            // numericUpDownCoord1
            // 
            resources.ApplyResources(numericUpDownCoord1, "numericUpDownCoord1");
            numericUpDownCoord1.Maximum = new decimal(new int[] {999999999, 0, 0, 0});
            numericUpDownCoord1.Minimum = new decimal(new int[] {999999999, 0, 0, -2147483648});
            numericUpDownCoord1.Name = "numericUpDownCoord1";
            numericUpDownCoord1.TabStop = false;
            numericUpDownCoord1.ValueChanged += new EventHandler(numericUpDownCoord1_ValueChanged);
            numericUpDownCoord1.KeyUp += new KeyEventHandler(numericUpDownCoord_KeyUp);
            numericUpDownCoord1.MouseUp += new MouseEventHandler(numericUpDownCoord_MouseUp);
            // 
            // numericUpDownCoord2
            // 
            resources.ApplyResources(numericUpDownCoord2, "numericUpDownCoord2");
            numericUpDownCoord2.Maximum = new decimal(new int[] {999999999, 0, 0, 0});
            numericUpDownCoord2.Minimum = new decimal(new int[] {999999999, 0, 0, -2147483648});
            numericUpDownCoord2.Name = "numericUpDownCoord2";
            numericUpDownCoord2.TabStop = false;
            numericUpDownCoord2.ValueChanged += new EventHandler(numericUpDownCoord2_ValueChanged);
            numericUpDownCoord2.KeyUp += new KeyEventHandler(numericUpDownCoord_KeyUp);
            numericUpDownCoord2.MouseUp += new MouseEventHandler(numericUpDownCoord_MouseUp);
            // 
            // labelCoord2
            // 
            resources.ApplyResources(labelCoord2, "labelCoord2");
            labelCoord2.Name = "labelCoord2";
            // 
            // textCoord2
            // 
            resources.ApplyResources(textCoord2, "textCoord2");
            textCoord2.MinimumSize = new Size(55, 20);
            textCoord2.Name = "textCoord2";
            textCoord2.KeyDown += new KeyEventHandler(textCoord2_KeyDown);
            textCoord2.KeyUp += new KeyEventHandler(textCoord2_KeyUp);
            textCoord2.Validating += new CancelEventHandler(textCoord2_Validating);
            // 
            // numericUpDownCoord4
            // 
            resources.ApplyResources(numericUpDownCoord4, "numericUpDownCoord4");
            numericUpDownCoord4.Maximum = new decimal(new int[] {999999999, 0, 0, 0});
            numericUpDownCoord4.Minimum = new decimal(new int[] {999999999, 0, 0, -2147483648});
            numericUpDownCoord4.Name = "numericUpDownCoord4";
            numericUpDownCoord4.TabStop = false;
            numericUpDownCoord4.ValueChanged += new EventHandler(numericUpDownCoord4_ValueChanged);
            numericUpDownCoord4.KeyUp += new KeyEventHandler(numericUpDownCoord_KeyUp);
            numericUpDownCoord4.MouseUp += new MouseEventHandler(numericUpDownCoord_MouseUp);
            // 
            // labelCoord4
            // 
            resources.ApplyResources(labelCoord4, "labelCoord4");
            labelCoord4.Name = "labelCoord4";
            // 
            // textCoord4
            // 
            resources.ApplyResources(textCoord4, "textCoord4");
            textCoord4.MinimumSize = new Size(57, 20);
            textCoord4.Name = "textCoord4";
            textCoord4.KeyDown += new KeyEventHandler(textCoord4_KeyDown);
            textCoord4.KeyUp += new KeyEventHandler(textCoord4_KeyUp);
            textCoord4.Validating += new CancelEventHandler(textCoord4_Validating);
            // 
            // numericUpDownCoord3
            // 
            resources.ApplyResources(numericUpDownCoord3, "numericUpDownCoord3");
            numericUpDownCoord3.Maximum = new decimal(new int[] {999999999, 0, 0, 0});
            numericUpDownCoord3.Minimum = new decimal(new int[] {999999999, 0, 0, -2147483648});
            numericUpDownCoord3.Name = "numericUpDownCoord3";
            numericUpDownCoord3.TabStop = false;
            numericUpDownCoord3.ValueChanged += new EventHandler(numericUpDownCoord3_ValueChanged);
            numericUpDownCoord3.KeyUp += new KeyEventHandler(numericUpDownCoord_KeyUp);
            numericUpDownCoord3.MouseUp += new MouseEventHandler(numericUpDownCoord_MouseUp);
            // 
            // labelCoord3
            // 
            resources.ApplyResources(labelCoord3, "labelCoord3");
            labelCoord3.Name = "labelCoord3";
            // 
            // textCoord3
            // 
            resources.ApplyResources(textCoord3, "textCoord3");
            textCoord3.MinimumSize = new Size(55, 20);
            textCoord3.Name = "textCoord3";
            textCoord3.KeyDown += new KeyEventHandler(textCoord3_KeyDown);
            textCoord3.KeyUp += new KeyEventHandler(textCoord3_KeyUp);
            textCoord3.Validating += new CancelEventHandler(textCoord3_Validating);
            // 
            // comboBoxUnits
            // 
            comboBoxUnits.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxUnits.FormattingEnabled = true;
            resources.ApplyResources(comboBoxUnits, "comboBoxUnits");
            comboBoxUnits.Name = "comboBoxUnits";
            comboBoxUnits.Sorted = true;
            comboBoxUnits.SelectedIndexChanged += new EventHandler(comboBoxUnits_SelectedIndexChanged);
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            // 
            // CustomCoordinatesControl
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(comboBoxUnits);
            Controls.Add(label5);
            Controls.Add(numericUpDownCoord4);
            Controls.Add(labelCoord4);
            Controls.Add(textCoord4);
            Controls.Add(numericUpDownCoord3);
            Controls.Add(labelCoord3);
            Controls.Add(textCoord3);
            Controls.Add(numericUpDownCoord2);
            Controls.Add(labelCoord2);
            Controls.Add(textCoord2);
            Controls.Add(numericUpDownCoord1);
            Controls.Add(labelCoord1);
            Controls.Add(textCoord1);
            Name = "CustomCoordinatesControl";
            Load += new EventHandler(CustomCoordinatesControl_Load);
            Resize += new EventHandler(CustomCoordinatesControl_Resize);
            ((ISupportInitialize)(numericUpDownCoord1)).EndInit();
            ((ISupportInitialize)(numericUpDownCoord2)).EndInit();
            ((ISupportInitialize)(numericUpDownCoord4)).EndInit();
            ((ISupportInitialize)(numericUpDownCoord3)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        #region DistanceUnit subclass

        /// <summary>
        /// Unit type of item for ComboBox
        /// </summary>
        private class DistanceUnit
        {
            /// <summary>
            /// Immutable pair of unit and display text. Unit is the combo's ValueMember and the key
            /// matched in SetCoordinates.
            /// </summary>
            private readonly PixIpDistanceUnit m_Unit;
            /// <summary>
            /// Holds the text passed as name. It is exposed as Name, the combo's DisplayMember.
            /// </summary>
            private readonly string m_Number;

            public DistanceUnit(PixIpDistanceUnit unit, string name)
            {
                m_Unit = unit;
                m_Number = name;
            }

            public string Name { get { return m_Number; } }
            public PixIpDistanceUnit Unit { get { return m_Unit; } }
        }
        #endregion
    }
    #endregion
}
