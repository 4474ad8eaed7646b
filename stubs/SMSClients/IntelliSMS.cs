// Stands in for the IntelliSMS .NET SDK (namespace IntelliSoftware), which is not served: only the
// members the program calls, sending through the gateway on this machine (LocalGateway).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using Vonage.Common;

namespace IntelliSoftware
{
    public enum ResultCodes
    {
        OK,
        InsufficientCredit,
        ConnectionFailed
    }

    /// <summary>
    /// A gateway refusal, or a network failure carried as its InnerException WebException.
    /// </summary>
    public class IntelliSMSException : Exception
    {
        public ResultCodes ResultCode { get; }

        public IntelliSMSException(ResultCodes resultCode, string message, Exception innerException = null)
            : base(message, innerException)
        {
            ResultCode = resultCode;
        }
    }

    public class SendStatus
    {
        public string MessageId { get; set; }
        public string To { get; set; }
        public ResultCodes ResultCode { get; set; }
    }

    public class SendStatusCollection : List<SendStatus>
    {
    }

    public class IntelliSMS
    {
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }

        /// <summary>
        /// One status per number; the call is refused when the credit does not cover a number.
        /// </summary>
        public SendStatusCollection SendUnicodeMsg(StringCollection To, string Text, string From)
        {
            SendStatusCollection statusList = new SendStatusCollection();
            foreach (string to in To)
            {
                string messageId = Gateway(() => LocalGateway.Send(to, From, Text));
                if (messageId == null)
                {
                    throw new IntelliSMSException(ResultCodes.InsufficientCredit, "Insufficient credit");
                }
                statusList.Add(new SendStatus { MessageId = messageId, To = to, ResultCode = ResultCodes.OK });
            }
            return statusList;
        }

        public int GetBalance()
        {
            return Gateway(LocalGateway.Balance);
        }

        private static T Gateway<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (WebException ex)
            {
                throw new IntelliSMSException(ResultCodes.ConnectionFailed, ex.Message, ex);
            }
        }
    }
}
