/*
 * Writes each client request, server reply, active-transaction snapshot and queue listing as a
 * time-stamped line to one log file per program start, and mirrors the same data into the console
 * window when one is attached. Write serialises appends through fileLock and returns the exact
 * entry, so the window shows the same text as the file. OnWindow reads activeWindow once and
 * queues the update without waiting for it. With no window attached, only the file is written, and
 * the queue method writes nothing at all.
 */
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;

namespace VALVAVO.Solvano
{
	/// <summary>
	/// Writes every request, reply and transaction change to the log file and, while the simulator
	/// console is open, to its boxes and fields. Calls come from worker threads, so the console is
	/// updated through its dispatcher.
	/// </summary>
	class Logger
	{
		/// <summary>
		/// Null means window updates are skipped; it may be set or cleared at any time, because
		/// OnWindow works from its own copy.
		/// </summary>
		public ActiveWindow? activeWindow;
		public string logFileName;
		private readonly object fileLock = new object();

		public Logger()
		{
			// One folder beside the program for each start, named by the start time.
			string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
			// CreateDirectory does not fail when the folder already exists, so two starts within
			// the same second share one log file.
			Directory.CreateDirectory(folder);
			logFileName = Path.Combine(folder, "log.txt");
		}

		public void WriteJSONRequest(string request)
		{
			// The entry ends with a newline, so each call appends exactly one line to the box.
			string entry = Write(request);
			OnWindow(w => { w.Client_Request.AppendText(entry); w.Client_Request.ScrollToEnd(); });
		}

		public void WriteJSONResponse(string response)
		{
			string entry = Write(response);
			OnWindow(w => { w.Server_Response.AppendText(entry); w.Server_Response.ScrollToEnd(); });
		}

		public void WriteActiveTransaction()
		{
			Device device = Globals.GetDevice();
			Transaction at = device.ActiveTransaction;
			// Null when the report is still empty; the last-transaction fields are then left as
			// they were.
			Transaction? lt = device.TransactionReport.LastOrDefault();
			string requested = Globals.FormatCurrency(at.Requested, at.Currency);
			string tips = Globals.FormatCurrency(at.TipsAmount, at.Currency);
			string inserted = Globals.FormatCurrency(at.Inserted, at.Currency);
			string dispensed = Globals.FormatCurrency(at.Dispensed, at.Currency);
			string notDispensed = Globals.FormatCurrency(at.Not_dispensed, at.Currency);
			Write($"Active transaction {at.Id} {at.Operation}: requested {requested}, tips {tips}, inserted {inserted}, dispensed {dispensed}, not dispensed {notDispensed}");

			OnWindow(w =>
			{
				w.AT_Operation.Text = at.Operation;
				w.AT_Requested.Text = requested;
				w.AT_Tips.Text = tips;
				w.AT_Inserted.Text = inserted;
				w.AT_Dispensed.Text = dispensed;
				w.AT_NotDispensed.Text = notDispensed;

				w.dp_datetime.Text = DateTime.Now.ToString("HH:mm:ss dd/MM/yyyy");
				w.dp_operation.Text = at.Operation;
				// Unlike AT_Requested, this line shows TotalDue, which includes tips: 1000
				// requested plus 150 tips shows 11.50.
				w.dp_requested.Text = "Requested: " + Globals.FormatCurrency(at.TotalDue, at.Currency);
				w.dp_inserted.Text = "Inserted: " + inserted;
				w.dp_dispensed.Text = "Dispensed: " + dispensed;
				w.dp_notdispensed.Text = "Not dispensed: " + notDispensed;

				if (lt == null)
					return;
				// Success means nothing was left undispensed; zero or a negative remainder both
				// count.
				bool successful = lt.Not_dispensed <= 0;
				w.last_transaction_text_indicator.Content = successful ? "Successful" : "Not successful";
				w.last_transaction_border_indicator.Background = successful ? Brushes.LightGreen : Brushes.LightCoral;
				w.LT_Operation.Text = lt.Operation;
				w.LT_Requested.Text = Globals.FormatCurrency(lt.Requested, lt.Currency);
				w.LT_Tips.Text = Globals.FormatCurrency(lt.TipsAmount, lt.Currency);
				w.LT_Inserted.Text = Globals.FormatCurrency(lt.Inserted, lt.Currency);
				w.LT_Dispensed.Text = Globals.FormatCurrency(lt.Dispensed, lt.Currency);
				w.LT_NotDispensed.Text = Globals.FormatCurrency(lt.Not_dispensed, lt.Currency);
			});
		}

		public void UpdateQueue()
		{
			// The rows are built on the calling thread and copied with ToList, so the window shows
			// the queue as it was at call time.
			List<string> rows = Globals.GetDevice().TransactionQueue
				.Select(t => $"{t.QueuePosition}.  {Globals.FormatCurrency(t.TotalDue, t.Currency)}  {t.SenderIp}")
				.ToList();
			OnWindow(w =>
			{
				Grid grid = w.transaction_queue_grid;
				// The grid is rebuilt from scratch on every call, so entries that have left the
				// queue disappear.
				grid.Children.Clear();
				grid.RowDefinitions.Clear();
				foreach (string row in rows)
				{
					TextBlock cell = new TextBlock { Text = row };
					// The row index is the count before the add, so the first cell goes into row
					// 0, the second into row 1, and so on.
					Grid.SetRow(cell, grid.RowDefinitions.Count);
					grid.RowDefinitions.Add(new RowDefinition());
					grid.Children.Add(cell);
				}
			});
		}

		/// <summary>
		/// Appends a time-stamped entry to the log file and returns it.
		/// </summary>
		private string Write(string text)
		{
			string entry = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "] " + text + Environment.NewLine;
			// Calls come from several threads, and the lock stops their appends from colliding on
			// the same file.
			lock (fileLock)
			{
				File.AppendAllText(logFileName, entry);
			}
			return entry;
		}

		private void OnWindow(Action<ActiveWindow> update)
		{
			ActiveWindow? window = activeWindow;
			// BeginInvoke returns at once, so callers never wait for the window to redraw.
			window?.Dispatcher.BeginInvoke(() => update(window));
		}
	}
}
