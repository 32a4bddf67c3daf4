/*
 * HTTP endpoints under api/transaction that start, stop, cancel and commit cash-device operations
 * on the device returned by Globals.GetDevice(). Most Start handlers pass a device call and an
 * async flag to CheckIdleAndStart. The Stop and cancel-change handlers pass RequireStatus a device
 * call and the status the device must be in. The payment, denomination and register-closure
 * handlers check the token, the device error state and the device status themselves, then answer
 * through SolvanoOk with a SolvanoResponse code and message. While a payment runs, payment
 * requests from other clients can still be handed to the device, and CancelPayment edits the
 * device's transaction queue when the caller is waiting in it.
 */
using VALVAVO.API.Content;
using VALVAVO.Solvano;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using Transaction = VALVAVO.API.Content.Transaction;

namespace VALVAVO.API.Controllers
{
    [Route("api/transaction")]
    [ApiController]
    public class TransactionController : SolvanoControllerBase
    {
        [HttpPost("StartRefill")]
        public ActionResult StartRefill([FromBody] Transaction t)
        {
            // Refill and deposit pass async: false, while the other start handlers pass true.
            // Everything else about them goes through CheckIdleAndStart.
            return CheckIdleAndStart(() =>
                Globals.GetDevice().Refill(t.Reason ?? "", t.Reference ?? ""), async: false);
        }

        [HttpPost("StopRefill")]
        public ActionResult StopRefill()
        {
            return RequireStatus("refill", () =>
                Globals.GetDevice().StopRefill());
        }

        [HttpPost("StartPayment")]
        public ActionResult StartPayment([FromBody] StartPayment t)
        {
            // The caller's remote address decides who owns the active payment and who is queued.
            // When the connection has no address this becomes empty, and an empty address never
            // matches in the ownership checks below.
            string senderIp = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "";
            // The token check runs first, before any device state is read.
            if (!CheckToken()) return SolvanoForbidden();
            if (Globals.GetDispenseOutput() == DispenseOutput.DEVICE_ERROR)
                return SolvanoOk(new SolvanoResponse(6, "Device error").GetResponseBody());
            // Negative amounts are refused with code 2, while a zero amount or zero tips continue.
            if (t.Amount < 0 || t.TipsAmount < 0)
                return SolvanoOk(new SolvanoResponse(2, "Invalid parameters").GetResponseBody());

            // A busy device leads to one of three outcomes. The reply is code 4 when the caller
            // already owns the active operation or is already queued behind a payment. The request
            // is handed to the device when a payment is running and queueing is allowed. Every
            // other busy case gets code 4.
            if (Globals.GetDevice().GetDeviceStatus() != "idle")
            {
                // Same client already owns the active operation
                if (Globals.GetDevice().ActiveTransaction.SenderIp != "" &&
                    senderIp != "" &&
                    Globals.GetDevice().ActiveTransaction.SenderIp == senderIp)
                {
                    return SolvanoOk(new SolvanoResponse(4, "Other operation active").GetResponseBody());
                }

                // Check if current sender has an active queue entry
                foreach (Solvano.Transaction queued in Globals.GetDevice().TransactionQueue)
                {
                    // A caller already waiting in the queue is refused a second entry. This
                    // applies only when the request asked to queue and the device status is still
                    // payment.
                    if (queued.SenderIp != "" && senderIp != "" &&
                        queued.SenderIp == senderIp && t.QueueAllowed &&
                        Globals.GetDevice().GetDeviceStatus() == "payment")
                    {
                        return SolvanoOk(new SolvanoResponse(4, "Other operation active").GetResponseBody());
                    }
                }

                // Reached when the caller is neither the owner nor queued. A request that did not
                // ask to queue is refused here.
                if (!t.QueueAllowed)
                    return SolvanoOk(new SolvanoResponse(4, "Other operation active").GetResponseBody());

                if (Globals.GetDevice().GetDeviceStatus() == "payment" && t.QueueAllowed)
                {
                    // This is the same device call as the idle path below, with the caller's
                    // address. Code 0 is returned at once, without waiting for this payment to
                    // become active.
                    Globals.GetDevice().Transaction(t, senderIp);
                    return SolvanoOk(new SolvanoResponse(0, "No error").GetResponseBody());
                }

                // Only a payment can be queued behind; any other operation keeps the device busy.
                return SolvanoOk(new SolvanoResponse(4, "Other operation active").GetResponseBody());
            }

            Globals.GetDevice().Transaction(t, senderIp);

            // Wait until the payment operation is active
            do { } while (Globals.GetDevice().ActiveTransaction.Operation != "payment");
            
            return SolvanoOk(new SolvanoResponse(0, "No error").GetResponseBody());
        }

        [HttpPost("CancelPayment")]
        public ActionResult CancelPayment()
        {
            if (!CheckToken()) return SolvanoForbidden();
            // Cancelling applies only while the device status is payment; in any other status the
            // reply is code 5.
            if (Globals.GetDevice().GetDeviceStatus() != "payment")
                return SolvanoOk(new SolvanoResponse(5, "No operation active").GetResponseBody());

            // A paid payment, or one that a timeout or cancel is already refunding, can't be cancelled.
            if (Globals.GetDevice().ActiveTransaction.Inserted >= Globals.GetDevice().ActiveTransaction.TotalDue
                || Globals.GetDevice().ActiveTransaction.Status != "running")
                return SolvanoOk(new SolvanoResponse(3, "Cannot process command").GetResponseBody());

            // Remove sender IP from queue
            if (Globals.GetDevice().TransactionQueue.Count > 0)
            {
                string senderIp = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "";
                bool compact = false;
                // Removes every entry with the caller's address. The i-- makes the loop look again
                // at the slot the next entry shifted into. Each entry after the first removal
                // moves up one QueuePosition. Example: with queue A(1), B(2), C(3) and caller B,
                // the loop removes B, leaves A unchanged and moves C to position 2.
                for (int i = 0; i < Globals.GetDevice().TransactionQueue.Count; i++)
                {
                    if (Globals.GetDevice().TransactionQueue[i].SenderIp == senderIp)
                    {
                        Globals.GetDevice().TransactionQueue.RemoveAt(i);
                        compact = true;
                        i--;
                        continue;
                    }
                    if (compact)
                        Globals.GetDevice().TransactionQueue[i].QueuePosition--;
                }
                // A caller who was only queued leaves the other client's payment running.
                if (compact && Globals.GetDevice().ActiveTransaction.SenderIp != senderIp)
                    return SolvanoOk(new SolvanoResponse(0, "No error").GetResponseBody());
            }

            // Reached when the queue is empty, when the caller had no queue entry, or when the
            // caller also owns the active payment. The cancel runs on a pool thread, and code 0 is
            // returned before it finishes.
            System.Threading.Tasks.Task.Run(() => Globals.GetDevice().CancelTransaction());
            return SolvanoOk(new SolvanoResponse(0, "No error").GetResponseBody());
        }

        [HttpPost("CommitPayment")]
        public ActionResult CommitPayment()
        {
            if (!CheckToken()) return SolvanoForbidden();
            if (Globals.GetDevice().GetDeviceStatus() != "payment")
                return SolvanoOk(new SolvanoResponse(5, "No operation active").GetResponseBody());

            var payment = Globals.GetDevice().ActiveTransaction;
            // Commit needs a partly paid payment, with 0 < Inserted < TotalDue. With TotalDue
            // 1000, an Inserted of 400 commits, while 0 or 1000 gives code 3. Unlike cancel, the
            // commit runs synchronously before the reply.
            if (payment.Inserted >= payment.TotalDue || payment.Inserted <= 0)
                return SolvanoOk(new SolvanoResponse(3, "Cannot process command").GetResponseBody());

            Globals.GetDevice().CommitTransaction();
            return SolvanoOk(new SolvanoResponse(0, "No error").GetResponseBody());
        }

        [HttpPost("StartWithdrawal")]
        public ActionResult StartWithdrawal([FromBody] Withdrawal t)
        {
            // A null Amount falls back to 0 before it reaches the device.
            return CheckIdleAndStart(() =>
                Globals.GetDevice().Withdrawal(t.Amount ?? 0, t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpPost("StartEmptyAll")]
        public ActionResult StartEmptyAll([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().EmptyAll(t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpPost("StartEmptyCoins")]
        public ActionResult StartEmptyCoins([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().EmptyCoins(t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpPost("StartEmptyNotes")]
        public ActionResult StartEmptyNotes([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().EmptyNotes(t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpPost("StartFloatAll")]
        public ActionResult StartFloatAll([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().FloatAll(t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpPost("StartFloatCoins")]
        public ActionResult StartFloatCoins([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().FloatCoins(t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpPost("StartFloatNotes")]
        public ActionResult StartFloatNotes([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().FloatNotes(t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpPost("StartEmptyCashboxAll")]
        public ActionResult StartEmptyCashboxAll([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().EmptyCashboxAll(t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpPost("StartEmptyCashboxNotes")]
        public ActionResult StartEmptyCashboxNotes([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().EmptyCashboxNotes(t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpPost("StartEmptyCashboxCoins")]
        public ActionResult StartEmptyCashboxCoins([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().EmptyCashboxCoins(t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpPost("StartWithdrawalDenominations")]
        public ActionResult StartWithdrawalDenominations([FromBody] WithdrawalDenominations t)
        {
            if (!CheckToken()) return SolvanoForbidden();
            if (Globals.GetDispenseOutput() == DispenseOutput.DEVICE_ERROR)
                return SolvanoOk(new SolvanoResponse(6, "Device error").GetResponseBody());
            if (Globals.GetDevice().GetDeviceStatus() != "idle")
                return SolvanoOk(new SolvanoResponse(4, "Other operation active").GetResponseBody());

            // A missing list gets a plain 400 rather than a response code.
            if (t.Denominations == null) return BadRequest();

            // Each requested entry is matched to the first device denomination with the same
            // Value. An unknown value gives a 400, and a requested Level above the stored Level
            // gives code 8. Example: asking for 5 of a value the device holds 3 of returns code 8.
            // An empty list passes every check.
            foreach (SimpleDenomination d in t.Denominations)
            {
                Denomination? denomination = Globals.GetDevice().denominations.FirstOrDefault(item => item.Value == d.Value);
                if (denomination == null) return BadRequest();
                if (d.Level > denomination.Level)
                    return SolvanoOk(new SolvanoResponse(8, "No denominations").GetResponseBody());
            }

            // All validation is done by this point. The withdrawal runs in the background, so code
            // 0 only means it was started.
            System.Threading.Tasks.Task.Run(() =>
                Globals.GetDevice().Withdrawal_Denominations(t.Denominations, t.Reason ?? "", t.Reference ?? ""));
            return SolvanoOk(new SolvanoResponse(0, "No error").GetResponseBody());
        }

        [HttpPost("StartChangeDenominations")]
        public ActionResult StartChangeDenominations([FromBody] WithdrawalDenominations t)
        {
            if (!CheckToken()) return SolvanoForbidden();
            if (Globals.GetDispenseOutput() == DispenseOutput.DEVICE_ERROR)
                return SolvanoOk(new SolvanoResponse(6, "Device error").GetResponseBody());
            if (Globals.GetDevice().GetDeviceStatus() != "idle")
                return SolvanoOk(new SolvanoResponse(4, "Other operation active").GetResponseBody());

            if (t.Denominations == null) return BadRequest();

            // Same validation as StartWithdrawalDenominations, so a change request is refused when
            // any requested level is higher than what the device holds.
            foreach (SimpleDenomination d in t.Denominations)
            {
                Denomination? denomination = Globals.GetDevice().denominations.FirstOrDefault(item => item.Value == d.Value);
                if (denomination == null) return BadRequest();
                if (d.Level > denomination.Level)
                    return SolvanoOk(new SolvanoResponse(8, "No denominations").GetResponseBody());
            }

            System.Threading.Tasks.Task.Run(() =>
                Globals.GetDevice().Change_Denominations(t.Denominations, t.Reason ?? "", t.Reference ?? ""));
            return SolvanoOk(new SolvanoResponse(0, "No error").GetResponseBody());
        }

        [HttpPost("CancelChange")]
        public ActionResult CancelChange()
        {
            // Passes change_denominations as the required status, in the same way that StopRefill
            // passes refill and StopDeposit passes deposit.
            return RequireStatus("change_denominations", () =>
                Globals.GetDevice().Cancel_Change());
        }

        [HttpPost("StartDeposit")]
        public ActionResult StartDeposit([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().StartDeposit(t.Reason ?? "", t.Reference ?? ""), async: false);
        }

        [HttpPost("StopDeposit")]
        public ActionResult StopDeposit()
        {
            return RequireStatus("deposit", () =>
                Globals.GetDevice().StopDeposit());
        }

        [HttpPost("StartRegisterClosure")]
        public ActionResult StartRegisterClosure([FromBody] Transaction t)
        {
            return CheckIdleAndStart(() =>
                Globals.GetDevice().StartRegisterClosure(t.Reason ?? "", t.Reference ?? ""), async: true);
        }

        [HttpGet("RegisterClosureAmount")]
        public ActionResult RegisterClosureAmount()
        {
            if (!CheckToken()) return SolvanoForbidden();
            if (Globals.GetDispenseOutput() == DispenseOutput.DEVICE_ERROR)
                return SolvanoOk(new SolvanoResponse(6, "Device error").GetResponseBody());

            // Sums, over recycle denominations only, the value held above each float level.
            // Example: a 200 at Level 10 with Float_Level 4 adds 200 × 6 = 1200. A denomination
            // below its float level is filtered out rather than subtracted.
            var content = new
            {
                AmountToDispense = Globals.GetDevice().denominations
                    .Where(d => d.Routing == "recycle" && d.Level > d.Float_Level)
                    .Sum(d => d.Value * (d.Level - d.Float_Level)),
                Currency = Globals.GetDevice().GetDeviceCurrency()
            };
            return SolvanoOk(new SolvanoResponse(0, "No error", content).GetResponseBody());
        }

        [HttpGet("RegisterClosureDetails")]
        public ActionResult RegisterClosureDetails()
        {
            if (!CheckToken()) return SolvanoForbidden();
            if (Globals.GetDispenseOutput() == DispenseOutput.DEVICE_ERROR)
                return SolvanoOk(new SolvanoResponse(6, "Device error").GetResponseBody());

            // Currency is read from the device, and the remaining fields are fixed values.
            var content = new
            {
                Currency = Globals.GetDevice().GetDeviceCurrency(),
                Value1 = 1,
                Value2 = 2,
                Value3 = 3,
                Value4 = 4,
                Value5 = 5,
                Value6 = 6,
                Value7 = 7,
                Value8 = 8
            };
            return SolvanoOk(new SolvanoResponse(0, "No error", content).GetResponseBody());
        }
    }
}
