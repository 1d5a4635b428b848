using System;
using PeldeLix.API.NET;

namespace PeldeLix.API
{
    public class PeldeLixError : Exception
    {
        public ERROR_STATUS Status { get; private set; }

        public PeldeLixError(ERROR_STATUS status, string message) : base(message)
        {
            Status = status;
        }
    }
}
