/*
 * Defines the outcome returned from client calls: a result kind plus short and extended messages,
 * with a generic form that adds returned data.
 */
namespace ValriRen.WCF.Utilities
{
    using System;

    public enum ServiceResultType
    {
        AccessDenied = 0,
        RequestFailure = 1,
        RequestSuccess = 2,
        Unverified = 3,
        CommunicationFailure = 4,
        /// <summary>
        /// These names are aliases that share the numeric values above, so Success, Positive and
        /// AlreadyLoggedIn all equal RequestSuccess and pass IsSuccess.
        /// </summary>
        Success = RequestSuccess,
        Positive = RequestSuccess,
        AlreadyLoggedIn = RequestSuccess,
        Generic = RequestFailure,
        Negative = RequestFailure,
        InvalidLogin = Unverified,
        ConnectionFailed = CommunicationFailure,
        NoResult = CommunicationFailure,
    }

    public class ServiceResult
    {
        public ServiceResultType Result { get; set; }
        public String Message { get; set; }
        public String ExtendedMessage { get; set; }

        public Boolean IsSuccess
        {   get { return this.Result == ServiceResultType.RequestSuccess; }   }

        public ServiceResult()
        {
            // A new result reads as RequestFailure until code marks it otherwise.
            this.Result = ServiceResultType.RequestFailure;
        }
    }

    public class ServiceResult<U> : ServiceResult
    {
        public U ResultData { get; set; }
    }
}
