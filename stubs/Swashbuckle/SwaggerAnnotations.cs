// Stand-in for Swashbuckle.Core 5's annotation attributes (Swashbuckle.Swagger.Annotations), which are not served:
// the attributes only describe actions for the Swagger page; they change no routing or behaviour.
using System;
using System.Net;

namespace Swashbuckle.Swagger.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public class SwaggerOperationAttribute : Attribute
    {
        public SwaggerOperationAttribute(string operationId = null) { OperationId = operationId; }
        public string OperationId { get; set; }
        public string[] Tags { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(HttpStatusCode statusCode) { StatusCode = (int)statusCode; }
        public SwaggerResponseAttribute(HttpStatusCode statusCode, string description = null, Type type = null) : this(statusCode) { Description = description; Type = type; }
        public int StatusCode { get; }
        public string Description { get; set; }
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class SwaggerResponseRemoveDefaultsAttribute : Attribute { }
}
