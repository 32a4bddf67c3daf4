namespace VALVAVO.Solvano
{
    /// <summary>
    /// The reply every endpoint sends: an error code, its message and the content, if any.
    /// </summary>
    public class SolvanoResponse
    {
        private readonly int code;
        private readonly string message;
        private readonly object? content;

        public SolvanoResponse(int code = 0, string message = "No error", object? content = null)
        {
            this.code = code;
            this.message = message;
            this.content = content;
        }

        public SolvanoResponse(object content) : this(0, "No error", content)
        {
        }

        public object GetResponseBody()
        {
            return new { code, message, data = content };
        }
    }
}
