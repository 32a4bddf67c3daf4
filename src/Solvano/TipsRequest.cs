/*
 * Holds tip options: enabled and required flags, a timeout, permission for custom amounts and an
 * optional preset array.
 */
namespace VALVAVO.Solvano
{
    public class TipsRequest
    {
        public bool Enabled { get; set; }
        public bool Required { get; set; }
        public int Timeout { get; set; }
        public bool CustomAllowed { get; set; }
        public int[]? Preconfigured { get; set; }
    }
}
