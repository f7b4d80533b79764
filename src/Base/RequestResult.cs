/*
 * Carries a request's status code, its description and a typed payload.
 */
namespace AlvoLio.Base
{
    public class RequestResult<T>
    {
        public static readonly int RESULT_OK;

        public int StatusCode { get; set; }

        public string Description { get; set; }

        public T Data { get; set; }
    }
}
