/*
 * Answers the OS update endpoints under api/update/OS with token-checked replies that change no
 * state: three return the empty success response, and the status endpoint returns a fixed ready
 * report with no pending updates.
 */
using VALVAVO.Solvano;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALVAVO.API.Controllers
{
    [ApiController]
    [Route("api")]
    public class SolvanoController : SolvanoControllerBase
    {
        [Route("update/OS/CheckUpdate")]
        [HttpPost]
        public ActionResult CheckUpdate()
        {
            if (!CheckToken())
            {
                return SolvanoForbidden();
            }
            return SolvanoOk(new SolvanoResponse().GetResponseBody());
        }
        [Route("update/OS/GetUpdateStatus")]
        [HttpPost]
        public ActionResult GetUpdateStatus() {
            if (!CheckToken())
            {
                return SolvanoForbidden();
            }
            // Only timestamp varies between calls: it is the server's local time, ending in its
            // UTC offset such as +02:00. All other fields, including the empty updates list, are
            // constants.
            var response = new
            {
                status = "ready",
                pending = false,
                timestamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                used_space = "16",
                progress = 0,
                total_space = "15",
                updates = new object[] { }
            };
            return SolvanoOk(new SolvanoResponse(response).GetResponseBody());
        }
        [Route("update/OS/DownloadUpdate")]
        [HttpPost]
        public ActionResult DownloadUpdate() {
            if (!CheckToken())
            {
                return SolvanoForbidden();
            }
            return SolvanoOk(new SolvanoResponse().GetResponseBody());
        }
        [Route("update/OS/InstallUpdate")]
        [HttpPost]
        public ActionResult InstallUpdate() {
            if (!CheckToken())
            {
                return SolvanoForbidden();
            }
            return SolvanoOk(new SolvanoResponse().GetResponseBody());
        }
    }
}
