using VALVAVO.API.Content;
using VALVAVO.API.Content.Responses;
using VALVAVO.API.RequestResponse;
using VALVAVO.Solvano;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Transaction = VALVAVO.Solvano.Transaction;

namespace VALVAVO.API.Controllers
{
    [ApiController]
    [Route("api/report")]

    public class ReportController : SolvanoControllerBase
    {
        private static bool IsOperationSelected(string op, OperationList list)
        {
            switch (op)
            {
                case "cashbox":                 return list.Cashbox;
                case "cashbox_coins":           return list.Cashbox_Coins;
                case "cashbox_notes":           return list.Cashbox_Notes;
                case "change_denominations":    return list.Change_Denominations;
                case "correct_level":           return list.Correct_Level;
                case "empty":                   return list.Empty;
                case "empty_coins":             return list.Empty_Coins;
                case "empty_notes":             return list.Empty_Notes;
                case "float":                   return list.Float;
                case "float_coins":             return list.Float_Coins;
                case "float_notes":             return list.Float_Notes;
                case "payment":                 return list.Payment;
                case "refill":                  return list.Refill;
                case "withdrawal":              return list.Withdrawal;
                case "withdrawal_denominations":return list.Withdrawal_Denominations;
                case "deposit":                 return list.Deposit;
                case "register_closure":        return list.Register_Closure;
                case "service":                 return list.Service;
                case "empty_disappeared":       return list.Empty_Disappeared;
                default: return false;
            }
        }

        [HttpPost("GetTransactions")]
        public ActionResult GetTransactions([FromBody] ReportFilter rf)
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var transactions = Globals.GetDevice().TransactionReport
                .Where((Transaction t) =>
                {
                    return IsOperationSelected(
                        t.Operation,
                        rf.Operations
                    )
                    && DateTime.Parse(rf.StartTime) <= t.StartTime;
                })
                .Select((Transaction t) =>
                {
                    return new
                    {
                        transactionId       = t.Id,
                        operationRequested  = t.Requested,
                        inserted            = t.Inserted,
                        dispensed           = t.Dispensed,
                        notDispensed        = t.Not_dispensed,
                        currency            = t.Currency,
                        operation           = t.Operation,
                        isAccepted          = t.Not_dispensed <= 0,
                        status              = t.End,
                        method              = "cash",
                        startTime           = t.StartTime.ToString("HH:mm:ss dd/MM/yyyy"),
                        endTime             = t.EndTime.ToString("HH:mm:ss dd/MM/yyyy"),
                        source              = t.Source,
                        reason              = t.Reason,
                        reference           = t.Reference,
                        posId               = 0,
                        posType             = "solvano",
                        operatorName        = "Alex",
                        operatorSurname     = "Example",
                        isPartial           = false,
                        tipsAmount          = t.TipsAmount
#if !INTEGRATION_TEST
                        ,cashierId           = (object?)null
                        ,amountTicket        = (object?)null
#endif
                    };
                })
                .ToList();

            SolvanoResponse response = new SolvanoResponse(
                (int)MBErrorCode.noError,
                "No error",
                transactions
            );

            return SolvanoOk(
                                     response.GetResponseBody()
                                 );
        }
        
        [HttpPost("GetLastTransaction")]
        public ActionResult GetLastTransaction()
        {
            if (!CheckToken())
                return SolvanoForbidden();
                
            Transaction? lt = Globals.GetDevice().TransactionReport.LastOrDefault();
            if (lt == null)
                return SolvanoOk(new SolvanoResponse(5, "No operation active").GetResponseBody());

            var transaction = new
            {
                transactionId       = lt.Id,
                operationRequested  = lt.Requested,
                inserted            = lt.Inserted,
                dispensed           = lt.Dispensed,
                notDispensed        = lt.Not_dispensed,
                currency            = lt.Currency,
                operation           = lt.Operation,
                isAccepted          = lt.Not_dispensed <= 0,
                status              = lt.End,
                method              = "cash",
                startTime           = lt.StartTime.ToString("HH:mm:ss dd/MM/yyyy"),
                endTime             = lt.EndTime.ToString("HH:mm:ss dd/MM/yyyy"),
                source              = lt.Source,
                reason              = lt.Reason,
                reference           = lt.Reference,
                posId               = 0,
                posType             = "solvano",
                operatorName        = "Alex",
                operatorSurname     = "Example",
                isPartial           = false,
                endSnapshot         = lt.EndSnapshot,
                denominationsInserted   = lt.denominations_inserted.Select(d => new
                {
                    value   = d.Value,
                    currency = d.Currency,
                    level    = d.Level,
                    type     = d.Type,
                    routing  = d.Routing
                }).ToList(),
                denominationsDispensed  = lt.denominations_dispensed.Select(d => new
                {
                    value   = d.Value,
                    currency = d.Currency,
                    level    = d.Level,
                    type     = d.Type,
                    routing  = d.Routing
                }).ToList(),
                denominationsTransfered = lt.denominations_transfered.Select(d => new
                {
                    value   = d.Value,
                    currency = d.Currency,
                    level    = d.Level,
                    type     = d.Type,
                    routing  = d.Routing
                }).ToList(),
                tipsAmount          = lt.TipsAmount
#if !INTEGRATION_TEST
                ,cashierId           = (object?)null
                ,amountTicket        = (object?)null
#endif
            };

            SolvanoResponse response = new SolvanoResponse(
                (int)MBErrorCode.noError,
                "No error",
                transaction
            );

            return SolvanoOk(
                response.GetResponseBody()
            );
        }

        [HttpPost("GetTransaction")]
        public ActionResult GetTransaction([FromBody] API.Content.Transaction transaction)
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var transactions = Globals.GetDevice().TransactionReport;
            if (transaction.TransactionId < 0 || transaction.TransactionId >= transactions.Count)
            {
                // Return a default empty transaction if the ID is invalid
                var now = DateTime.Now.ToString("HH:mm:ss dd/MM/yyyy");
                return SolvanoOk(
                    new SolvanoResponse(
                        (int)MBErrorCode.noError,
                        "No error",
                        new
                        {
                            transactionId = 0,
                            operationRequested = 0,
                            inserted = 0,
                            dispensed = 0,
                            notDispensed = 0,
                            currency = "",
                            operation = "",
                            isAccepted = false,
                            status = "",
                            method = "",
                            startTime = now,
                            endTime = now,
                            source = "",
                            reason = "",
                            reference = "",
                            posId = 0,
                            posType = "",
                            operatorName = "",
                            operatorSurname = "",
                            isPartial = false,
                            endSnapshot = new object[] { },
                            denominationsInserted = new object[] { },
                            denominationsDispensed = new object[] { },
                            denominationsTransfered = new object[] { },
                            tipsAmount = (object?)null
#if !INTEGRATION_TEST
                            ,cashierId = (object?)null
                            ,amountTicket = (object?)null
#endif
                        }
                    ).GetResponseBody()
                );
            }

            var t = transactions[transaction.TransactionId];

            var response = new
            {
                transactionId           = t.Id,
                operationRequested      = t.Requested,
                inserted                = t.Inserted,
                dispensed               = t.Dispensed,
                notDispensed            = t.Not_dispensed,
                currency                = t.Currency,
                operation               = t.Operation,
                isAccepted              = t.Not_dispensed <= 0,
                status                  = t.End,
                method                  = "cash",
                startTime               = t.StartTime.ToString("HH:mm:ss dd/MM/yyyy"),
                endTime                 = t.EndTime.ToString("HH:mm:ss dd/MM/yyyy"),
                source                  = t.Source,
                reason                  = t.Reason,
                reference               = t.Reference,
                posId                   = 0,
                posType                 = "solvano",
                operatorName            = "Alex",
                operatorSurname         = "Example",
                isPartial               = false,
                endSnapshot             = t.EndSnapshot,
                denominationsInserted   = t.denominations_inserted.Select(d => new
                {
                    value   = d.Value,
                    currency = d.Currency,
                    level    = d.Level,
                    type     = d.Type,
                    routing  = d.Routing
                }).ToList(),
                denominationsDispensed  = t.denominations_dispensed.Select(d => new
                {
                    value   = d.Value,
                    currency = d.Currency,
                    level    = d.Level,
                    type     = d.Type,
                    routing  = d.Routing
                }).ToList(),
                denominationsTransfered = t.denominations_transfered.Select(d => new
                {
                    value   = d.Value,
                    currency = d.Currency,
                    level    = d.Level,
                    type     = d.Type,
                    routing  = d.Routing
                }).ToList(),
                tipsAmount              = t.TipsAmount
#if !INTEGRATION_TEST
                ,cashierId               = (object?)null
                ,amountTicket            = (object)null
#endif
            };

            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    response
                ).GetResponseBody()
            );
        }

        [HttpPost("ResetCountability")]
        public ActionResult ResetCountability()
        {
            if (!CheckToken())
                return SolvanoForbidden();

            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error"
                ).GetResponseBody()
            );
        }

        [HttpPost("GetCountability")]
        public ActionResult GetCountability()
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var countability = new { currency = Globals.GetDevice().GetDeviceCurrency(),
                opening = new {
                    startTime = "sample starttime",
                    endTime = "sample endtime",
                    insertedCash = 0,
                    dispensedCash = 1,
                    transfer = 2,
                    countedIn = 3,
                    cashier = (object?)null,
                    cashInCashbox = 4,
                    cashboxCountability = 5,
                    coinInHopper = 6,
                    recycledCash = 7
                },
                closure = new {
                    startTime = "sample starttime",
                    endTime = "sample endtime",
                    insertedCash = 0,
                    dispensedCash = 1,
                    transfer = 2,
                    countedIn = 3,
                    cashier = (object?)null,
                    cashInCashbox = 4,
                    cashboxCountability = 5,
                    coinInHopper = 6,
                    recycledCash = 7
                }
            };
            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    countability
                ).GetResponseBody()
            );
        }

        [HttpPost("GetConfig")]
        public ActionResult GetConfig()
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var configurations = new {
                 operationLimits = new
                    {
                        type         = 0,
                        maximum      = 5,
                        useCustomDenominations = new {  
                            cashbox = true,
                            cashboxNotes = true,
                            cashboxCoins = true,
                            @float = true,
                            floatNotes = true,
                            floatCoins = true,
                            change = true,
                            withdrawDenominations = true,
                            refill = true,
                            empty = true,
                            emptyNotes = true,
                            emptyCoins = true
                        }
                    }
            };

            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    configurations
                ).GetResponseBody()
            );
        }

    }
}
