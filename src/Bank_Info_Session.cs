/*
 * Holds a bank identifier as a string, starting at "-1" until a caller sets it.
 */
namespace BUSINESSLAYER {
   public class Bank_Info_Session {
       public Bank_Info_Session()
       {
       }
       public string BANK_ID
       {
           get { return _bank_id; }
           set { _bank_id = value; }
       }
       private string _bank_id = "-1";
    }
}
