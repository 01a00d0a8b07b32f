/*
 * Customer address and scheme-identifier strings, reached through Sales_hd.Customer_Ei; Salecntr
 * has the same fields except area_name and standard_country_code.
 */
namespace RalleNo.AccountModel
{
    public class Customer_ei
    {
        public string Other_Scheme_Type { get; set; }
        public string Other_id_SchemeID { get; set; }
        public string street_name { get; set; }
        public string street_name2 { get; set; }
        public string bldg_no { get; set; }
        public string city_text { get; set; }
        public string postal_code { get; set; }
        public string area_name { get; set; }
        public string district { get; set; }
        public string standard_country_code { get; set; }
    }
}
