using Newtonsoft.Json;

namespace VALVAVO.Solvano
{
    /// <summary>
    /// Currency settings read from JSON with snake_case keys. The lists stay null when their keys
    /// are absent.
    /// </summary>
    public class CurrencyConfig
    {
        [JsonProperty("code")]
        public string? Code { get; set; }    // ISO 3-letter currency code

        [JsonProperty("symbol")]
        public string? Symbol { get; set; }  // currency symbol e.g., $ or £

        /// <summary>
        /// True when the symbol is written before the amount.
        /// </summary>
        [JsonProperty("symbol_before")]
        public bool SymbolBefore { get; set; }

        [JsonProperty("coins_recycle")]
        public List<int>? CoinsRecycle { get; set; }   // denominations in cents

        [JsonProperty("notes_recycle")]
        public List<int>? NotesRecycle { get; set; }   // denominations in cents

        [JsonProperty("notes_cashbox")]
        public List<int>? NotesCashbox { get; set; }   // denominations in cents
    }
}
