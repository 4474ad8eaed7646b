// Stands in for the TextMagic C# client (namespaces TextMagicClient.Api, TextMagicClient.Client,
// TextMagicClient.Model), which is not served: only the members the program calls, sending through
// the gateway on this machine (LocalGateway).
using System;
using System.Net;
using TextMagicClient.Client;
using TextMagicClient.Model;
using Vonage.Common;

namespace TextMagicClient.Client
{
    public class Configuration
    {
        public static Configuration Default { get; } = new Configuration();

        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// ErrorCode is the HTTP status; 0 where no response came back.
    /// </summary>
    public class ApiException : Exception
    {
        public int ErrorCode { get; }
        public string ErrorContent { get; }

        public ApiException(int errorCode, string message, string errorContent = null)
            : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }
    }
}

namespace TextMagicClient.Model
{
    public class SendMessageInputObject
    {
        public string Text { get; set; }
        public string From { get; set; }
        public string Phones { get; set; }
    }

    public class SendMessageResponse
    {
        public int? Id { get; set; }
        public string Href { get; set; }
        public string Type { get; set; }
        public int? SessionId { get; set; }
        public int? BulkId { get; set; }
        public int? MessageId { get; set; }
        public int? ScheduleId { get; set; }
    }

    public class Currency
    {
        public string Id { get; set; }
    }

    public class User
    {
        public double? Balance { get; set; }
        public Currency Currency { get; set; }
    }
}

namespace TextMagicClient.Api
{
    public class TextMagicApi
    {
        /// <summary>
        /// No credit left is refused as HTTP 400.
        /// </summary>
        public SendMessageResponse SendMessage(SendMessageInputObject sendMessageInputObject)
        {
            string messageId = Gateway(() => LocalGateway.Send(sendMessageInputObject.Phones, sendMessageInputObject.From, sendMessageInputObject.Text));
            if (messageId == null)
            {
                throw new ApiException(400, "Error calling SendMessage: Insufficient balance", "{\"code\":400,\"message\":\"Insufficient balance\"}");
            }
            int id = int.Parse(messageId);
            return new SendMessageResponse { Id = id, MessageId = id, Type = "message" };
        }

        /// <summary>
        /// The balance is in the gateway's units.
        /// </summary>
        public User GetCurrentUser()
        {
            return new User { Balance = Gateway(LocalGateway.Balance), Currency = new Currency { Id = "Units" } };
        }

        private static T Gateway<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (WebException ex)
            {
                throw new ApiException(0, "Error calling TextMagic: " + ex.Message);
            }
        }
    }
}
