using VALVAVO.API.Content;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace VALVAVO.Solvano
{
	/// <summary>
	/// Holds stock as one entry per value and routing ("recycle" or "cashbox") and runs each cash
	/// operation against ActiveTransaction. Amounts are integers shown as hundredths by
	/// Globals.FormatCurrency.
	/// </summary>
	internal class Device
	{
		public List<Denomination> denominations;

		/// <summary>
		/// Defaults given to every recycle entry by FillDeviceRandomly and SetZeroLevels;
		/// max_cashbox is the cashbox capacity.
		/// </summary>
		private int float_coins = 100;
		private int float_notes = 30;
		private int max_coins = 1500;
		private int max_notes = 180;

		// Current device status
		private string Status = "idle";
		private readonly object paymentStart = new object();
		private int max_cashbox = 500;

		public string SerialNumber = "0123 01 0123 01 01234";
		public string Name = "Solvano SelfPay Simulator";
		public string VpnAddress = "4.0.0.1";
		public string Model = "Solvano SelfPay 460";
		public string Language = "it";
		public bool IsConfigured = true;
		public string DateTimeFormat = "%H:%M:%S %d/%m/%Y";
		public int CashboxValueNotification = 1000;
		public string TimeZone = "Europe/Rome";
		public int SilenceNotificationMinutes = 60;

		/// <summary>
		/// Read on each access, so a new SelectedCurrency takes effect at the next fill or toggle.
		/// </summary>
		private string Currency
		{
			get { return Globals.SelectedCurrency; }
		}
		public Transaction ActiveTransaction;
		public event EventHandler? LevelsChanged;
		public List<Transaction> TransactionQueue;
		public List<Transaction> TransactionReport;
		public bool UseImperialSystem;
		public bool TrustedMode;
		public int RoundChangeAmount;
		public bool LockDownLowLevels;
		public bool MainDoorOpen;
		public bool SmallCoinsEnabled;
		public bool LockNotDispensableAmount;
		public bool LockDeviceAlmostEmpty;
		public bool ManageSmallCoin;
		public bool HideDisplaySensitiveData;
		public bool AllowUnsafeApi;
		public bool AlwaysOn;
		public bool EmptyCashboxOnRemove;
		public bool UseSolvanoCa;
		public int? NoteInletCapacity;
		public Device()
		{
			denominations = new List<Denomination>();
			TransactionReport = new List<Transaction>();
			TransactionQueue = new List<Transaction>();
		}

		/* Propose a single coin denomination which has the purpose of rounding the change
		 * given to the customer. It works only if the device currency has a coin equal to 1 currency unit.*/
		public void ToggleSmallCoins()
		{
			SmallCoinsEnabled = !SmallCoinsEnabled;
			if (SmallCoinsEnabled)
			{
				Random random = new Random();
				// At index 0 this coin comes first in list order, so greedy change picks it only
				// when nothing larger fits. random.Next(5, 50) gives 5 to 49, which times 0.25 and
				// truncated gives 1 to 12 pieces; float and max are both 25.
				denominations.Insert(0, new Denomination(1, Currency, "coin", (int)(random.Next(5, (int)(this.float_coins * 0.5)) * 0.25), (int)(this.float_coins * 0.25), (int)(this.float_coins * 0.25), true, "recycle"));
			}
			else
				denominations.Remove(denominations[FindDenomination(1, "recycle")]);
			LevelsChanged?.Invoke(this, EventArgs.Empty);
		}

		// Get functions
		public string GetDeviceCurrency() { return Currency; }
		public string GetDeviceStatus() { return Status; }
		public void SetDeviceStatus(string status) { Status = status; }

		public void EmptyCashboxAll(string reason = "", string reference = "")
		{
			// The result is discarded; the steps below work on ActiveTransaction.
			_ = new Transaction("cashbox", reason, reference);
			Empty_Cashbox(true, true);
			ActiveTransaction.CloseTransaction();
		}
		public void EmptyCashboxCoins(string reason = "", string reference = "")
		{
			_ = new Transaction("cashbox_coins", reason, reference);
			Empty_Cashbox(true, false);
			ActiveTransaction.CloseTransaction();
		}
		public void EmptyCashboxNotes(string reason = "", string reference = "") 
		{ 
			_ = new Transaction("cashbox_notes", reason, reference);
			Empty_Cashbox(false, true);
			ActiveTransaction.CloseTransaction();
		}
		public void FloatAll(string reason = "", string reference = "") 
		{
			_ = new Transaction("float", reason, reference);
			Dispense_And_Transfer_Cash_Float(true, true);
			ActiveTransaction.CloseTransaction();
		}
		public void FloatCoins(string reason = "", string reference = "") 
		{
			_ = new Transaction("float_coins", reason, reference);
			Dispense_And_Transfer_Cash_Float(true, false);
			ActiveTransaction.CloseTransaction();
		}
		public void FloatNotes(string reason = "", string reference = "") 
		{
			_ = new Transaction("float_notes", reason, reference);
			Dispense_And_Transfer_Cash_Float(false, true);
			ActiveTransaction.CloseTransaction();
		}

		public void EmptyAll(string reason = "", string reference = "") 
		{
			int val = 0; 
			// Only recycle stock is counted, so cashbox stock stays for the EmptyCashbox methods.
			foreach (var den in denominations) 
			{ 
				if (den.Routing == "recycle") 
					val += den.Value * den.Level; 
			} 
			_ = new Transaction("empty", reason, reference, val);
			Dispense_And_Transfer_Cash_All(val, true, true);
			ActiveTransaction.CloseTransaction();
		}
		public void EmptyCoins(string reason = "", string reference = "") 
		{
			int val = 0; 
			foreach (var den in denominations) 
			{ 
				if (den.Routing == "recycle" && den.Type == "coin") 
					val += den.Value * den.Level; 
			} 
			_ = new Transaction("empty_coins", reason, reference, val);
			Dispense_And_Transfer_Cash_All(val, true, false);
			ActiveTransaction.CloseTransaction();
		}
		public void EmptyNotes(string reason = "", string reference = "") 
		{
			int val = 0; 
			foreach (var den in denominations) 
			{ 
				if (den.Routing == "recycle" && den.Type == "note") 
					val += den.Value * den.Level; 
			} 
			_ = new Transaction("empty_notes", reason, reference, val);
			Dispense_And_Transfer_Cash_All(val, false, true);
			ActiveTransaction.CloseTransaction();
		}

		/// <summary>
		/// The customer first inserts the total of the requested pieces (4 x 5 gives 20). The
		/// device then hands out those pieces and returns any overpayment as greedy change.
		/// </summary>
		internal void Change_Denominations(List<VALVAVO.API.Content.SimpleDenomination> lst,
			string reason = "", string reference = "")
		{
			ShowPaymentWindow();
			int val = 0;
			foreach (var den in lst)
			{
				val += den.Value * den.Level;
			}
			Transaction change = new Transaction("change_denominations", reason, reference, val);

			// Not marked as background, so this waiting thread keeps the process alive, unlike the
			// payment thread. It ends without dispensing once CancelChange has closed its transaction.
			Thread thread = new Thread(() =>
			{
				do
				{
					Thread.Sleep(100);
				}
				while (ActiveTransaction == change && ActiveTransaction.Inserted < ActiveTransaction.Requested);
				if (ActiveTransaction != change)
					return;
				// Close payment popup
				HidePaymentWindow();

				List<Denomination> result = new List<Denomination>();
				foreach (var den in lst)
				{
					Denomination temp = new Denomination(den.Value, den.Currency, den.Type);
					temp.Level = den.Level;
					result.Add(temp);
				}
				// Dispense_Cash sets Requested to the same list total, so the overpayment test
				// below still compares against the amount asked for.
				Dispense_Cash(result);
				if (ActiveTransaction.Inserted > ActiveTransaction.Requested)
				{
					Dispense_Cash(ActiveTransaction.Inserted - ActiveTransaction.Requested);
				}
				ActiveTransaction.CloseTransaction();

			});
			thread.Start();
		}
		public void Cancel_Change()
		{
			// Inserted cash goes back as greedy change, not necessarily as the same pieces.
			int inserted = ActiveTransaction.Inserted;
			Dispense_Cash(inserted);
			ActiveTransaction.CloseTransaction();
		}

		public void Withdrawal_Denominations(List<API.Content.SimpleDenomination> lst,
			string reason="", string reference="")
		{
			_ = new Transaction("withdrawal_denominations", reason, reference);
			List<Denomination> result = new List<Denomination>();
			foreach (var den in lst)
			{
				Denomination temp = new Denomination(den.Value, den.Currency, den.Type);
				temp.Level = den.Level;
				result.Add(temp);
			}
			Dispense_Cash(result);
			ActiveTransaction.CloseTransaction();
		}

		public void Withdrawal(int amount, string reason="", string reference="")
		{
			_ = new Transaction("withdrawal", reason, reference, amount);
			Dispense_Cash(amount);
			ActiveTransaction.CloseTransaction();
		}
		public void Refill(string reason="", string reference="")
		{
			ShowPaymentWindow();
			_ = new Transaction("refill", reason, reference);
		}

		/* Prevent the user from inserting new bills or coins. */
		public void StopRefill()
		{
			ActiveTransaction.CloseTransaction();
			HidePaymentWindow();
		}

		/* Alias of "refill": only inserts cash in the device */
		public void StartDeposit(string reason = "", string reference = "")
		{
			// Operation "deposit" gets payment routing in Insert_Cash: recycle up to Max_Level,
			// then cashbox for notes.
			ShowPaymentWindow();
			_ = new Transaction("deposit", reason, reference);
		}
		public void StopDeposit()
		{
			ActiveTransaction.CloseTransaction();
			HidePaymentWindow();
		}

		public void Transaction(API.Content.StartPayment paymentInfo, string remoteIp = "")
		{
			// Runs on its own thread so the caller is not blocked while cash is awaited. A busy
			// device queues the request; an idle one starts it at once. The check and the start
			// are one step, so two requests can't both find the device idle.
			var t = new Thread(() =>
			{
				Stopwatch stopWatch = new Stopwatch();
				stopWatch.Start();

				Transaction payment;
				lock (paymentStart)
				{
					// Check if there is already a transaction
					if (GetDeviceStatus() != "idle")
					{
						// At this point, we already have a transaction: it can def. be enqueued but not be run directly.
						Globals.GetDevice().TransactionQueue.Add(new Transaction("payment", paymentInfo.Reason, paymentInfo.Reference,
							paymentInfo.Amount, 0, 0, 0, paymentInfo.Timeout, paymentInfo.TipsEnabled, paymentInfo.TipsAmount, 0, remoteIp,
							true, paymentInfo.AllowExternalCancel, paymentInfo.CustomDisplayMessage));
						Globals.GetLogger().UpdateQueue();
						return;
					}
					// Report queue now
					Globals.GetLogger().UpdateQueue();

					// Start transaction
					// Show payment popup with features settings
					ShowPaymentWindow(paymentInfo);

					// The running copy has QueueAllowed false and QueuePosition 0.
					payment = new Transaction("payment", paymentInfo.Reason, paymentInfo.Reference,
						paymentInfo.Amount, 0, 0, 0, paymentInfo.Timeout, paymentInfo.TipsEnabled, paymentInfo.TipsAmount, 0, remoteIp,
						false, paymentInfo.AllowExternalCancel, paymentInfo.CustomDisplayMessage)
						{ QueuePosition = 0 };
				}
				do
				{
					// Timeout is in seconds and is checked every 200 ms; a value of 0 or less
					// waits without limit.
					if (stopWatch.Elapsed >= TimeSpan.FromSeconds(paymentInfo.Timeout)
						&& paymentInfo.Timeout > 0)
					{
						TimeoutTransaction();
						stopWatch.Stop();
						return; // If timeout expired, exit
					}
					Thread.Sleep(200);
				}
				while (ActiveTransaction == payment && payment.Status == "running" && ActiveTransaction.Inserted < ActiveTransaction.TotalDue);

				// CancelPayment or CommitPayment has taken this payment over, or closed it.
				if (ActiveTransaction != payment || payment.Status != "running")
					return;

				int diff = ActiveTransaction.Inserted - ActiveTransaction.TotalDue;

				// The loop exits only once Inserted reaches TotalDue, so diff is never negative.
				// For example, 1250 due and 2000 inserted returns 750 as change.
				if (diff >= 0)
				{
					int val = Math.Abs(diff);
					if (val > 0)
						Dispense_Cash(val);
				}

				// Close payment popup
				HidePaymentWindow();

				ActiveTransaction.CloseTransaction();
			});
			// As a background thread it does not keep the process alive on exit.
			t.IsBackground = true;
			t.Start();
		}

		public void CancelTransaction()
		{
			// The status is set first, so the waiting payment thread stops before all inserted
			// cash is refunded as greedy change; only End differs from TimeoutTransaction.
			ActiveTransaction.Status = "cancelling";
			int inserted = ActiveTransaction.Inserted;
			Dispense_Cash(inserted);
			ActiveTransaction.End = "canceled";
			ActiveTransaction.CloseTransaction();
		}
		public void TimeoutTransaction()
		{
			ActiveTransaction.Status = "cancelling";
			int inserted = ActiveTransaction.Inserted;
			Dispense_Cash(inserted);
			ActiveTransaction.End = "timeout";
			ActiveTransaction.CloseTransaction();
		}
		public void CommitTransaction()
		{
			// Closes without returning any inserted cash. The payment thread ends without closing
			// the payment window, so it is closed here, before a queued payment opens its own.
			ActiveTransaction.Status = "stopping";
			ActiveTransaction.End = "stopped";
			HidePaymentWindow();
			ActiveTransaction.CloseTransaction();
			Globals.GetLogger().WriteActiveTransaction(); // This is needed in case the transaction does not dispense or transfer any notes
		}

		/// <summary>
		/// Insert an amount (bill or coin) inside the device. Useful ONLY for a "real" payment
		/// (i.e. a payment comes from the software only when the machine is in use from the user, and not
		/// from the cash management or maintenance menu).
		/// </summary>
		/// <param name="amount"></param>
		public void Insert_Cash(int amount)
		{
			bool cashbox_only = false;
			// A value is looked up as a recycle entry first; only values without one are treated
			// as cashbox-only.
			int den_idx = FindDenomination(amount, "recycle");
			if (den_idx == -1)
			{
				den_idx = FindDenomination(amount, "cashbox");
				cashbox_only = true;
			}

			// A disabled denomination (Status false) is rejected before any stock or credit
			// changes.
			Denomination den = denominations[den_idx];

			// Check if the currency is active on the machine
			if (!den.Status)
				return;

			// During a refill, only recycle denominations below their float level are taken.
			// Anything else returns before Inserted is touched, so it is neither stored nor
			// credited.
			if (ActiveTransaction.Operation == "refill")
			{
				if (den.Level < den.Float_Level && !cashbox_only)
				{
					den.Routing = "recycle";
					den.Level++;
				}
				else
				{
					return;
				}
			}
			else if(cashbox_only)
			{
				// Cashbox-only values always go to the cashbox, with no check against Max_Level.
				den.Routing = "cashbox";
				den.Level++;
			}
			else if(den.Level < den.Max_Level)
			{
				den.Routing = "recycle";
				den.Level++;
			}
			else if(den.Type == "note")
			{
				// A full note recycler overflows into the cashbox entry of the same value, which
				// must exist.
				den = denominations[FindDenomination(amount, "cashbox")];
				den.Routing = "cashbox";
				den.Level++;
			}
			else
			{
				// A coin has no cashbox to overflow into: with its recycler full it is refused.
				return;
			}

			bool exists = false;

			// Inserted pieces are tallied per value and routing, so the same note can appear
			// twice: once recycled and once sent to the cashbox.
			for (int i = 0; i < ActiveTransaction.denominations_inserted.Count; i++)
			{
				if (ActiveTransaction.denominations_inserted[i].Value == amount
					&& ActiveTransaction.denominations_inserted[i].Routing == den.Routing)
				{
					ActiveTransaction.denominations_inserted[i].Level++;
					exists = true;
					break;
				}
			}

			if (!exists)
			{
				Denomination new_den = new Denomination(den.Value, den.Currency ?? "", den.Type ?? "", 1,
					den.Float_Level, den.Max_Level, den.Status, den.Routing ?? "");
				ActiveTransaction.denominations_inserted.Add(new_den);
			}
			LevelsChanged?.Invoke(this, EventArgs.Empty);
			// Inserted rises only after stock and tally are updated. The payment loops poll it, so
			// by the time they see the new total the pieces are already recorded.
			ActiveTransaction.Inserted += amount;
			Globals.GetLogger().WriteActiveTransaction();
		}

		/// <summary>
		/// Empty all the coins and notes in the cashbox, unless
		/// one of the two parameters is set to false.
		/// </summary>
		public void Empty_Cashbox(bool coins, bool notes)
		{
			int val = 0; 
			foreach (var den in denominations) 
			{
				if (den.Routing == "cashbox")
				{
					if ((den.Type == "coin" && coins) || (den.Type == "note" && notes))
					{
						val += den.Value * den.Level;
					}
				}
			}

			// Requested is the cashbox value of the selected types; for example, 3 x 50 plus 2 x
			// 20 gives 190.
			ActiveTransaction.Requested = val;

			// Each stocked entry is emptied in one step and logged as a single line holding its
			// whole level. One pass zeroes every selected entry and brings rem to zero.
			int rem = val;
			do
			{
				for (int i = 0; i < denominations.Count; i++)
				{
					if (denominations[i].Routing   == "cashbox")
					{
						if ((denominations[i].Type == "coin" && coins) || denominations[i].Type == "note" && notes)
						{
							if (denominations[i].Level > 0)
							{
								// Slow down operation
								Thread.Sleep(Globals.GetDispenseDelay());
								// Update remaining value
								rem -= denominations[i].Value * denominations[i].Level;
								Denomination new_den = new Denomination(denominations[i].Value, denominations[i].Currency ?? "", denominations[i].Type ?? "", denominations[i].Level,
								denominations[i].Float_Level, denominations[i].Max_Level, denominations[i].Status, "cashbox");
								ActiveTransaction.denominations_dispensed.Add(new_den);
								ActiveTransaction.Dispensed += denominations[i].Value * denominations[i].Level;
								Globals.GetLogger().WriteActiveTransaction();
								denominations[i].Level = 0;
								LevelsChanged?.Invoke(this, EventArgs.Empty);
							}
						}
					}
				}
			}
			while (rem > 0);
		}

		/// <summary>
		/// Dispense a list of denominations from the device. Useful ONLY for a "real" transaction
		/// (see "Insert_Cash" description for a list of "fake" transactions)
		/// </summary>
		/// <param name="ds"></param>
		public void Dispense_Cash(List<Denomination> ds)
		{
			// val counts down as pieces leave, while total keeps the amount asked for so the
			// partial threshold stays fixed. For example, 3 x 20 gives 60, and partial mode stops
			// after two pieces, when 20 is left (20 <= 30).
			int total = 0;
			int val = 0;
			foreach (var den in ds) 
			{ 
				val += (den.Level * den.Value);
				total += (den.Level * den.Value);
			}

			ActiveTransaction.Requested = val;

			// The pass repeats only while Not_dispensed is still zero or below and value remains,
			// so any shortfall recorded in a pass ends the loop.
			do
			{
				// Dispense mode selector
				if (Globals.GetDispenseOutput() == DispenseOutput.NONE)
				{
					ActiveTransaction.Not_dispensed += val;
					Globals.GetLogger().WriteActiveTransaction();
					return;
				}

				foreach (var den in ds)
				{
					for (int i = 0; i < den.Level; i++)
					{
						// Only the recycle entry of the same value is drawn on; the cashbox stock
						// of that value is never used.
						int idx = FindDenomination(den.Value, "recycle");

						// In any case, dispense over cashbox isn't allowed
						if (denominations[idx].Level > 0)
						{
							// Slow down operation
							Thread.Sleep(Globals.GetDispenseDelay());

							denominations[idx].Level--;

							bool exists = false;

							for (int j = 0; j < ActiveTransaction.denominations_dispensed.Count; j++)
							{
								// Dispensed pieces are merged by value alone, unlike inserted
								// ones, which are also split by routing.
								if (ActiveTransaction.denominations_dispensed[j].Value == denominations[idx].Value)
								{
									ActiveTransaction.denominations_dispensed[j].Level++;
									exists = true;
									break;
								}
							}
							if (!exists)
							{
								Denomination new_den = new Denomination(denominations[idx].Value, denominations[idx].Currency ?? "", denominations[idx].Type ?? "", 1,
								denominations[idx].Float_Level, denominations[idx].Max_Level, denominations[idx].Status, denominations[idx].Routing ?? "");
								ActiveTransaction.denominations_dispensed.Add(new_den);
							}
							val -= denominations[idx].Value;
							ActiveTransaction.Dispensed += denominations[idx].Value;
							LevelsChanged?.Invoke(this, EventArgs.Empty);
						}
						else
						{
							// Out of stock. The pieces of this entry still owed go to
							// Not_dispensed, and only this denomination's loop ends; later entries
							// in the list are still tried in this pass.
							ActiveTransaction.Not_dispensed += den.Value * (den.Level - i);
							break;
						}

						// In partial dispense mode, stop if remaining value is lower than half of the request
						if (Globals.GetDispenseOutput() == DispenseOutput.PARTIAL
							&& val <= total/2)
						{
							ActiveTransaction.Not_dispensed = val;
							break;
						}

						Globals.GetLogger().WriteActiveTransaction();
					}
				}
				Globals.GetLogger().WriteActiveTransaction();
			}
			while (ActiveTransaction.Not_dispensed <= 0 && val > 0);
		}

		/// <summary>
		/// Dispense a certain amount of cash. Useful ONLY for a "real" transaction
		/// (see "Insert_Cash" description for a list of "fake" transactions)
		/// </summary>
		/// <param name="amount"></param>
		public void Dispense_Cash(int amount)
		{
			// Greedy change, one piece per pass. Each pass re-scans the stock, so level changes
			// made elsewhere are seen for the next piece.
			int rem_val = amount;
			// In case the popup is visible, close it instead of closing the API service, to decrease bug frequency
			HidePaymentWindow();
			do
			{
				// Dispense mode selector
				if (Globals.GetDispenseOutput() == DispenseOutput.NONE)
				{
					ActiveTransaction.Not_dispensed += rem_val;
					Globals.GetLogger().WriteActiveTransaction();
					return;
				}

				int next_value = denominations[0].Value;
				int next_idx = -1;

				// Get the next piece to dispense from the device (not from the cashbox)
				for (int i = 0; i < denominations.Count; i++)
				{
					// The second test always holds, because Value <= rem_val makes its left side
					// zero or negative. So the pick is the last stocked recycle entry in list
					// order that is not larger than the remainder. That is the largest one only
					// when entries are stored in ascending value.
					if (denominations[i].Routing == "recycle" 
						&& denominations[i].Level > 0
						&& denominations[i].Value <= rem_val 
						&& denominations[i].Value - rem_val <= Math.Abs(next_value - rem_val))
					{
						next_idx = i;
						next_value = denominations[i].Value;
					}
				}

				// Check there aren't enough remaining bills to sum the remaining amount (like in partial mode)
				if (Globals.GetDispenseOutput() == DispenseOutput.PARTIAL && rem_val <= amount/2)
				{
					// In partial mode this check runs before each piece. With amount 35 the loop
					// stops once rem_val is 17 or less (35/2 rounds down), and the rest goes to
					// Not_dispensed.
					next_idx = -1;
				}

				if (next_idx != -1)
				{
					// Slow down operation
					Thread.Sleep(Globals.GetDispenseDelay());

					rem_val -= next_value;
					denominations[next_idx].Level--;

					bool exists = false;

					for (int i = 0; i < ActiveTransaction.denominations_dispensed.Count; i++)
					{
						if (ActiveTransaction.denominations_dispensed[i].Value == denominations[next_idx].Value)
						{
							ActiveTransaction.denominations_dispensed[i].Level++;
							exists = true;
							break;
						}
					}
					if (!exists)
					{
						Denomination new_den = new Denomination(denominations[next_idx].Value, denominations[next_idx].Currency ?? "", denominations[next_idx].Type ?? "", 1,
						denominations[next_idx].Float_Level, denominations[next_idx].Max_Level, denominations[next_idx].Status, denominations[next_idx].Routing ?? "");
						ActiveTransaction.denominations_dispensed.Add(new_den);
					}
					ActiveTransaction.Dispensed += denominations[next_idx].Value;
					LevelsChanged?.Invoke(this, EventArgs.Empty);
				}
				else
				{
					// No stocked denomination fits the remainder. It is added rather than
					// assigned, so Not_dispensed accumulates over several calls within the same
					// transaction.
					ActiveTransaction.Not_dispensed += rem_val;
					Globals.GetLogger().WriteActiveTransaction();
					return;
				}
				Globals.GetLogger().WriteActiveTransaction();
			}
			while (rem_val > 0);
		}

		/// <summary>
		/// Make all the denominations to reach their float threshold, by dispensing
		/// the difference in coins, and transferring the difference in notes
		/// from note recycle to cashbox.
		/// </summary>
		public void Dispense_And_Transfer_Cash_Float(bool coins, bool notes)
		{
			// Requested is the value above float. For example, a note of 50 at level 40 with float
			// 30 gives 500.
			int val = 0;
			foreach (var den in denominations)
			{
				if ((den.Type == "coin" && coins) || (den.Type == "note" && notes))
				{
					if (den.Routing == "recycle" && den.Level > den.Float_Level)
					{
						val += den.Value * (den.Level - den.Float_Level);
					}
				}
			}

			ActiveTransaction.Requested = val;

			int rem_val = val;
			do
			{
				// Dispense mode selector
				if (Globals.GetDispenseOutput() == DispenseOutput.NONE)
				{
					ActiveTransaction.Not_dispensed += rem_val;
					Globals.GetLogger().WriteActiveTransaction();
					return;
				}

				for (int i = 0; i < denominations.Count; i++)
				{
					if (denominations[i].Routing == "recycle" && denominations[i].Level > 0)
					{
						if ((denominations[i].Type == "coin" && coins) || (denominations[i].Type == "note" && notes))
						{
							// Float operation is disabled if the denomination level
							// is less than the float threshold
							if (denominations[i].Level > denominations[i].Float_Level)
							{
								// Slow down operation
								Thread.Sleep(1000);

								// den_level holds the level before the move. Every amount below is
								// computed from it because Level has already changed by then.
								int den_level = denominations[i].Level;
								// Excess coins leave the device, while excess notes move to the
								// cashbox entry of the same value. Both are logged as transferred
								// and both count toward Dispensed.
								if (denominations[i].Type == "coin")
								{
									denominations[i].Level -= (denominations[i].Level - denominations[i].Float_Level);
								}
								else
								{
									denominations[FindDenomination(denominations[i].Value, "cashbox")].Level += (den_level - denominations[i].Float_Level);
									denominations[i].Level -= (den_level - denominations[i].Float_Level);
								}

								rem_val -= (denominations[i].Value * (den_level - denominations[i].Float_Level));
								ActiveTransaction.Dispensed += (denominations[i].Value * (den_level - denominations[i].Float_Level));

								Denomination new_den = new Denomination(denominations[i].Value, denominations[i].Currency ?? "", denominations[i].Type ?? "", den_level - denominations[i].Float_Level,
									denominations[i].Float_Level, denominations[i].Max_Level, denominations[i].Status, denominations[i].Routing ?? "");
								ActiveTransaction.denominations_transfered.Add(new_den);
								Globals.GetLogger().WriteActiveTransaction();
								LevelsChanged?.Invoke(this, EventArgs.Empty);
							}
						}
					}
				}
				// In partial dispense mode, stop if remaining value is lower than half of the request
				if (Globals.GetDispenseOutput() == DispenseOutput.PARTIAL
					&& rem_val <= val/2)
				{
					ActiveTransaction.Not_dispensed += rem_val;
					Globals.GetLogger().WriteActiveTransaction();
					return;
				}
			}
			while (rem_val > 0);
		}

		/// <summary>
		/// Transfer to cashbox the notes and dispense the coins in the device
		/// </summary>
		public void Dispense_And_Transfer_Cash_All(int amount, bool coins, bool notes)
		{
			// Callers pass the recycle value of the selected types. One pass zeroes those entries,
			// which brings rem_val to zero.
			int rem_val = amount;
			
			do
			{
				// Dispense mode selector
				if (Globals.GetDispenseOutput() == DispenseOutput.NONE)
				{
					ActiveTransaction.Not_dispensed += rem_val;
					Globals.GetLogger().WriteActiveTransaction();
					return;
				}

				for (int i = 0; i < denominations.Count; i++)
				{
					if (denominations[i].Routing == "recycle" && denominations[i].Level > 0)
					{
						if ((denominations[i].Type == "coin" && coins) || (denominations[i].Type == "note" && notes))
						{
							int den_lvl = denominations[i].Level;
							
							// Slow down operation
							Thread.Sleep(1000);

							// Coins are emptied out of the device and logged as dispensed. Notes
							// move to the cashbox entry of the same value and are logged as
							// transferred.
							if (denominations[i].Type == "coin")
							{
								denominations[i].Level = 0;
							}
							else
							{
								denominations[i].Level = 0;
								denominations[FindDenomination(denominations[i].Value, "cashbox")].Level += den_lvl;
							}

							rem_val -= (denominations[i].Value * den_lvl);
							ActiveTransaction.Dispensed += (denominations[i].Value * den_lvl);

							Denomination new_den = new Denomination(denominations[i].Value, denominations[i].Currency ?? "", denominations[i].Type ?? "", den_lvl,
								denominations[i].Float_Level, denominations[i].Max_Level, denominations[i].Status, denominations[i].Routing ?? "");
							if (new_den.Type == "coin")
							{
								ActiveTransaction.denominations_dispensed.Add(new_den);
							}
							else
							{
								ActiveTransaction.denominations_transfered.Add(new_den);
							}
							Globals.GetLogger().WriteActiveTransaction();
							LevelsChanged?.Invoke(this, EventArgs.Empty);
						}
					}
				}
				// In partial dispense mode, stop if remaining value is lower than half of the request
				if (Globals.GetDispenseOutput() == DispenseOutput.PARTIAL
					&& rem_val <= amount/2)
				{
					ActiveTransaction.Not_dispensed += rem_val;
					Globals.GetLogger().WriteActiveTransaction();
					return;
				}
			}
			while (rem_val > 0);
		}

		/// <summary>
		/// Empty temporarily the machine to count the cash, than reset it accoring
		/// to float thresholds.
		/// </summary>
		public void StartRegisterClosure(string reason = "", string reference = "")
		{
			_ = new Transaction("register_closure", reason, reference);
			Dispense_And_Transfer_Cash_Float(true, true);
			ActiveTransaction.CloseTransaction();
		}

		/// <summary>
		/// Set the denomination level for each denomination in the machine for
		/// float operations
		/// </summary>
		public void Set_Float_Level(List<API.Content.SetDenominationLevel> dens)
		{
			foreach (var den in dens)
			{
				// Each value must exist as a recycle entry; cashbox entries keep their own float
				// level.
				denominations[FindDenomination(den.Value, "recycle")].Float_Level = den.Level;
			}
			LevelsChanged?.Invoke(this, EventArgs.Empty);
		}
		public void Set_Max_Level(List<API.Content.SetDenominationLevel> dens)
		{
			foreach (var den in dens)
			{
				denominations[FindDenomination(den.Value, "recycle")].Max_Level = den.Level;
			}
			LevelsChanged?.Invoke(this, EventArgs.Empty);
		}
		private void ShowPaymentWindow(API.Content.StartPayment paymentInfo = null)
		{
			if (paymentInfo != null)
			{
				// Windows are created on the UI thread through the dispatcher, because callers run
				// on worker threads. Invoke blocks until Show returns.
				Application.Current.Dispatcher.Invoke(() =>
				{
					PaymentWindow popup = new PaymentWindow(paymentInfo);
					popup.Show();
				});
			}
			else
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					PaymentWindow popup = new PaymentWindow();
					popup.Show();
				});
			}
		}
		private void HidePaymentWindow()
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				// Closes every open PaymentWindow, not only the one this operation opened.
				foreach (var item in Application.Current.Windows)
				{
					if (item is PaymentWindow window)
					{
						window.Close();
						
					}
				}
			});
		}
		// Util functions
		public int FindDenomination(int amount, string routing)
		{
			// Returns the first entry matching both value and routing, or -1. A value may have one
			// entry per routing.
			for (int i = 0; i < denominations.Count; i++)
			{
				if (denominations[i].Value == amount && denominations[i].Routing == routing)
				{
					return i;
				}
			}
			return -1;
		}
		public void UpdateLevels()
		{
			LevelsChanged?.Invoke(this, EventArgs.Empty);
		}
		public void FillDeviceRandomly()
		{
			CurrencyConfig? cfg = Globals.GetCurrencyConfig(Currency);
			// An unknown currency leaves the current stock unchanged.
			if (cfg == null) return;
			Random random = new Random();
			denominations.Clear();
			// Next excludes its upper bound, so coins get 25 to 374, recycle notes 7 to 44 (30/4
			// rounds down), and cashbox notes 0 to 29 with float 0. Entries go coins, then
			// recycled notes, then cashbox notes, which sets the pick order in Dispense_Cash(int).
			foreach (int val in cfg.CoinsRecycle)
				denominations.Add(new Denomination(val, Currency, "coin", random.Next(this.float_coins / 4, this.max_coins / 4), this.float_coins, this.max_coins, true, "recycle"));
			foreach (int val in cfg.NotesRecycle)
				denominations.Add(new Denomination(val, Currency, "note", random.Next(this.float_notes / 4, this.max_notes / 4), this.float_notes, this.max_notes, true, "recycle"));
			foreach (int val in cfg.NotesCashbox)
				denominations.Add(new Denomination(val, Currency, "note", random.Next(0, this.float_notes), 0, this.max_cashbox, true, "cashbox"));
			LevelsChanged?.Invoke(this, EventArgs.Empty);
		}

		public void SetZeroLevels()
		{
			CurrencyConfig? cfg = Globals.GetCurrencyConfig(Currency);
			if (cfg == null) return;
			denominations.Clear();
			foreach (int val in cfg.CoinsRecycle)
				denominations.Add(new Denomination(val, Currency, "coin", 0, this.float_coins, this.max_coins, true, "recycle"));
			foreach (int val in cfg.NotesRecycle)
				denominations.Add(new Denomination(val, Currency, "note", 0, this.float_notes, this.max_notes, true, "recycle"));
			foreach (int val in cfg.NotesCashbox)
				denominations.Add(new Denomination(val, Currency, "note", 0, 0, this.max_cashbox, true, "cashbox"));
			LevelsChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
