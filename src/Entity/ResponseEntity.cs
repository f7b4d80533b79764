using Newtonsoft.Json.Linq;
using AlvoLio.Debug;
using System;

namespace AlvoLio.Entity
{
    /// <summary>
    /// Wrapper for a JSON response with a "status" number and a "data" object that is deserialized
    /// into T.
    /// </summary>
    public class ResponseEntity<T>
    {
        private string result;
        private T entity;
        /// <summary>
        /// int.MinValue marks a response whose status was never read, including when parsing
        /// failed.
        /// </summary>
        private int status = int.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseEntity{T}"/> class.
        /// </summary>
        public ResponseEntity()
        {

        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public int Status { get => status; set => status = value; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public string Result { get => result; set => result = value; }

        /// <summary>
        /// Gets or sets the entity.
        /// </summary>
        /// <value>
        /// The entity.
        /// </value>
        public T Entity { get => entity; set => entity = value; }


        /// <summary>
        /// Parses the specified json.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <returns></returns>
        public static ResponseEntity<T> Parse(string json)
        {
            ResponseEntity<T> entity = new ResponseEntity<T>();
            try
            {
                // Malformed JSON, a non-object "data" or a type mismatch is logged and swallowed,
                // so Parse never throws and may return a partly filled entity.
                JObject source = JObject.Parse(json);
                if (source.ContainsKey("status"))
                {
                    entity.Status = source.Value<int>("status");
                }

                if (source.ContainsKey("data"))
                {
                    JObject data = source.Value<JObject>("data");
                    // Result keeps the raw JSON of "data" alongside the typed Entity.
                    entity.Result = data.ToString();
                    entity.Entity = data.ToObject<T>();
                }
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }

            return entity;
        }
    }
}
