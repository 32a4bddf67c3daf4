namespace VALVAVO.Solvano
{
	/// <summary>
	/// The record a cash operation runs on. A new transaction becomes the device's
	/// ActiveTransaction and sets the device status to its operation, unless it is a queued
	/// payment, which only takes the next queue position.
	/// </summary>
	public class Transaction
	{
		/// <summary>
		/// The transaction's index in the device's TransactionReport.
		/// </summary>
		public int Id { get; set; }
		public string Operation { get; set; }
		public string Reason { get; set; }
		public string Reference { get; set; }
		public int Requested { get; set; }
		public int Inserted { get; set; }
		public int Dispensed { get; set; }
		public int Not_dispensed { get; set; }
		/// <summary>
		/// Seconds a payment waits for cash; 0 waits without limit.
		/// </summary>
		public int Timeout { get; set; }
		public bool TipsEnabled { get; set; }
		public int TipsAmount { get; set; }
		public int TipsPercentage { get; set; }
		public string SenderIp { get; set; }
		public bool AllowExternalCancel { get; set; }
		public string CustomDisplayMessage { get; set; }
		public string Currency { get; set; }
		public string Status { get; set; } = "running";
		public string Source { get; set; } = "api";
		/// <summary>
		/// How it ended: "canceled", "timeout" or "stopped" as set by the device, else "completed".
		/// </summary>
		public string End { get; set; } = "";
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		/// <summary>
		/// 0 for a running transaction, else its place in the queue from 1.
		/// </summary>
		public int QueuePosition { get; set; }
		public List<Denomination> denominations_inserted { get; set; } = new List<Denomination>();
		public List<Denomination> denominations_dispensed { get; set; } = new List<Denomination>();
		public List<Denomination> denominations_transfered { get; set; } = new List<Denomination>();
		public List<EndSnapshotEntry> EndSnapshot { get; set; } = new List<EndSnapshotEntry>();

		/// <summary>
		/// The amount a payment waits for: the requested amount plus tips.
		/// </summary>
		public int TotalDue => Requested + TipsAmount;

		public Transaction(string operation, string reason = "", string reference = "", int requested = 0,
			int inserted = 0, int dispensed = 0, int not_dispensed = 0, int timeout = 0,
			bool tipsEnabled = false, int tipsAmount = 0, int tipsPercentage = 0, string senderIp = "",
			bool queueAllowed = false, bool allowExternalCancel = false, string customDisplayMessage = "")
		{
			Device device = Globals.GetDevice();
			Id = device.TransactionReport.Count;
			Operation = operation;
			Reason = reason;
			Reference = reference;
			Requested = requested;
			Inserted = inserted;
			Dispensed = dispensed;
			Not_dispensed = not_dispensed;
			Timeout = timeout;
			TipsEnabled = tipsEnabled;
			TipsAmount = tipsAmount;
			TipsPercentage = tipsPercentage;
			SenderIp = senderIp;
			AllowExternalCancel = allowExternalCancel;
			CustomDisplayMessage = customDisplayMessage;
			Currency = device.GetDeviceCurrency();
			StartTime = EndTime = DateTime.Now;

			if (queueAllowed)
			{
				QueuePosition = device.TransactionQueue.Count + 1;
			}
			else
			{
				device.ActiveTransaction = this;
				device.SetDeviceStatus(operation);
			}
		}

		/// <summary>
		/// Files the transaction in the report with the device's stock, leaves the device idle
		/// and starts the first queued payment, if any. The idle placeholder is never closed.
		/// </summary>
		public void CloseTransaction()
		{
			if (Operation == "idle")
				return;

			Device device = Globals.GetDevice();
			EndTime = DateTime.Now;
			if (End == "")
				End = "completed";
			foreach (var den in device.denominations)
			{
				EndSnapshot.Add(new EndSnapshotEntry { Value = den.Value, Currency = den.Currency, Count = den.Level, Unit = den.Type, Routing = den.Routing });
			}
			Id = device.TransactionReport.Count;
			device.TransactionReport.Add(this);

			_ = new Transaction("idle");

			if (device.TransactionQueue.Count > 0)
			{
				Transaction next = device.TransactionQueue[0];
				device.TransactionQueue.RemoveAt(0);
				foreach (var queued in device.TransactionQueue)
				{
					queued.QueuePosition--;
				}
				device.Transaction(new API.Content.StartPayment
				{
					Amount = next.Requested,
					Reason = next.Reason,
					Reference = next.Reference,
					Timeout = next.Timeout,
					TipsEnabled = next.TipsEnabled,
					TipsAmount = next.TipsAmount,
					AllowExternalCancel = next.AllowExternalCancel,
					CustomDisplayMessage = next.CustomDisplayMessage
				}, next.SenderIp);
			}

			Globals.GetLogger().WriteActiveTransaction();
			Globals.GetLogger().UpdateQueue();
		}
	}
}
