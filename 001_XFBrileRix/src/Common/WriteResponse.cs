/*
 * Immutable pair of a status code and message, set in the constructor and read through GetStatus
 * and GetMessage.
 */
namespace XF_BrileRix.Common
{
    public class WriteResponse
    {
        private readonly int _status;
        private readonly string _message;

        public WriteResponse(int status, string message)
        {
            _status = status;
            _message = message;
        }
        public int GetStatus() => _status;
        public string GetMessage() => _message;
    }
}
