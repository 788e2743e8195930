/*
 * Plain data shapes with no parsing logic: a page of companies with a total count, an empty type,
 * and an electronic journal status held as public string fields. Members typed object are left
 * untyped.
 */
using System.Collections.Generic;

namespace SMART.Models
{
    public class Company
    {
        public int id { get; set; }
        public string name { get; set; }
        public string vatNumber { get; set; }
        public object fiscalCode { get; set; }
        public bool active { get; set; }
        public List<object> hasStores { get; set; }
    }

    public class DWCompaniesResponse
    {
        public List<Company> companies { get; set; }
        public int totalCount { get; set; }
    }
    public class EpsonDGFEInfo
    {

    }

    /// <summary>
    /// Holds public fields rather than properties, and every value as a string.
    /// </summary>
    public class RTDGFEStatus
    {
        public string Operator;
        public string EJStatus;
        public string EJPercentageUtilisation;
        public string EJCardSequenceNumber;
        public string Size;
        public string NU;
    }
}
