/*
 * Exposes POST endpoints that read and change settings on the device object returned by
 * Globals.GetDevice(). The settings covered are per-denomination levels and enabled status for
 * recycling coins and notes, general device configuration, and trusted mode. Getters filter the
 * device's denominations list by Type ("coin" or "note") and Routing "recycle", project a few
 * fields, and wrap the result in a SolvanoResponse with noError, sent through SolvanoOk. Setters
 * write straight into device properties or into matching list entries. The four level setters
 * instead hand a lambda to CheckIdleAndStart, which decides whether the device call runs.
 */
using VALVAVO.API.Content;
using VALVAVO.API.Content.Responses;
using VALVAVO.API.RequestResponse;
using VALVAVO.Solvano;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;

namespace VALVAVO.API.Controllers
{
    /// <summary>
    /// Settings endpoints for denominations, trusted mode and general device configuration. Every
    /// action is a POST. Most check the token first and return SolvanoForbidden on failure before
    /// touching the device. The level setters go through CheckIdleAndStart instead.
    /// </summary>
    [ApiController]
    [Route("api/settings/")]
    public class SettingsController : SolvanoControllerBase
    {
        /// <summary>
        /// Reports each recycling coin's Max_Level. levelType "mixed", overwriteDefault 0 and the
        /// empty overwrite list are fixed literals, not read from the device. Coins with any other
        /// Routing are left out entirely.
        /// </summary>
        [HttpPost("denomination/GetSettableMaxLevelCoins")]
        public ActionResult GetSettableMaxLevelCoins()
        {
            // The token is checked before any device access, so a rejected caller gets
            // SolvanoForbidden and no denomination data.
            if (!CheckToken())
                return SolvanoForbidden();

            // FindAll keeps list order, so denominations come out in the device list's order. If
            // no coin has Routing "recycle", denominations is an empty list and the reply is still
            // noError.
            var response = new
            {
                levelType = "mixed",
                overwriteDefault = 0,
                overwrittenDenominations = new object[] { },
                denominations = Globals.GetDevice().denominations.FindAll(n => n.Type == "coin" && n.Routing == "recycle").Select( d => new
                {
                    value = d.Value,
                    currency = d.Currency,
                    level = d.Max_Level
                })
                .ToList()
            };
            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    response
                ).GetResponseBody()
            );
        }

        [HttpPost("denomination/GetSettableMaxLevelNotes")]
        public ActionResult GetSettableMaxLevelNotes()
        {
            if (!CheckToken())
                return SolvanoForbidden();

            // Unlike the coin variant, levelType "static", overwriteDefault 4 and the four
            // overwritten entries (keys 30, 60, 30, 60) are constants. They are sent as written
            // whatever the device holds, and only the denominations list is read from the device.
            var response = new
            {
                levelType = "static",
                overwriteDefault = 4,
                overwrittenDenominations = new[]
                {
                new { key = 30 },
                new { key = 60 },
                new { key = 30 },
                new { key = 60 },
                },
                denominations = Globals.GetDevice().denominations.FindAll(n => n.Type == "note" && n.Routing == "recycle").Select(d => new
                {
                    value = d.Value,
                    currency = d.Currency,
                    level = d.Max_Level
                })
                .ToList()
            };
            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    response
                ).GetResponseBody()
            );
        }
        /// <summary>
        /// Passes the whole Denominations list from the body to Set_Float_Level. This action adds
        /// no coin or note filter, so it makes the same device call as SetFloatLevelNotes.
        /// </summary>
        [HttpPost("denomination/SetFloatLevelCoins")]
        public ActionResult SetFloatLevelCoins([FromBody] DenominationLevel t)
        {
            // The device call is wrapped in a lambda so CheckIdleAndStart controls whether it
            // runs. There is no CheckToken here; any token handling for this path happens inside
            // CheckIdleAndStart. All four level setters pass false as the second argument.
            return CheckIdleAndStart
            (
                () =>
                {
                    Globals.GetDevice().Set_Float_Level(t.Denominations);
                },
                false
            );
        }

        [HttpPost("denomination/SetFloatLevelNotes")]
        public ActionResult SetFloatLevelNotes([FromBody] DenominationLevel t)
        {
            return CheckIdleAndStart
            (
                () =>
                {
                    Globals.GetDevice().Set_Float_Level(t.Denominations);
                },
                false
            );
        }

        /// <summary>
        /// Same pattern as the float setters, but calls Set_Max_Level. The coin and note max-level
        /// actions are identical apart from their route.
        /// </summary>
        [HttpPost("denomination/SetMaxLevelCoins")]
        public ActionResult SetMaxLevelCoins([FromBody] DenominationLevel t)
        {
            return CheckIdleAndStart
            (
                () =>
                {
                   Globals.GetDevice().Set_Max_Level(t.Denominations);
                },
                false
            );
        }
        [HttpPost("denomination/SetMaxLevelNotes")]
        public ActionResult SetMaxLevelNotes([FromBody] DenominationLevel t)
        {
            return CheckIdleAndStart
            (
                () =>
                {
                   Globals.GetDevice().Set_Max_Level(t.Denominations);
                },
                false
            );
        }
        /// <summary>
        /// Returns a bare array of {value, currency, status} as the response data, not an object
        /// wrapper. For example, two recycling coins give a two-element array.
        /// </summary>
        [HttpPost("denomination/GetCoinDenominationStatus")]
        public ActionResult GetCoinDenominationStatus()
        {
            if (!CheckToken())
                return SolvanoForbidden();

            // Only entries with Type "coin" and Routing "recycle" are listed. These are the same
            // entries SetCoinDenominationStatus can change, so a value read here can be written
            // back through that endpoint.
            var response = Globals.GetDevice().denominations.FindAll(n => n.Type == "coin"  && n.Routing == "recycle").Select (d => new 
            {
                value = d.Value,
                currency = d.Currency,
                status = d.Status
            }).ToList();
            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    response
                ).GetResponseBody()
            );
        }

        [HttpPost("denomination/GetNoteDenominationStatus")]
        public ActionResult GetNoteDenominationStatus()
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var response = Globals.GetDevice().denominations.FindAll(n => n.Type == "note" && n.Routing == "recycle").Select (d => new 
            {
                value = d.Value,
                currency = d.Currency,
                status = d.Status
            }).ToList();
            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    response
                ).GetResponseBody()
            );
        }

        [HttpPost("denomination/SetCoinDenominationStatus")]
        public ActionResult SetCoinDenominationStatus([FromBody] DenominationStatus t)
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var d = Globals.GetDevice();
            // Each entry is matched by value among "recycle" coins only; the note endpoint runs
            // the same loop for notes. Values that aren't found (-1) are skipped silently, and the
            // reply is still "No error". If a value appears twice in the body, the later entry's
            // status is the one kept.
            foreach (var i in t.Denominations)
            {
                // The match compares Value, Routing and Type but not Currency. FindIndex returns
                // the first hit, so if two recycling coins share a value in different currencies,
                // only the earlier one in the list gets the new status.
                var index = d.denominations.FindIndex(n => n.Value == i.Value && n.Routing == "recycle" && n.Type == "coin");
                if (index != -1)
                    d.denominations[index].Status = i.Status;
            }
            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error"
                ).GetResponseBody()
            );
        }

        /// <summary>
        /// Note counterpart of SetCoinDenominationStatus. It uses the same skip-if-not-found loop
        /// and always replies noError after the token check passes.
        /// </summary>
        [HttpPost("denomination/SetNoteDenominationStatus")]
        public ActionResult SetNoteDenominationStatus([FromBody] DenominationStatus t)
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var d = Globals.GetDevice();
            foreach (var i in t.Denominations)
            {
                // As with coins, Currency is not compared and only the first matching recycling
                // note is updated.
                var index = d.denominations.FindIndex(n => n.Value == i.Value && n.Routing == "recycle" && n.Type == "note");
                if (index != -1)
                    d.denominations[index].Status = i.Status;
            }
            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error"
                ).GetResponseBody()
            );
        }

        /// <summary>
        /// Float levels come back as a bare array of {value, currency, level}. This differs from
        /// the max-level getters, which wrap their list in an object with levelType and overwrite
        /// fields.
        /// </summary>
        [HttpPost("denomination/GetSettableFloatLevelCoins")]
        public ActionResult GetSettableFloatLevelCoins()
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var response = Globals.GetDevice().denominations.FindAll(n => n.Type == "coin" && n.Routing == "recycle").Select(d => new 
            {
                value = d.Value,
                currency = d.Currency,
                level = d.Float_Level
            })
            .ToList();
            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    response
                ).GetResponseBody()
            );
        }

        [HttpPost("denomination/GetSettableFloatLevelNotes")]
        public ActionResult GetSettableFloatLevelNotes()
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var response = Globals.GetDevice().denominations.FindAll(n => n.Type == "note"  && n.Routing == "recycle").Select(d => new 
            {
                value = d.Value,
                currency = d.Currency,
                level = d.Float_Level
            })
            .ToList();
            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    response
                ).GetResponseBody()
            );
        }


        /// <summary>
        /// After the token check it replies noError without touching the device, so a successful
        /// reply does not show that anything started.
        /// </summary>
        [HttpPost("device/StartParking")]
        public ActionResult StartParking()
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



        /// <summary>
        /// Most fields mirror device properties one to one. dateFormatType and timeFormatType are
        /// always null, and timezones and dateTimeFormats are fixed single-entry lists rather than
        /// values taken from the device.
        /// </summary>
        [HttpPost("device/GetConfig")]
        public ActionResult GetConfig()
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var device = Globals.GetDevice();

            // The keys here match the JSON names SetConfig binds from (for example "timezone"). A
            // client can therefore read this object, change fields and post it back.
            var response = new
            {
                isConfigured = device.IsConfigured,
                language = device.Language,
                name = device.Name,
                useImperialSystem = device.UseImperialSystem,
                dateTimeFormat = device.DateTimeFormat,
                cashboxValueNotification = device.CashboxValueNotification,
                roundChangeAmount = device.RoundChangeAmount,
                lockNotDispensableAmount = device.LockNotDispensableAmount,
                lockDeviceAlmostEmpty = device.LockDeviceAlmostEmpty,
                manageSmallCoin = device.ManageSmallCoin,
                timezone = device.TimeZone,
                hideDisplaySensitiveData = device.HideDisplaySensitiveData,
                silenceNotificationMinutes = device.SilenceNotificationMinutes,
                allowUnsafeApi = device.AllowUnsafeApi,
                alwaysOn = device.AlwaysOn,
                emptyCashboxOnRemove = device.EmptyCashboxOnRemove,
                noteInletCapacity = device.NoteInletCapacity,
                dateFormatType = (object?)null,
                timeFormatType = (object?)null,
                useSolvanoCa = device.UseSolvanoCa,
                timezones = new[]
                {
                    new { name = "Europe/Rome" }
                },
                dateTimeFormats = new[]
                {
                    new {
                        // The format uses percent-style tokens and is independent of the .NET
                        // pattern the report endpoints use for transaction times. The preview is a
                        // fixed string and is not rendered from the current clock.
                        format = "%H:%M:%S %d/%m/%Y",
                        preview = "13:01:00 15/01/2025"
                    }
                }
            };
            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    response
                ).GetResponseBody()
            );
        }

        /// <summary>
        /// Every listed device field is overwritten. A property missing from the JSON body keeps
        /// whatever value the bound DeviceConfig gives it, so a partial body also changes the
        /// fields it leaves out.
        /// </summary>
        [HttpPost("device/SetConfig")]
        public ActionResult SetConfig([FromBody] DeviceConfig conf)
        {
            if (!CheckToken())
                return SolvanoForbidden();

            var device = Globals.GetDevice();
            // The fields are assigned one by one with no rollback. If a setter throws, every
            // assignment above it stays applied while the caller only gets a bare BadRequest. That
            // reply is not wrapped in a SolvanoResponse, so clients parsing the usual body will
            // not find an error code.
            try
            {
                device.IsConfigured                 = conf.IsConfigured;
                device.Language                     = conf.Language;
                device.Name                         = conf.Name;
                device.UseImperialSystem            = conf.UseImperialSystem;
                device.DateTimeFormat               = conf.DateTimeFormat;
                device.CashboxValueNotification     = conf.CashboxValueNotification;
                device.RoundChangeAmount            = conf.RoundChangeAmount;
                device.LockNotDispensableAmount     = conf.LockNotDispensableAmount;
                device.LockDeviceAlmostEmpty        = conf.LockDeviceAlmostEmpty;
                device.ManageSmallCoin              = conf.ManageSmallCoin;
                // The request property is Timezone while the device property is TimeZone. Only
                // this pair differs in spelling.
                device.TimeZone                     = conf.Timezone;
                device.HideDisplaySensitiveData     = conf.HideDisplaySensitiveData;
                device.SilenceNotificationMinutes   = conf.SilenceNotificationMinutes;
                device.AllowUnsafeApi               = conf.AllowUnsafeApi;
                device.AlwaysOn                     = conf.AlwaysOn;
                device.EmptyCashboxOnRemove         = conf.EmptyCashboxOnRemove;
                device.NoteInletCapacity            = conf.NoteInletCapacity;
                // This last assignment completes the update. A reply of noError means all eighteen
                // assignments ran without throwing.
                device.UseSolvanoCa               = conf.UseSolvanoCa;
            }
            catch(Exception exc)
            {
                return BadRequest();
            }

            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error"
                ).GetResponseBody()
            );
        }

        [HttpPost("device/GetTrustedModeStatus")]
        public ActionResult GetTrustedModeStatus()
        {
            if (!CheckToken())
                return SolvanoForbidden();

            // The response data is a single object, {enabled: bool}, read directly from the
            // device's TrustedMode property.
            var response = new { enabled = Globals.GetDevice().TrustedMode };

            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error",
                    response
                ).GetResponseBody()
            );
        }
        /// <summary>
        /// Writes TrustedMode directly after the token check, with no CheckIdleAndStart step. The
        /// change therefore applies even while the device is busy, which is not true of the level
        /// setters.
        /// </summary>
        [HttpPost("device/SetTrustedMode")]
        public ActionResult SetTrustedMode([FromBody] TrustedModeSetter c)
        {
            if (!CheckToken())
                return SolvanoForbidden();

            // The body's Enabled value is copied as is. Posting the current value again is
            // harmless and still replies noError.
            Globals.GetDevice().TrustedMode = c.Enabled;

            return SolvanoOk(
                new SolvanoResponse(
                    (int)MBErrorCode.noError,
                    "No error"
                ).GetResponseBody()
            );
        }
    }
}
