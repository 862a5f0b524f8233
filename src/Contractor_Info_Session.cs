/*
 * Holds contractor page state in plain properties, each of which reads and writes its own backing
 * field with no checks or side effects. All values are strings except IsActive. A new instance
 * starts with ContractorId "0", IsActive -1 and every other value empty.
 */
namespace BUSINESSLAYER
{
    public class Contractor_Info_Session
    {
        /// <summary>
        /// Starts as the string "0" rather than empty, so readers that parse it get 0 before any
        /// contractor is set.
        /// </summary>
        private string _ContractorId = "0";
        private string _Contractor_Name = string.Empty;
        private string _NotesId = string.Empty;
        private string _Thanks_Message = string.Empty;
        private string _Thanks_Url = string.Empty;
        private string _SearchContractor = "";
        private string _SearchNotes = "";
        private string _Contract_Id = "";
        /// <summary>
        /// The only int property, and it starts at -1 rather than 0.
        /// </summary>
        private int _IsActive = -1;
        private string _registration_number=string.Empty;
        private string _conmode = string.Empty;

        /// <summary>
        /// Setters store any value, including null, and the getter then returns null rather than
        /// the empty default.
        /// </summary>
        public string Thanks_Message
        {
            set
            {
                _Thanks_Message = value;
            }
            get
            {
                return _Thanks_Message;
            }
        }
        public string Thanks_Url
        {
            set
            {
                _Thanks_Url = value;
            }
            get
            {
                return _Thanks_Url;
            }
        }
        public string ContractorId
        {
            set
            {
                _ContractorId = value;
            }
            get
            {
                return _ContractorId;
            }
        }
        public string Contractor_Name
        {
            set
            {
                _Contractor_Name = value;
            }
            get
            {
                return _Contractor_Name;
            }
        }
        public string NotesId
        {
            set
            {
                _NotesId = value;
            }
            get
            {
                return _NotesId;
            }
        }

        public string SearchContractor
        {
            set
            {
                _SearchContractor = value;
            }
            get
            {
                return _SearchContractor;
            }
        }
        public string SearchNotes
        {
            set
            {
                _SearchNotes = value;
            }
            get
            {
                return _SearchNotes;
            }
        }

        public string Contract_Id
        {
            set
            {
                _Contract_Id = value;
            }
            get
            {
                return _Contract_Id;
            }
        }

        public int IsActive
        {
            set
            {
                _IsActive = value;
            }
            get
            {
                return _IsActive;
            }
        }

        /// <summary>
        /// Unlike the other properties, this one is named in upper case, while its backing field is
        /// lower case.
        /// </summary>
        public string REGISTRATION_NUMBER
        {
            set
            {
                _registration_number = value;
            }
            get
            {
                return _registration_number;
            }
        }
        public string CON_MODE
        {
            set
            {
                _conmode = value;
            }
            get
            {
                return _conmode;
            }
        }
    }
}
