// VALVAVO.API.Content.Responses is imported beside this namespace and holds no type of its own.
namespace VALVAVO.API.Content.Responses { }

namespace VALVAVO.API.RequestResponse
{
    /// <summary>
    /// Reply codes sent as SolvanoResponse's code.
    /// </summary>
    public enum MBErrorCode
    {
        noError = 0
    }
}
