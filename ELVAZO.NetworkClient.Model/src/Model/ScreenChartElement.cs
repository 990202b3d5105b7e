#region Using Directives



#endregion

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// The screen chart element.
    /// </summary>
    public class ScreenChartElement : ScreenElement
    {
        #region Fields

        private string description = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets Field.
        /// </summary>
        public ScreenField Field { get; set; }

        /// <summary>
        /// Gets or sets Description. Falls back to the description of the field when not set.
        /// </summary>
        public string Description
        {
            get
            {
                if (this.description == null)
                {
                    return this.Field.Description;
                }

                return this.description;
            }

            set
            {
                this.description = value;
            }
        }
        #endregion
    }
}
