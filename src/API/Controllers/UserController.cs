/*
 * User endpoints under api/user, backed by a users.json list that is read from the working
 * directory whenever the controller is constructed. Login matches a user by name and password,
 * creates a token with TokenManager and hands it to Globals.SetToken. Every other endpoint
 * requires CheckToken to pass first. Details and GetAll build profile replies in which only the id
 * and username come from the file, with fixed permission and notification flags from
 * DefaultPermissions and DefaultEmails. Update only confirms.
 */
using VALVAVO.API.Content;
using VALVAVO.Solvano;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace VALVAVO.API.Controllers
{
    /// <summary>
    /// Shape of one users.json entry. Login compares its Password directly with the submitted one.
    /// </summary>
    class User
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    [ApiController]
    [Route("api/user")]
    public class UserController : SolvanoControllerBase
    {
        /// <summary>
        /// The file is read in the field initialiser, so every controller instance reads it again.
        /// A missing or unreadable file makes construction throw before any action runs.
        /// </summary>
        private readonly string users_json = System.IO.File.ReadAllText("users.json");

        /// <summary>
        /// Returns a new anonymous object with fixed flags on every call, so every user gets the
        /// same set whatever their identity.
        /// </summary>
        private static object DefaultPermissions() => new
        {
            TransactionRefill = true,
            TransactionWithdrawal = true,
            TransactionPayment = true,
            TransactionEmpty = true,
            TransactionEmptyCoins = true,
            TransactionEmptyNotes = true,
            TransactionFloat = true,
            TransactionFloatCoins = true,
            TransactionFloatNotes = true,
            TransactionCashbox = true,
            TransactionCashboxCoins = false,
            TransactionCashboxNotes = true,
            TransactionWithdrawalDenominations = false,
            TransactionChangeDenominations = true,
            TransactionCorrectLevels = true,
            TransactionDeposit = true,
            TransactionService = true,
            ServiceLevels = true,
            TransactionEmptyDisappeared = false,
            ServiceDeviceLog = false,
            ServiceSensor = true,
            ServiceEvents = true,
            ServiceDiagnostic = true,
            ServiceUpgrade = false,
            ExtensionService = false,
            ExtensionBilling = false,
            ExtensionReport = false,
            ExtensionRemoteMode = false,
            ExtensionCloud = false,
            ExtensionLoyalty = false,
            ExtensionPrinter = false,
            ExtensionDisplay = false,
            TransactionRegisterClosure = true,
            DeviceConfig = true,
            UserAdmin = true,
            UpgradeLogs = false
        };

        /// <summary>
        /// Works the same way for notification flags, all of them false. Details uses it for both
        /// the current and the default notifications.
        /// </summary>
        private static object DefaultEmails() => new
        {
            AlmostEmptyNotes = false, AlmostFullNotes = false,
            AlmostEmptyCoins = false, AlmostFullCoins = false,
            DeviceOffline = false, DeviceOnline = false,
            HardwareError = false, DataError = false,
            cancellotto = false
        };

        [HttpPost("Login")]
        public async System.Threading.Tasks.Task<ActionResult> Login(Utente utente)
        {
            var users = JsonConvert.DeserializeObject<List<User>>(users_json);
            // Find returns the first user with that name. With duplicate usernames, only the first
            // entry's password is accepted.
            var user = users.Find(u => u.Username == utente.Username);

            if (user != null)
            {
                if (user.Password != utente.Password)
                    return SolvanoOk(new SolvanoResponse(12, "User Invalid Password").GetResponseBody());

                // The token input is the submitted username and password joined without a
                // separator.
                string token = TokenManager.GenerateToken(utente.Username + utente.Password);
                Globals.SetToken(token);
                // Only successful logins wait here. The delay is a random 1400 to 1699 ms, since
                // Next excludes its upper bound, and the token is returned after it.
                await System.Threading.Tasks.Task.Delay(new Random().Next(1400, 1700));
                return SolvanoOk(new SolvanoResponse(0, "No error",
                    new { Token = token, Message = "", RemainingMinutes = 0 }).GetResponseBody());
            }
            return SolvanoOk(new SolvanoResponse(11, "User not found").GetResponseBody());
        }

        [HttpPost("RenewToken")]
        public ActionResult RenewToken()
        {
            if (!CheckToken()) return SolvanoForbidden();
            // The renewed token is built from a fixed string, not from the logged-in user's
            // credentials, and is passed to Globals.SetToken.
            string value = TokenManager.GenerateToken("solvanoadmin");
            Globals.SetToken(value);
            return SolvanoOk(new SolvanoResponse(0, "No error",
                new { Token = value }).GetResponseBody());
        }

        [HttpPost("Details")]
        public ActionResult Details(UserId userId)
        {
            if (!CheckToken()) return SolvanoForbidden();
            // A missing body is treated as a request for user Id 0.
            userId ??= new UserId { Id = 0 };

            var users = JsonConvert.DeserializeObject<List<User>>(users_json);
            var user = users.Find(u => u.Id == userId.Id);
            if (user == null) return SolvanoOk(new SolvanoResponse(11, "User not found").GetResponseBody());

            // Apart from IdUser and Name, every field is a constant, and RefillLimits sets each
            // flag to false.
            var content = new
            {
                IdUser = user.Id,
                Enabled = true,
                Name = user.Username,
                FirstName = "first name",
                LastName = "last name",
                EMail = "email@solvano.it",
                Language = "it",
                Permissions = DefaultPermissions(),
                RefillLimits = new
                {
                    TransactionRefill = false, TransactionWithdrawal = false,
                    TransactionEmpty = false, TransactionEmptyCoins = false,
                    TransactionEmptyNotes = false, TransactionFloat = false,
                    TransactionFloatCoins = false, TransactionFloatNotes = false,
                    TransactionCashbox = false, TransactionCashboxCoins = false,
                    TransactionCashboxNotes = false, TransactionWithdrawalDenominations = false,
                    TransactionChangeDenominations = false, TransactionCorrectLevels = false,
                    TransactionDeposit = false, TransactionService = false
                },
                EmailNotifications = DefaultEmails(),
                DefaultEmailNotifications = DefaultEmails(),
                LastLogin = new { DidLogin = true, DidTimeout = true },
                CashManagment = new { StretchAll = false }
            };
            return SolvanoOk(new SolvanoResponse(0, "No error", content).GetResponseBody());
        }

        [HttpPost("GetAll")]
        public ActionResult GetAll()
        {
            if (!CheckToken()) return SolvanoForbidden();

            var users = JsonConvert.DeserializeObject<List<User>>(users_json);
            var content = new List<object>();
            foreach (var user in users)
            {
                // Unlike Details, each entry reuses the username as the first name, the last name
                // and the local part of the e-mail. Each entry also leaves out the default
                // notifications, last-login and cash-management blocks.
                content.Add(new
                {
                    IdUser = user.Id,
                    Enabled = true,
                    Name = user.Username,
                    FirstName = user.Username,
                    LastName = user.Username,
                    EMail = user.Username + "@solvano.it",
                    Language = "it",
                    Permissions = DefaultPermissions(),
                    RefillLimits = new
                    {
                        TransactionRefill = false, TransactionWithdrawal = false,
                        TransactionEmpty = false, TransactionEmptyCoins = false,
                        TransactionEmptyNotes = false, TransactionFloat = false,
                        TransactionFloatCoins = false, TransactionFloatNotes = false,
                        TransactionCashbox = false, TransactionCashboxCoins = false,
                        TransactionCashboxNotes = false, TransactionWithdrawalDenominations = false,
                        TransactionChangeDenominations = false, TransactionCorrectLevels = false,
                        TransactionDeposit = false, TransactionService = false
                    },
                    EmailNotifications = DefaultEmails()
                });
            }
            return SolvanoOk(new SolvanoResponse(0, "No error", content).GetResponseBody());
        }

        [HttpPost("Update")]
        public ActionResult Update()
        {
            if (!CheckToken()) return SolvanoForbidden();
            // Nothing from the request is read or stored, and a valid token always gets code 0.
            return SolvanoOk(new SolvanoResponse(0, "No error").GetResponseBody());
        }
    }
}
