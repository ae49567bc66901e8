namespace LantaNix.Hangers.Data
{
    /// <summary>
    ///     Class that represents the UI settings preset.
    /// </summary>
    public class HangerSettingsDataRow
    {
        /// <summary>
        /// Backing fields start at 0, which the getters turn into 1 on first read.
        /// </summary>
        private double horizontal;
        private double od;
        private double vertical;

        /// <summary>
        /// Constructor to create a new HangerSettingsDataRow.
        /// </summary>
        /// <param name="OD">The OD value.</param>
        /// <param name="Horizontal">The Horizontal value.</param>
        /// <param name="Vertical">The Vertical value.</param>
        public HangerSettingsDataRow(double OD, double Horizontal, double Vertical)
        {
            this.OD = OD;
            this.Horizontal = Horizontal;
            this.Vertical = Vertical;
        }

        public HangerSettingsDataRow()
        {
        }

        public double OD
        {
            get
            {
                // A value that is unset or not positive reads back as 1, so callers never get 0
                // and never divide by 0.
                if (od <= 0) od = 1;

                return od;
            }
            // Zero or negative input is ignored, keeping the previous value instead of failing.
            set
            {
                // setter method that ensures OD value is always positive and greater than 0.
                if (value > 0) od = value;
            }
        }

        public double Horizontal
        {
            get
            {
                if (horizontal <= 0) horizontal = 1;

                return horizontal;
            }
            set
            {
                // Same rule as OD: a setting of 0 or less keeps the old spacing.
                if (value > 0) horizontal = value;
            }
        }

        public double Vertical
        {
            get
            {
                if (vertical <= 0) vertical = 1;

                return vertical;
            }
            set
            {
                if (value > 0) vertical = value;
            }
        }
    }
}
