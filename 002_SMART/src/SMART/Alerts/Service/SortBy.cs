/*
 * Sort criterion that defaults to ascending order by lastModified as datetime.
 */
namespace SMART.Alerts.Service
{
    public class SortBy
    {
        public bool desc { get; set; }
        public string attribute = "lastModified";
        public string type = "datetime";
    }
}
