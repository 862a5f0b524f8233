/*
 * Holds a single mutable string property that starts as an empty string and applies no checks.
 */
namespace BUSINESSLAYER
{
    public class ExplicitPayment_Info_Session
    {
        private string _SUBCONTRACTOR_ID = "";

        public string SUBCONTRACTOR_ID
        {
            get { return _SUBCONTRACTOR_ID; }
            set { _SUBCONTRACTOR_ID = value; }
        }
    }
}
