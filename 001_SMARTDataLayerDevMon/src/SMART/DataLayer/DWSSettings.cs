/*
 * Plain holder for an address, username and password, with no validation.
 */
namespace SMART.DataLayer {
    public class DWSSettings {
        public string DWSAddress { get; set; }
        public string DWSUsername { get; set; }
        public string DWSPassword { get; set; }
    }
}
