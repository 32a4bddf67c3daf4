/*
 * Exposes door state over token-checked POST endpoints: a fixed availability report, the main
 * door's open flag read from the shared device object, and an open request that can only set that
 * flag.
 */
using VALVAVO.API.Content;
using VALVAVO.Solvano;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace VALVAVO.API.Controllers
{
    [ApiController]
    [Route("api/door")]
    public class DoorController : SolvanoControllerBase
    {
        [HttpPost("Available")]
        public ActionResult Available()
        {
            if (!CheckToken())
            {
                return SolvanoForbidden();
            }
            return SolvanoOk(new SolvanoResponse(new
            {
                main_door_available = true,
                drawer_available = false
            }).GetResponseBody());
        }
        [HttpPost("Status")]
        public ActionResult Status()
        {
            if (!CheckToken())
            {
                return SolvanoForbidden();
            }

            return SolvanoOk(new SolvanoResponse(new
            {
                main_door_open = Globals.GetDevice().MainDoorOpen,
                drawer_door_open = false
            }).GetResponseBody());


        }
        [HttpPost("Open")]
        public ActionResult Open([FromBody] Door door)
        {
            if (!CheckToken())
            {
                return SolvanoForbidden();
            }
            // A drawer request is refused with code 7 before the main flag is looked at, so a body
            // asking for both doors opens neither.
            if (door.Drawer)
            {
                return SolvanoOk(new SolvanoResponse(7, "User not allowed").GetResponseBody());
            }
            if (door.Main)
            {
                Globals.GetDevice().MainDoorOpen = true;
            }

            // A body with neither flag set still gets the empty success reply and changes nothing.
            return SolvanoOk(new SolvanoResponse().GetResponseBody());
        }
    }
}
