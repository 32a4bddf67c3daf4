/*
 * Drives the single Device returned by Globals through level generation, level settings, the
 * small-coin toggle, cash insertion and transaction queueing. Creating a Transaction makes it the
 * device's active transaction unless it is queued. Because every test shares this one device,
 * tests start by zeroing levels and end with an idle transaction. The constructor selects EUR
 * before each test.
 */
using VALVAVO.API.Content;
using VALVAVO.Solvano;
using Xunit;
using Transaction = VALVAVO.Solvano.Transaction;

namespace VALVAVO.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Every test instance gets the same global device, so its state carries over from one test
        /// to the next.
        /// </summary>
        private readonly Device device = Globals.GetDevice();

        public DeviceTests()
        {
            Globals.SelectedCurrency = "EUR";
        }

        [Fact]
        public void GeneratedLevelsFollowTheCurrencyAndZeroLevelsEmptyThem()
        {
            CurrencyConfig eur = Globals.GetCurrencyConfig("EUR")!;
            // Expected order: recycled coins, then recycled notes, then cashbox notes, each in the
            // order the currency lists them.
            var expected = eur.CoinsRecycle!.Select(v => (v, "coin", "recycle"))
                .Concat(eur.NotesRecycle!.Select(v => (v, "note", "recycle")))
                .Concat(eur.NotesCashbox!.Select(v => (v, "note", "cashbox")));

            device.FillDeviceRandomly();
            Assert.Equal(expected, device.denominations.Select(d => (d.Value, d.Type!, d.Routing!)));
            // Allowed ranges: coins 25 to 374, recycled notes 7 to 44, cashbox notes 0 to 29.
            Assert.All(device.denominations, d => Assert.InRange(d.Level,
                d.Type == "coin" ? 25 : d.Routing == "recycle" ? 7 : 0,
                d.Type == "coin" ? 374 : d.Routing == "recycle" ? 44 : 29));

            // Zeroing keeps the same entries in the same order and only sets every level to 0.
            device.SetZeroLevels();
            Assert.Equal(expected, device.denominations.Select(d => (d.Value, d.Type!, d.Routing!)));
            Assert.All(device.denominations, d => Assert.Equal(0, d.Level));
        }

        [Fact]
        public void FloatAndMaxLevelsChangeOnlyTheRecycleEntryOfTheValue()
        {
            device.SetZeroLevels();
            // EUR's 500 note has both a recycle entry and a cashbox entry, so the test can show
            // that only the recycle entry changes.
            var levels = new List<SetDenominationLevel> { new SetDenominationLevel { Value = 500, Level = 7 } };

            device.Set_Float_Level(levels);
            device.Set_Max_Level(levels);

            Denomination recycled = device.denominations[device.FindDenomination(500, "recycle")];
            Denomination cashbox = device.denominations[device.FindDenomination(500, "cashbox")];
            Assert.Equal((7, 7), (recycled.Float_Level, recycled.Max_Level));
            // The cashbox entry keeps the values it had after zeroing, 0 and 500.
            Assert.Equal((0, 500), (cashbox.Float_Level, cashbox.Max_Level));
            Assert.All(device.denominations.Where(d => d != recycled && d.Routing == "recycle"),
                d => Assert.NotEqual(7, d.Float_Level));
        }

        [Fact]
        public void SmallCoinsToggleAddsTheOneCentCoinFirstAndRemovesIt()
        {
            device.SetZeroLevels();
            int count = device.denominations.Count;

            // The one-cent coin goes in at index 0, which keeps the list in ascending order.
            device.ToggleSmallCoins();
            Assert.Equal((1, "coin", "recycle"), (device.denominations[0].Value, device.denominations[0].Type, device.denominations[0].Routing));
            Assert.Equal(count + 1, device.denominations.Count);

            device.ToggleSmallCoins();
            Assert.Equal(count, device.denominations.Count);
            // FindDenomination returns -1 for a value and routing that are not in the list.
            Assert.Equal(-1, device.FindDenomination(1, "recycle"));
        }

        [Fact]
        public void CoinIntoAFullRecyclerIsRefusedUncredited()
        {
            device.SetZeroLevels();
            Denomination coin = device.denominations[device.FindDenomination(200, "recycle")];
            coin.Max_Level = 0;
            // Creating the payment makes it the active transaction, so the inserted coin is
            // counted against it.
            Transaction payment = new Transaction("payment", requested: 1000);

            device.Insert_Cash(200);

            // With Max_Level 0 the coin is refused: nothing is credited and the level stays at 0.
            Assert.Equal((0, 0), (payment.Inserted, coin.Level));
            Assert.Empty(payment.denominations_inserted);
            // Resets the device to idle for the tests that follow.
            _ = new Transaction("idle");
        }

        [Fact]
        public void NewTransactionRunsUnlessQueuedAndTipsAddToWhatIsDue()
        {
            Transaction refill = new Transaction("refill");
            Assert.Same(refill, device.ActiveTransaction);
            Assert.Equal("refill", device.GetDeviceStatus());

            // This placeholder takes queue position 1, so the next queued payment lands at 2.
            device.TransactionQueue.Add(new Transaction("payment", queueAllowed: true));
            Transaction queued = new Transaction("payment", requested: 1000, tipsAmount: 150, queueAllowed: true);
            // While the refill is running, a transaction that allows queueing waits in the queue
            // instead of replacing it.
            Assert.Same(refill, device.ActiveTransaction);
            Assert.Equal("refill", device.GetDeviceStatus());
            Assert.Equal(2, queued.QueuePosition);
            // TotalDue is requested plus tips: 1000 + 150 = 1150.
            Assert.Equal(1150, queued.TotalDue);

            // The queue is emptied before going idle, so no queued payment stays behind for later
            // tests.
            device.TransactionQueue.Clear();
            _ = new Transaction("idle");
            Assert.Equal("idle", device.GetDeviceStatus());
        }
    }
}
