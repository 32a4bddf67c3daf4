/*
 * Checks the shipped currency data, amount formatting, and the code/message/data shape of reply
 * bodies. Amounts are whole minor units, so 1250 is twelve euros fifty.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;
using VALVAVO.Solvano;
using Xunit;

namespace VALVAVO.Tests
{
    public class CurrencyTests
    {
        [Fact]
        public void ShippedCurrenciesLoadWithEurFirstAndListsTheDeviceCanUse()
        {
            Globals.LoadCurrencies();
            List<CurrencyConfig> currencies = Globals.GetCurrencies();

            Assert.Equal("EUR", currencies[0].Code);
            // The EUR recycler starts without the one-cent coin; ToggleSmallCoins adds it at run
            // time.
            Assert.DoesNotContain(1, currencies[0].CoinsRecycle!);
            foreach (CurrencyConfig cfg in currencies)
            {
                // Dispense_Cash(int) needs ascending lists; full note recyclers need a cashbox entry.
                foreach (List<int> list in new[] { cfg.CoinsRecycle!, cfg.NotesRecycle!, cfg.NotesCashbox! })
                    Assert.Equal(list.OrderBy(v => v), list);
                // Every note value in the recycler must also appear in the cashbox list.
                Assert.Subset(cfg.NotesCashbox!.ToHashSet(), cfg.NotesRecycle!.ToHashSet());
            }
        }

        [Fact]
        public void FormatCurrencyPutsTheSymbolWhereTheCurrencySays()
        {
            // An invariant culture fixes the decimal separator as a period, whatever the machine's
            // settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string before = Globals.GetCurrencies().First(c => c.SymbolBefore).Code!;

            // 1250 minor units gives 12.50; EUR places its symbol after the amount, with a space.
            Assert.Equal("12.50 €", Globals.FormatCurrency(1250, "EUR"));
            // 5 minor units gives 0.05, with the symbol directly in front and no space.
            Assert.Equal(Globals.GetCurrencyConfig(before)!.Symbol + "0.05", Globals.FormatCurrency(5, before));
        }

        [Fact]
        public void ReplyBodyHasCodeMessageAndData()
        {
            // A default reply has code 0, the message "No error" and a null data field.
            JObject empty = JObject.FromObject(new SolvanoResponse().GetResponseBody());
            Assert.Equal(0, (int)empty["code"]!);
            Assert.Equal("No error", (string?)empty["message"]);
            Assert.Equal(JTokenType.Null, empty["data"]!.Type);

            JObject full = JObject.FromObject(new SolvanoResponse(8, "No denominations", new { value = 500 }).GetResponseBody());
            Assert.Equal(8, (int)full["code"]!);
            Assert.Equal("No denominations", (string?)full["message"]);
            // The data object is serialised as a nested object, not as a string.
            Assert.Equal(500, (int)full["data"]!["value"]!);
        }
    }
}
