using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelreTia.Common.Models;

namespace SelreTia.Data.Interfaces
{
    /// <summary>
    /// AddAsync returns a nullable entry, and UpdateAsync reports success as a bool.
    /// </summary>
    public interface IConversationHistoryRepository
    {
        /// <summary>
        /// Adds the specified conversation history entry.
        /// </summary>
        Task<ConversationHistory?> AddAsync(ConversationHistory conversationHistory, CancellationToken ct = default);

        /// <summary>
        /// Gets all conversation history sorted by date.
        /// </summary>
        Task<List<ConversationHistory>> GetAllAsync(CancellationToken ct = default);

        /// <summary>
        /// Updates the specified conversation history entry.
        /// </summary>
        Task<bool> UpdateAsync(ConversationHistory conversationHistory, CancellationToken ct = default);

        /// <summary>
        /// Deletes all conversation history data.
        /// </summary>
        Task<bool> DeleteAllDataAsync(CancellationToken ct = default);
    }
}
