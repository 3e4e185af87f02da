namespace BraveTor.Models {
    /// <summary>
    /// One evacuation training with its times, the counts of people in and out of safe zones and
    /// the safe share in percent. Duration is empty while the training has not ended.
    /// </summary>
    public class EvacuationTrainingDataObject {
        public int SequenceNum { get; set; }
        public int Log_id { get; set; }
        public string TrainingName { get; set; }
        public string Note { get; set; }
        public string StartDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public bool EndYN { get; set; }
        public string InsertDate { get; set; }
        public string InsertUser { get; set; }
        public int Safety { get; set; }
        public int NotSafety { get; set; }
        public int SafetyPercent { get; set; }
        public string Duration { get; set; }
    }
}
