// Host stand-in: the licensing runtime. No licence is ever granted here: every protected method call is refused.
using System;

namespace Microsoft.Licensing
{
    public class NotLicensedException : Exception
    {
        public NotLicensedException(string message)
            : base(message)
        {
        }
    }

    public static class SLMRuntime
    {
        /// <summary>Would run a licence-protected method body; without a licence it always throws.</summary>
        public static object ExecuteMethod(object instance, string methodId, string signature, object[] parameters, Type[] typeArguments, Type[] methodTypeArguments)
        {
            throw new NotLicensedException("No licence for the protected feature.");
        }
    }
}
