using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.Globalization;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// ScreenField, the 'atomic' element to display data on screen
    /// </summary>
    public class ScreenField : ScreenElement
    {
        #region Properties

        /// <summary>
        /// is synced to screen (visible to user)
        /// </summary>
        private string data;

        /// <summary>
        /// data before modification
        /// </summary>
        public string OldData { get; private set; }

        /// <summary>
        /// a flag indicating whether the field should be sent to the server UPON CHANGE
        /// </summary>
        public bool UploadFieldIfChanged { get; set; }
        /// <summary>
        /// A description of text of the field (only used when DisplayMode is set to EVERYTHING)
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// a flag indicating how the field shall (not) be displayed in the client
        /// </summary>
        public FieldDisplayMode DisplayMode { get; set; }

        public DataType DataType { get; set; }

        public bool Hidden { get; set; }

        public bool Password { get; set; }

        public bool Invisible { get; set; }

        public FieldFontType FontType { get; set; }

        public FieldFontSize FontSize { get; set; }

        public bool DisplayTitle { get; set; }

        public bool CouldDisplayTitle { get; set; }

        public decimal Length { get; set; }

        public int DisplayLength { get; set; }

        public bool IsError { get; set; }

        public string ErrorText { get; set; }

        public string TipText { get; set; }

        public Color? ColorBackground { get; set; }

        public short LineCount { get; set; }

        public List<ScreenFieldValue> Values { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the user can enter text
        /// </summary>
        public bool CanEnterText { get; set; }

        public bool WordWrapDisabled { get; set; }

        public string CssUrl { get; set; }

        public bool Uppercase { get; set; }

        public bool LeadingZeros { get; set; }

        public bool MustBeAnInteger { get; set; }

        public string RangeLow { get; set; }

        public string RangeHigh { get; set; }

        public short Increment { get; set; }

        public string SearchProgram { get; set; }

        public bool HasPolicy { get; set; }

        public bool MustModify { get; set; }

        public bool MustVisit { get; set; }

        public bool MustBlank { get; set; }

        public bool MustNotBlank { get; set; }

        public bool SelectText { get; set; }

        public string InfoBox { get; set; }

        public Color? ColorField { get; set; }
        public Color? ColorText { get; set; }
        public Color? ColorTitle { get; set; }

        public string DefaultValue { get; set; }

        /// <summary>
        /// the data of the field (is synced to screen (visible to user))
        /// </summary>
        public string Data
        {
            get
            {
                if (IsEmpty() && !(string.IsNullOrEmpty(DefaultValue)))
                {
                    //if there is a default value, use it once; then clear it
                    var result = this.DefaultValue;
                    this.DefaultValue = "";
                    return result;
                }
                else
                    return data;
            }
            set
            {
                //if new data different
                if (data != value)
                {
                    //if old data not set yet
                    if (OldData == null)
                    {
                        //set old data
                        OldData = data;
                    }

                    //set data
                    data = value;
                }
            }
        }

        /// <summary>
        /// a flag indicating whether the field was modified
        /// </summary>
        public bool Modified
        {
            get
            {
                if (OldData == null || OldData == data)
                    return false;
                else
                    return true;
            }
            set
            {
                if (value == false)
                    OldData = null;
            }
        }

        /// <summary>
        /// uis3: Prepare property abstraction from <see cref="ScreenField.Length"/>.<br/>
        /// Calculates the length of given value in chars.
        /// </summary>
        public int LengthInChars
        {
            get
            {
                int decimalPartAsInt = Convert.ToInt32((Length - decimal.Truncate(Length)) * 10m, NumberFormatInfo.InvariantInfo);
                if (decimalPartAsInt > 0)
                    return (int)decimal.Truncate(Length);
                else
                    return Convert.ToInt32(Length, NumberFormatInfo.InvariantInfo);
            }
            set
            {
                Length = value;
            }
        }
        #endregion

        public ScreenField()
        {
            Values = new List<ScreenFieldValue>();
        }

        public bool IsEmpty()
        {
            //if datatype numeric and single zero, then field is empty too
            if (DataType == DataType.Numeric)
            {
                decimal result = new decimal(0);
                bool parseResult = Decimal.TryParse(data, out result);
                if (result == new decimal(0) || !parseResult)
                    return true;
            }
            //lastly, if there is no content, then it is empty of course
            return String.IsNullOrEmpty(data);
        }
    }
}
