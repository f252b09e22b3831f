/*
 * Kinds of logged contact, with implicit values 0 to 3.
 */
namespace SelreTia.Common.Models;

public enum ConversationHistoryType
{
    CallIncoming,
    CallOutgoing,
    SmsOutgoing,
    WhatsAppOutgoing
}
