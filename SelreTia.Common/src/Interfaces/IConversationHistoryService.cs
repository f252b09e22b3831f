/*
 * Declares async storage for conversation history: add returns a ServiceResult, update and
 * delete-all report success as a bool, and reading returns the whole list.
 */
using SelreTia.Common.Models;
using SelreTia.Common.Services;

namespace SelreTia.Common.Interfaces
{
    public interface IConversationHistoryService
    {
        Task<ServiceResult<ConversationHistory>> AddConversationHistoryAsync(ConversationHistory conversationHistory);
        Task<List<ConversationHistory>> GetAllConversationHistoryAsync();
        Task<bool> UpdateConversationHistoryAsync(ConversationHistory conversationHistory);
        Task<bool> DeleteAllDataAsync();
    }
}
