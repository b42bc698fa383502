/*
 * Holds the string key names for the parts of a web API call. They are static read-only fields on
 * a class whose private constructor prevents creating instances.
 */
namespace garnoren
{
    public sealed class ApiCallParameters
    {
        private ApiCallParameters()
        {
        }

        public static readonly string   header  = "RequestHeader";
        public static readonly string   format  = "ResponseFormat";
        public static readonly string   method  = "RequesMethod";
        public static readonly string   url     = "RequestUrl";
        public static readonly string   body    = "RequestBody";
        public static readonly string   reponsecode  = "ResponseCode";
    }
}
