/*
 * Holds three values as plain properties: a message id, a search condition and a master type. The
 * strings start empty and the master type starts at 2. There is no validation or logic beyond
 * storing and returning them.
 */
namespace BUSINESSLAYER
{
    public class SMS_Info_Session
    {
        #region VARIABLE DECLARATION

        string _MessageID = string.Empty;
        string _search_Condition = string.Empty;
        /// <summary>
        /// Starts at 2, so a caller that never sets MASTER_TYPE reads 2 rather than 0.
        /// </summary>
        int _master_Type = 2;
        #endregion

        #region GENERAL METHODS

        public SMS_Info_Session()
        { }

        /// <summary>
        /// Returns the last value assigned. Null is accepted and stored as is.
        /// </summary>
        public string MESSAGEID
        {
            get
            {
                return _MessageID;
            }
            set
            {
                _MessageID = value;
            }
        }


        public string SEARCH_CONDITION
        {
            get
            {
                return _search_Condition;
            }
            set
            {
                _search_Condition = value;
            }
        }

        public int MASTER_TYPE
        {
            get { return _master_Type; }
            set { _master_Type = value; }
        }
        #endregion GENERAL METHODS
    }
}
