// Stands in for the Vonage .NET SDK (namespaces Vonage, Vonage.Request, Vonage.Messaging,
// Vonage.Accounts), which is not served: only the members the program calls, sending through the
// gateway on this machine (LocalGateway).
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Vonage.Accounts;
using Vonage.Common;
using Vonage.Messaging;
using Vonage.Request;

namespace Vonage.Request
{
    public class Credentials
    {
        public string ApiKey { get; private set; }
        public string ApiSecret { get; private set; }

        public static Credentials FromApiKeyAndSecret(string apiKey, string apiSecret)
        {
            return new Credentials { ApiKey = apiKey, ApiSecret = apiSecret };
        }
    }
}

namespace Vonage.Messaging
{
    public enum SmsType
    {
        /// <summary>
        /// Only Unicode is defined in this stub, while the Vonage SmsType also has Text and Binary.
        /// </summary>
        Unicode
    }

    public class SendSmsRequest
    {
        public string From { get; set; }
        public string To { get; set; }
        /// <summary>
        /// The stub ignores Type, and the text goes to the outbox unchanged, whereas Vonage passes
        /// the type on to its API.
        /// </summary>
        public SmsType Type { get; set; }
        public string Text { get; set; }
    }

    public class SmsResponseMessage
    {
        public string To { get; set; }
        public string MessageId { get; set; }
        public string Status { get; set; }
        public string ErrorText { get; set; }
        public string RemainingBalance { get; set; }
        public string MessagePrice { get; set; }
        public string Network { get; set; }
        public string AccountRef { get; set; }
    }

    public class SendSmsResponse
    {
        public SmsResponseMessage[] Messages { get; set; }
    }

    /// <summary>
    /// Status "0" is a sent message; "9" (quota exceeded) is the refusal where no credit is left.
    /// </summary>
    public class SmsClient
    {
        public Task<SendSmsResponse> SendAnSmsAsync(SendSmsRequest request)
        {
            return VonageClient.Gateway(() =>
            {
                string messageId = LocalGateway.Send(request.To, request.From, request.Text);
                SmsResponseMessage message = new SmsResponseMessage { To = request.To, MessageId = messageId, Status = "0" };
                if (messageId == null)
                {
                    message.Status = "9";
                    message.ErrorText = "Quota Exceeded - rejected";
                }
                message.RemainingBalance = LocalGateway.Balance().ToString();
                return new SendSmsResponse { Messages = new[] { message } };
            });
        }
    }
}

namespace Vonage.Accounts
{
    public class Balance
    {
        public decimal Value { get; set; }
    }

    public class AccountClient
    {
        public Task<Balance> GetAccountBalanceAsync()
        {
            return VonageClient.Gateway(() => new Balance { Value = LocalGateway.Balance() });
        }
    }
}

namespace Vonage
{
    public class VonageClient
    {
        public Credentials Credentials { get; }
        public SmsClient SmsClient { get; } = new SmsClient();
        public AccountClient AccountClient { get; } = new AccountClient();

        public VonageClient(Credentials credentials)
        {
            // The credentials are stored but never checked, so any key and secret can send, unlike
            // Vonage, whose service rejects wrong ones.
            Credentials = credentials;
        }

        /// <summary>
        /// Runs a gateway call as a task; an unreachable gateway faults it with the
        /// HttpRequestException of a failed connection.
        /// </summary>
        internal static Task<T> Gateway<T>(Func<T> call)
        {
            return Task.Run(() =>
            {
                try
                {
                    return call();
                }
                catch (WebException ex)
                {
                    throw new HttpRequestException("An error occurred while sending the request.", ex);
                }
            });
        }
    }
}
