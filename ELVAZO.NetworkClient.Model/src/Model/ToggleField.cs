namespace ELVAZO.NetworkClient.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The toggle field.
    /// </summary>
    public class ToggleField
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets SourceField.
        /// </summary>
        public ScreenField SourceField { get; set; }

        /// <summary>
        /// Gets or sets TargetElement.
        /// </summary>
        public ScreenElement TargetElement { get; set; }

        /// <summary>
        /// Gets or sets Mode.
        /// </summary>
        public char Mode { get; set; }

        /// <summary>
        /// Gets or sets Values.
        /// </summary>
        public List<string> Values { get; private set; }
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ToggleField"/> class.
        /// </summary>
        public ToggleField()
        {
            this.Values = new List<string>();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The check value.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// </exception>
        public bool CheckValue(string value)
        {
            if (this.Mode == '+')
            {
                return this.CheckValuePositiv(value);
            }

            if (this.Mode == '-')
            {
                return this.CheckValueNegativ(value);
            }

            throw new ArgumentOutOfRangeException(string.Format(CultureInfo.CurrentCulture, "Invalid Toggle Mode {0}", this.Mode));
        }

        #endregion

        #region Methods

        /// <summary>
        /// The check value negativ.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool CheckValueNegativ(string value)
        {
            bool result = true;

            foreach (string description in this.Values)
            {
                result &= description != value;
            }

            return result;
        }

        /// <summary>
        /// The check value positiv.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool CheckValuePositiv(string value)
        {
            foreach (var description in this.Values)
            {
                if (description == value)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
