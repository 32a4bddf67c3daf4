namespace VALVAVO.Solvano
{
    /// <summary>
    /// One denomination's stock when a transaction closed.
    /// </summary>
    public class EndSnapshotEntry
    {
        public int Value { get; set; }
        public string? Currency { get; set; }
        public int Count { get; set; }
        public string? Unit { get; set; }
        public string? Routing { get; set; }
    }
}
