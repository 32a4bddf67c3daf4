/*
 * Describes one coin or note denomination with its stock level, float and maximum levels, enabled
 * state and routing, and derives a text brush and a formatted value from these for display.
 */
using System.Windows.Media;

namespace VALVAVO.Solvano
{
    public class Denomination
    {
        public string? Currency { get; set; }
        public int Value { get; set; }
        public int Level { get; set; }
        public int Float_Level { get; set; }
        public int Max_Level { get; set; }
        public string? Type { get; set; }
        public bool Status { get; set; }
        public string? Routing { get; set; }
        public int Selected_Amount { get; set; } = 0;

        public Brush GetForeColor
        {
            get
            {
                // A full entry (level at or over Max_Level) is DarkRed, and so is an empty one
                // that should hold a float level. For example, with float 10, max 50 and level
                // 60, the result is DarkRed.
                return Level >= Max_Level ? Brushes.DarkRed :
                    Level >= Float_Level ? Brushes.DarkBlue :
                    Level <= 0 ? Brushes.DarkRed : Brushes.DarkBlue;
            }
        }

        /// <summary>
        /// Passes Value and Currency to Globals.FormatCurrency; the parameterless constructor
        /// leaves Currency null, so it has to be assigned before this is read.
        /// </summary>
        public string ValueFormatted => Globals.FormatCurrency(Value, Currency!);

        /// <summary>
        /// The enabled argument is stored in Status, and Selected_Amount is set back to 0.
        /// </summary>
        public Denomination(int value, string currency, string type, int level, int float_level, int max_level, bool enabled, string routing)
        {
            this.Value = value;
            this.Currency = currency;
            this.Type = type;
            this.Level = level;
            this.Float_Level = float_level;
            this.Max_Level = max_level;
            this.Status = enabled;
            this.Routing = routing;
            this.Selected_Amount = 0;
        }
        /// <summary>
        /// Leaves Level, Float_Level and Max_Level at 0, so GetForeColor returns DarkRed because 0
        /// &gt;= 0 matches the first test.
        /// </summary>
        public Denomination(int value, string currency, string type)
        {
            this.Value = value;
            this.Currency = currency;
            this.Type = type;
        }
        public Denomination()
        {
        }
    }
}
