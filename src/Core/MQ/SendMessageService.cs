using Furion.DependencyInjection;

namespace Norlavo.SYS.Core.MQ;

/// <summary>
/// 消息发送服务（测试接口注入，未调用成员）
/// </summary>
public class SendMessageService : ISendMessageService, ITransient
{
}
