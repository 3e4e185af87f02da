namespace BraveTor.Models {
    /// <summary>
    /// Text memo placed on a floor map at xpos, ypos, with its font and colours.
    /// </summary>
    public class MemoDataObject {
        public uint id { get; }
        public int floor_id { get; set; }
        public string text { get; set; }
        public double xpos { get; set; }
        public double ypos { get; set; }
        public int font_size { get; set; }
        public string font_weight { get; set; }
        public string font_color { get; set; }
        public string back_color { get; set; }

        public MemoDataObject(uint memo_id) {
            id = memo_id;
        }
    }
}
