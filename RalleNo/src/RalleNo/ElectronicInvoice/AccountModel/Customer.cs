/*
 * Carries one string, cu_name, as Sales_hd's customer record.
 */
namespace RalleNo.AccountModel
{
    public class Customer
    {
        public string cu_name { get; set; }
    }
}
