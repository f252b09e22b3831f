/*
 * Passes conversation history records to IConversationHistoryRepository. Only the add path catches
 * exceptions and wraps its result in a ServiceResult, and it performs no duplicate check before
 * adding. Reads, the update and the bulk delete forward the repository's result and exceptions
 * unchanged.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.Services;
using SelreTia.Data.Interfaces;
using SelreTia.Data.Repositories;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelreTia.Data.Services
{
    /// <summary>
    /// Business logic service implementation for conversation history operations
    /// </summary>
    public class ConversationHistoryService : IConversationHistoryService
    {
        /// <summary>
        /// This is the only dependency. No state is kept between calls.
        /// </summary>
        private readonly IConversationHistoryRepository _repository;

        public ConversationHistoryService(IConversationHistoryRepository repository)
        {
            _repository = repository;
        }

        public async Task<ServiceResult<ConversationHistory>> AddConversationHistoryAsync(ConversationHistory conversationHistory)
        {
            try
            {
                // The record goes to the repository as received, with no timestamps or defaults
                // applied here.
                var addedConversationHistory = await _repository.AddAsync(conversationHistory);
                return ServiceResult<ConversationHistory>.CreateSuccess(addedConversationHistory, "ConversationHistory added successfully.");
            }
            catch (Exception ex)
            {
                // Every exception becomes an error result that keeps only ex.Message.
                return ServiceResult<ConversationHistory>.CreateError("Error adding ConversationHistory: " + ex.Message);
            }
        }

        public async Task<List<ConversationHistory>> GetAllConversationHistoryAsync()
        {
            return await _repository.GetAllAsync();
        }

        /// <summary>
        /// The bool comes straight from the repository, so its meaning is defined there.
        /// </summary>
        public async Task<bool> UpdateConversationHistoryAsync(ConversationHistory conversationHistory)
        {
            return await _repository.UpdateAsync(conversationHistory);
        }
        /// <summary>
        /// Forwards the bulk delete without catching exceptions.
        /// </summary>
        public async Task<bool> DeleteAllDataAsync()
        {
            return await _repository.DeleteAllDataAsync();
        }
    }
}
