using System.Windows.Input;
using BraveTor.Commons;

namespace BraveTor.Models {
    /// <summary>
    /// Visitor with the visit details, the consent to personal data use (IndividualCheck) and the
    /// tag handed out. The _y/_n pairs hold a yes/no choice each: phone camera sticker, protective
    /// gear paid out and returned. IndividualCheck raises a change, so a row shows the consent
    /// once it is given.
    /// </summary>
    public class VisitorDataObject : NotifyPropertyChanged {
        public int SequenceNum { get; set; }
        public int ID { get; set; }
        public string VisitorName { get; set; }
        public string VisitorBirth { get; set; }
        public string Phone { get; set; }
        public string Section { get; set; }
        public string Company { get; set; }
        public string ZoneLevel_ID { get; set; }
        public string CreateDate { get; set; }
        public string CreateUser { get; set; }
        public string UpdateDate { get; set; }
        public string UpdateUser { get; set; }
        public bool MappingYN { get; set; }
        public string MappingTag { get; set; }
        private bool _individualCheck;
        public bool IndividualCheck {
            get { return _individualCheck; }

            set {
                _individualCheck = value;
                OnPropertyChanged("IndividualCheck");
            }
        }
        public string VisitDate { get; set; }
        public string VisitDept { get; set; }
        public string VisitGate { get; set; }
        public string VisitPurpose { get; set; }
        public string A_visitor { get; set; }
        public string Guard { get; set; }
        public string VehicleKind { get; set; }
        public string VehicleNumber { get; set; }
        public string InTime { get; set; }
        public string OutTime { get; set; }
        public bool Phone_sticker_y { get; set; }
        public bool Phone_sticker_n { get; set; }
        public bool Visit_ppe_pay_y { get; set; }
        public bool Visit_ppe_pay_n { get; set; }
        public bool Visit_ppe_rtr_y { get; set; }
        public ICommand TagMappingCommand { get; set; }
    }
}
