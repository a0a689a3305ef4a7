namespace SelleVan.Utilities
{
    /// <summary>
    /// Contains number of used limitation
    /// </summary>
    public sealed class UsedLimitation
    {
        #region Property Members
        private Ellemex.License.LicenseLimitationId _id;
        /// <summary>
        /// Limitation Id
        /// </summary>
        public Ellemex.License.LicenseLimitationId Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Count for the limitation; the constructor doc treats 0 as the limitation being used up,
        /// so 0 is not a neutral default.
        /// </summary>
        private int _value;
        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion //Property Members
        
        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">limitation id</param>
        /// <param name="value">limitation value (0-limitation used)</param>
        public UsedLimitation(Ellemex.License.LicenseLimitationId id, int value)
        {
            _id = id;
            _value = value;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public UsedLimitation()
        {
            // The default constructor sets only the id to Undefined; Value stays 0, which callers
            // reading 0 as "used" would misread.
            _id = Ellemex.License.LicenseLimitationId.LicenseLimitationId_Undefined;
        }
        #endregion //Public Methods
    }
}
