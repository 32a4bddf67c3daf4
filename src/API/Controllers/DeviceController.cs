/*
 * Answers device queries over POST with replies built from the shared device object that
 * Globals.GetDevice returns. Each action first calls CheckToken and returns the empty 401 reply
 * from SolvanoForbidden when it fails. Otherwise it projects device or transaction state into an
 * anonymous object, wraps it in a SolvanoResponse and sends it through SolvanoOk, which also logs
 * it. Both transaction replies share nearly one field layout, with denomination lists reduced by
 * MapDenomination. The info reply switches between two fixed module trees depending on whether the
 * global dispense output reports a device error.
 */
using Microsoft.AspNetCore.Mvc;
using VALVAVO.Solvano;
using Newtonsoft.Json.Linq;

namespace VALVAVO.API.Controllers
{
    /// <summary>
    /// Routes resolve under api/device with the method name as the last segment, so a client calls,
    /// for example, POST api/device/LastTransaction.
    /// </summary>
    [ApiController]
    [Route("api/device")]
    public class DeviceController : SolvanoControllerBase
    {
        /// <summary>
        /// Reports the most recently recorded transaction from the device's transaction report, as
        /// opposed to ActiveTransaction, which reports the one in progress or queued.
        /// </summary>
        [HttpPost("LastTransaction")]
        public ActionResult LastTransaction()
        {
            // The token check comes before any device access, so an unauthenticated call gets only
            // the empty 401 and reads no transaction data.
            if (!CheckToken()) return SolvanoForbidden();
            // Before any transaction has finished, the report is empty and there is none to show.
            var lastTransaction = Globals.GetDevice().TransactionReport.LastOrDefault();
            // A missing entry is answered with code 5 and a message instead of a transaction body;
            // it still goes out through SolvanoOk rather than as an HTTP error status.
            if (lastTransaction == null)
                return SolvanoOk(new SolvanoResponse(5, "No operation active").GetResponseBody());

            // A recorded transaction is reported as done, so is_finished is always true and
            // queue_position always 0. successful is derived from the shortfall: Not_dispensed 0
            // gives true, Not_dispensed 50 gives false. cancelled is true only when End is exactly
            // the lowercase string canceled. The three denomination lists pass through
            // MapDenomination, which keeps value, currency, level, type and routing of each entry.
            var response = new
            {
                id = lastTransaction.Id,
                command = lastTransaction.Operation,
                cardId = "",
                requested = lastTransaction.Requested,
                inserted = lastTransaction.Inserted,
                dispensed = lastTransaction.Dispensed,
                not_dispensed = lastTransaction.Not_dispensed,
                currency = lastTransaction.Currency,
                queue_position = 0,
                cash_safe_number = 0,
                successful = lastTransaction.Not_dispensed <= 0,
                is_finished = true,
                paid = false,
                cancelled = lastTransaction.End == "canceled",
                cancel_disabled = false,
                end = lastTransaction.End,
                type = "cash",
                allow_external_cancel = lastTransaction.AllowExternalCancel,
                cash_safe_withdrawn = false,
                custom_display_message = lastTransaction.CustomDisplayMessage,
                extensions = new object[] { },
                denominations_inserted = lastTransaction.denominations_inserted.Select(MapDenomination).ToArray(),
                denominations_dispensed = lastTransaction.denominations_dispensed.Select(MapDenomination).ToArray(),
                denominations_transfered = lastTransaction.denominations_transfered.Select(MapDenomination).ToArray(),
                roundUpForfeit = null as object,
                tipsAmount = lastTransaction.TipsAmount,
                tipsPercentage = lastTransaction.TipsPercentage,
                deposit_execution = null as object
            };

            // GetResponseBody yields the object handed to SolvanoOk, which logs it and returns it
            // with status 200.
            return SolvanoOk(new SolvanoResponse(response).GetResponseBody());
        }
        /// <summary>
        /// Reports the transaction that concerns the caller: the device's active transaction, or,
        /// when a different sender started that one, the caller's own entry in the transaction
        /// queue.
        /// </summary>
        [HttpPost("ActiveTransaction")]
        public ActionResult ActiveTransaction()
        {
            if (!CheckToken()) return SolvanoForbidden();
            // This stays the answer when the caller's address matches its SenderIp, or when no
            // queued entry matches the caller.
            var activeTransaction = Globals.GetDevice().ActiveTransaction;

            // Callers are matched by remote IP address compared as a string. When the address is
            // null the queue lookup is skipped and the device's active transaction is reported
            // whoever sent it.
            if (HttpContext.Connection.RemoteIpAddress != null && activeTransaction.SenderIp != HttpContext.Connection.RemoteIpAddress.ToString())
            {
                // The queue is scanned in enumeration order and the first entry whose SenderIp
                // equals the caller's address wins, so with two queued entries from the same
                // address the earlier one is reported.
                foreach (Transaction transaction in Globals.GetDevice().TransactionQueue)
                {
                    if (transaction.SenderIp == HttpContext.Connection.RemoteIpAddress.ToString())
                    {
                        activeTransaction = transaction;
                        break;
                    }
                }
            }

            // Unlike LastTransaction, finished state comes from the operation: is_finished is true
            // only while Operation is idle, and the reply carries status instead of end. id is 0
            // when idle and also 0 for a queued entry, so a transaction with Id 17 at queue
            // position 2 reports id 0 and queue_position 2, while the same transaction at position
            // 0 reports id 17. successful and cancelled follow the same rules as in
            // LastTransaction.
            var response = new
            {
                id = (activeTransaction.Operation == "idle") ? 0 : ((activeTransaction.QueuePosition == 0) ? activeTransaction.Id : 0),
                command = activeTransaction.Operation,
                cardId = "",
                requested = activeTransaction.Requested,
                inserted = activeTransaction.Inserted,
                dispensed = activeTransaction.Dispensed,
                not_dispensed = activeTransaction.Not_dispensed,
                currency = activeTransaction.Currency,
                queue_position = activeTransaction.QueuePosition,
                cash_safe_number = 0,
                successful = activeTransaction.Not_dispensed <= 0,
                is_finished = activeTransaction.Operation == "idle",
                paid = false,
                cancelled = activeTransaction.End == "canceled",
                cancel_disabled = false,
                status = activeTransaction.Status,
                allow_external_cancel = activeTransaction.AllowExternalCancel,
                cash_safe_withdrawn = false,
                custom_display_message = activeTransaction.CustomDisplayMessage,
                extensions = new object[] { },
                denominations_inserted = activeTransaction.denominations_inserted.Select(MapDenomination).ToArray(),
                denominations_dispensed = activeTransaction.denominations_dispensed.Select(MapDenomination).ToArray(),
                denominations_transfered = activeTransaction.denominations_transfered.Select(MapDenomination).ToArray(),
                roundUpForfeit = null as object,
                tipsAmount = activeTransaction.TipsAmount,
                tipsPercentage = activeTransaction.TipsPercentage,
                deposit_execution = null as object
            };

            return SolvanoOk(new SolvanoResponse(response).GetResponseBody());
        }
        /// <summary>
        /// Lists every denomination the device holds with its fill state. Unlike MapDenomination,
        /// each entry also carries float_amount from Float_Level and withdrawables from Max_Level.
        /// </summary>
        [HttpPost("AllLevels")]
        public ActionResult AllLevels()
        {
            if (!CheckToken()) return SolvanoForbidden();
            // ToList runs the projection at once, so the reply holds the levels as they were at
            // the moment of the call; an empty denomination collection yields an empty list.
            var levels = Globals.GetDevice().denominations.Select(d => new
            {
                value = d.Value,
                currency = d.Currency,
                level = d.Level,
                float_amount = d.Float_Level,
                withdrawables = d.Max_Level,
                type = d.Type,
                routing = d.Routing
            }).ToList();

            // The list itself is the payload, with no wrapping object around it.
            var response = new SolvanoResponse(levels);

            return SolvanoOk(response.GetResponseBody());
        }
        /// <summary>
        /// Describes the device and its cash units. Name, model, serial number and VPN address come
        /// from the device object; all values below them are written out literally in this method,
        /// in one of two variants.
        /// </summary>
        [HttpPost("GetDeviceInfo")]
        public ActionResult GetDeviceInfo()
        {
            if (!CheckToken()) return SolvanoForbidden();
            var device = Globals.GetDevice();
            // The branch depends only on the global dispense output: DEVICE_ERROR selects the
            // out-of-service tree, any other value the operational one. Because the token check
            // runs first, a device in error still answers only authenticated callers.
            if (Globals.GetDispenseOutput() == DispenseOutput.DEVICE_ERROR)
            {
                // Error variant: overall status 3 with task 1, the coin unit at status 3, and its
                // module with id 1 at status 0; the notes unit keeps status 2 with its module
                // online, the same as in the operational variant.
                var responseError = new
                {
                    name = device.Name,
                    model = device.Model,
                    serial_number = device.SerialNumber,
                    vpn_address = device.VpnAddress,
                    status = 3,
                    status_info = "out of service",
                    task = 1,
                    task_info = "check peripherals",
                    no = 0,
                    no_info = "deactivated",
                    cash_unit_infos = new object[]
                    {
                        new
                        {
                            // Both cash units use type 0 and are told apart only by type_name.
                            type = 0,
                            type_name = "coins",
                            status = 3,
                            status_info = "out of service",
                            modules = new object[]
                            {
                                new
                                {
                                    // Module ids restart at 0 inside each unit, so an id alone
                                    // does not identify a module across units.
                                    id = 0,
                                    name = "Pelicano",
                                    status = 1,
                                    status_info = "online",
                                    previous_error_status = 0,
                                    previous_error_status_error_string = "none",
                                    components = new object[]
                                    {
                                        new
                                        {
                                            // Component type numbers differ per component (1, 3, 6
                                            // and 7 across the tree), while serial numbers and
                                            // versions are string literals in this method.
                                            type = 1,
                                            make = "PELICANO",
                                            serial_number = "123456789",
                                            version = "2.19",
                                            display_version = "",
                                            compatibilty = true,
                                            issues = new string[] {},
                                            extensions = new string[] {}
                                        }
                                    }
                                },
                                new
                                {
                                    id = 1,
                                    name = "Smart Hopper",
                                    status = 0,
                                    status_info = "detached",
                                    previous_error_status = 0,
                                    previous_error_status_error_string = "none",
                                    components = new object[]
                                    {
                                        new
                                        {
                                            type = 3,
                                            make = "SH0004",
                                            serial_number = "1234567",
                                            version = "SH000412302561C01",
                                            display_version = "",
                                            compatibilty = true,
                                            issues = new string[] {},
                                            extensions = new string[] {}
                                        }
                                    }
                                }
                            }
                        },
                        new
                        {
                            type = 0,
                            type_name = "notes",
                            status = 2,
                            status_info = "operational",
                            modules = new object[]
                            {
                                new
                                {
                                    id = 0,
                                    name = "SPO",
                                    status = 1,
                                    status_info = "online",
                                    previous_error_status = 0,
                                    previous_error_status_error_string = "none",
                                    components = new object[]
                                    {
                                        new
                                        {
                                            // The notes module is the only one with two components
                                            // and the only one with a non-empty display_version.
                                            type = 6,
                                            make = "NVS200",
                                            serial_number = "1234567",
                                            version = "NVS20004005251100400",
                                            display_version = "EUR01035",
                                            compatibilty = true,
                                            issues = new string[] {},
                                            extensions = new string[] {}
                                        },
                                                                                new
                                        {
                                            type = 7,
                                            make = "PAYOUT_V3",
                                            serial_number = "1234567",
                                            version = "",
                                            display_version = "",
                                            compatibilty = true,
                                            issues = new string[] {},
                                            extensions = new string[] {}
                                        }
                                    }
                                }
                            }
                        }
                    }
                };
                // Returning here skips the operational reply, so status_info never carries the
                // active operation while the device is in error.
                return SolvanoOk(new SolvanoResponse(responseError).GetResponseBody());
            }
            // Operational variant: overall status 2 and task 0, with status_info set to the active
            // transaction's Operation text, for example idle when nothing runs, rather than a
            // fixed label.
            var response = new
            {
                name = device.Name,
                model = device.Model,
                serial_number = device.SerialNumber,
                vpn_address = device.VpnAddress,
                status = 2,
                status_info = device.ActiveTransaction.Operation,
                task = 0,
                task_info = "none",
                no = 0,
                no_info = "deactivated",
                cash_unit_infos = new object[]
                {
                    new
                    {
                        // Same layout as the error variant, but the coin unit reports status 2 and
                        // both of its modules status 1.
                        type = 0,
                        type_name = "coins",
                        status = 2,
                        status_info = "operational",
                        modules = new object[]
                        {
                            new
                            {
                                // The first coin module carries a different name here than in the
                                // error variant, so matching modules by name gives different
                                // results in the two states.
                                id = 0,
                                name = "PE",
                                status = 1,
                                status_info = "online",
                                previous_error_status =0,
                                previous_error_status_error_string = "none",
                                components = new object[]
                                {
                                    new
                                    {
                                        type = 1,
                                        make = "PELICANO",
                                        serial_number = "123456789",
                                        version = "2.19",
                                        display_version = "",
                                        compatibilty = true,
                                        issues = new string[] {},
                                        extensions = new string[] {}
                                    }
                                }
                            },
                            new
                            {
                                id = 1,
                                name = "Smart Hopper",
                                status = 1,
                                status_info = "online",
                                previous_error_status =0,
                                previous_error_status_error_string = "none",
                                components = new object[]
                                {
                                    new
                                    {
                                        type = 3,
                                        make = "SH0004",
                                        serial_number = "1234567",
                                        version = "SH000412302561C01",
                                        display_version = "",
                                        compatibilty = true,
                                        issues = new string[] {},
                                        extensions = new string[] {}
                                    }
                                }
                            }
                        }
                    },
                    new
                    {
                        type = 0,
                        type_name = "notes",
                        status = 2,
                        status_info = "operational",
                        modules = new object[]
                        {
                            new
                            {
                                id = 0,
                                name = "SPO",
                                status = 1,
                                status_info = "online",
                                previous_error_status =0,
                                previous_error_status_error_string = "none",
                                components = new object[]
                                {
                                    new
                                    {
                                        type = 6,
                                        make = "NVS200",
                                        serial_number = "1234567",
                                        version = "NVS20004005251100400",
                                        display_version = "EUR01035",
                                        compatibilty = true,
                                        issues = new string[] {},
                                        extensions = new string[] {}
                                    },
                                                                            new
                                    {
                                        type = 7,
                                        make = "PAYOUT_V3",
                                        serial_number = "1234567",
                                        version = "",
                                        display_version = "",
                                        compatibilty = true,
                                        issues = new string[] {},
                                        extensions = new string[] {}
                                    }
                                }
                            }
                        }
                    }
                }
            };
            // Both variants return status 200; device trouble shows only through the status fields
            // in the body.
            return SolvanoOk(new SolvanoResponse(response).GetResponseBody());
        }
    }
}
