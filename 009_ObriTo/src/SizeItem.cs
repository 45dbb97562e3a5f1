namespace ObriTo
{
    /// <summary>
    /// One pen or eraser size of the whiteboard toolbars: the dot's diameter and margin in the
    /// size list, and the stroke width it selects.
    /// </summary>
    public class SizeItem
    {
        public int diameter { get; set; }
        public int margin { get; set; }
        public int value { get; set; }
    }
}
