namespace Vonage { }
namespace Vonage.Messaging { }
namespace Vonage.Request { }
namespace Vonage.Common { }
namespace IntelliSoftware { }
namespace TextMagicClient.Api { }
namespace TextMagicClient.Client { }
namespace TextMagicClient.Model { }
