// Stand-in for ServiceStack's WebServiceException, the error the VTS client throws where the server refuses a call;
// NuGet serves no ServiceStack.Client here.
using System;

namespace ServiceStack
{
    public class WebServiceException : Exception
    {
        public WebServiceException(string message) : base(message)
        {
        }
    }
}
