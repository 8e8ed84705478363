/*
 * Defines the server reply envelope (status, status text, authentication flag, typed data) and a
 * log result.
 */
namespace mobile.Models
{
    public class ApiResponse<T>
    {
        public ApiStatusCode StatusCode { get; set; }
        public string StatusText { get; set; }
        public bool IsAuthenticated { get; set; }
        public T Data { get; set; }
    }

    public class LogResult
    {
        public string Result { get; set; }
    }
}
