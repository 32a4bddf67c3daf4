/*
 * Actions in the derived controllers call these helpers: CheckToken gates access, SolvanoOk and
 * SolvanoForbidden log and shape the reply, and the two guards pair the token check with a
 * device-state check before running a caller's action.
 */
using VALVAVO.Solvano;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALVAVO.API.Controllers
{
    /// <summary>
    /// Shared helpers: the token check, the two reply shapes every endpoint uses, and guards that
    /// run an action only in a given device state. None of them is an endpoint.
    /// </summary>
    public class SolvanoControllerBase : ControllerBase
    {
        [NonAction]
        public bool CheckToken()
        {
            // Every occurrence of Bearer plus a space is removed and the rest goes to
            // TokenManager.ValidateToken; a non-null result counts as valid, and a missing header
            // passes an empty string.
            return TokenManager.ValidateToken(Request.Headers.Authorization.ToString().Replace("Bearer ", "")) != null;
        }

        [NonAction]
        public OkObjectResult SolvanoOk(object response)
        {
            Globals.GetLogger().WriteJSONResponse(JObject.FromObject(response).ToString());
            // The callback runs just before headers are sent and removes Content-Type, so replies
            // go out without that header.
            Response.OnStarting(() =>
            {
                Response.Headers.Remove("Content-Type");
                return Task.CompletedTask;
            });
            return Ok(response);
        }

        [NonAction]
        public ActionResult SolvanoForbidden()
        {
            Globals.GetLogger().WriteJSONResponse("401 - Unauthorized\nYou need to Login first.");
            Response.OnStarting(() =>
            {
                Response.Headers.Remove("Content-Type");
                return Task.CompletedTask;
            });
            // The caller gets status 401 with an empty body and no JSON.
            Response.StatusCode = 401;
            return new EmptyResult();
        }

        protected ActionResult CheckIdleAndStart(Action operation, bool async = true)
        {
            if (!CheckToken())
            {
                return SolvanoForbidden();
            }
            if (Globals.GetDispenseOutput() == DispenseOutput.DEVICE_ERROR)
            {
                return SolvanoOk(new SolvanoResponse(6, "Device error").GetResponseBody());
            }
            if (Globals.GetDevice().GetDeviceStatus() != "idle")
            {
                return SolvanoOk(new SolvanoResponse(4, "Other operation active").GetResponseBody());
            }

            // With async true the action runs on the thread pool and the success reply is sent
            // without waiting, so its failures never reach the client; with false it runs first
            // and an exception escapes before any reply.
            if (async)
                Task.Run(operation);
            else
                operation.Invoke();

            return SolvanoOk(new SolvanoResponse().GetResponseBody());
        }

        protected ActionResult RequireStatus(string status, Action operation)
        {
            if (!CheckToken())
            {
                return SolvanoForbidden();
            }
            if (Globals.GetDevice().GetDeviceStatus() != status)
            {
                // A status mismatch is answered with code 5, and the action is not run.
                return SolvanoOk(new SolvanoResponse(5, "No operation active").GetResponseBody());
            }
            operation.Invoke();
            return SolvanoOk(new SolvanoResponse().GetResponseBody());
        }

        protected static object MapDenomination(Denomination d) => new
        {
            value = d.Value,
            currency = d.Currency,
            level = d.Level,
            type = d.Type,
            routing = d.Routing
        };
    }
}
