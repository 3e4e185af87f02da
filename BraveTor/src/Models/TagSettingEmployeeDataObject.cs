using System.Windows.Input;

namespace BraveTor.Models {
    /// <summary>
    /// Employee row of the settings list, with the tag mapped to the employee and the command the
    /// row's mapping button runs.
    /// </summary>
    public class TagSettingEmployeeDataObject {
        public int SequenceNum { get; set; }
        public int ID { get; set; }
        public string EmployeeName { get; set; }
        public string EmployeeBirth { get; set; }
        public string Phone { get; set; }
        public string Section { get; set; }
        public string Department { get; set; }
        public string CreateDate { get; set; }
        public string UpdateDate { get; set; }
        public string UpdateID { get; set; }
        public bool MappingYN { get; set; }
        public string MappingTag { get; set; }
        public ICommand TagMappingCommand { get; set; }
    }
}
