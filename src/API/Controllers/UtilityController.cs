/*
 * Utility endpoints for power-off and reboot under api/utility. Each handler checks the token and
 * answers code 0, and takes no other action.
 */
using VALVAVO.Solvano;
using Microsoft.AspNetCore.Mvc;

namespace VALVAVO.API.Controllers
{
    [ApiController]
    [Route("api/utility")]
    public class UtilityController : SolvanoControllerBase
    {
        [HttpPost("Poweroff")]
        public ActionResult Poweroff()
        {
            if (!CheckToken()) return SolvanoForbidden();
            return SolvanoOk(new SolvanoResponse(0, "No error").GetResponseBody());
        }

        [HttpPost("Reboot")]
        public ActionResult Reboot()
        {
            if (!CheckToken()) return SolvanoForbidden();
            return SolvanoOk(new SolvanoResponse(0, "No error").GetResponseBody());
        }
    }
}
