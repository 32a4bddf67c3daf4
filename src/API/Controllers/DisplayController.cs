using VALVAVO.Solvano;
using Microsoft.AspNetCore.Mvc;
using System.Net.WebSockets;

namespace VALVAVO.API.Controllers
{
    [ApiController]
    [Route("api/display")]
    public class DisplayController : SolvanoControllerBase
    {
        public async Task<IActionResult> Websocket()
        {
            WebSocket webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync();
            // Any receive failure, including a dropped connection, ends the loop silently and the
            // action returns an empty result.
            try
            {
                // Incoming messages are read into a new 4096-byte buffer and discarded. The loop
                // only keeps the socket open until the client closes it, and answers its close.
                while (webSocket.State != WebSocketState.Closed)
                {
                    var buffer = new byte[4096];
                    var segment = new ArraySegment<byte>(buffer);
                    var result = await webSocket.ReceiveAsync(segment, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
            return new EmptyResult();
        }
    }
}
