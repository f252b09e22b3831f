/*
 * Stores and reads conversation history records through EF Core, creating a short-lived context
 * from the factory for each call so no context is shared between operations. Reads come back
 * untracked and newest first. Updates find a row by UniqueIdentifier and copy the incoming fields
 * onto it. Bulk delete removes every row.
 */
using Microsoft.EntityFrameworkCore;
using SelreTia.Common.Models;
using SelreTia.Data.Interfaces;

namespace SelreTia.Data.Repositories;

public class ConversationHistoryRepository : IConversationHistoryRepository
{
    private readonly IDbContextFactory<AppDbContext> _factory;

    public ConversationHistoryRepository(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<ConversationHistory> AddAsync(ConversationHistory conversationHistory, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        var entry = await context.ConversationHistory.AddAsync(conversationHistory, ct);
        await context.SaveChangesAsync(ct);
        return entry.Entity;
    }

    public async Task<List<ConversationHistory>> GetAllAsync(CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // Tracking is skipped because the context is disposed as soon as the list is returned.
        return await context.ConversationHistory.AsNoTracking()
            .OrderByDescending(c => c.CreateDateTime)
            .ToListAsync(ct);
    }

    public async Task<bool> UpdateAsync(ConversationHistory conversationHistory, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // Rows are matched on UniqueIdentifier rather than by key lookup; when no row matches, the
        // method returns false without saving.
        var existing = await context.ConversationHistory
            .FirstOrDefaultAsync(c => c.UniqueIdentifier == conversationHistory.UniqueIdentifier, ct);
        if (existing == null)
            return false;

        existing.PhoneNumber = conversationHistory.PhoneNumber;
        existing.CallDurationTime = conversationHistory.CallDurationTime;
        existing.ConversationHistoryType = conversationHistory.ConversationHistoryType;
        existing.CreateDateTime = conversationHistory.CreateDateTime;
        existing.CustomerId = conversationHistory.CustomerId;
        existing.CustomerName = conversationHistory.CustomerName;
        existing.Message = conversationHistory.Message;
        existing.Note = conversationHistory.Note;
        existing.Done = conversationHistory.Done;

        // Every property is marked modified, so the save sends an UPDATE even when the copied
        // values equal the stored ones.
        context.ConversationHistory.Update(existing);
        var rowsAffected = await context.SaveChangesAsync(ct);
        return rowsAffected > 0;
    }

    public async Task<bool> DeleteAllDataAsync(CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // Enumerating the set loads every row into the context before deletion. An empty table
        // saves zero rows and returns false.
        context.ConversationHistory.RemoveRange(context.ConversationHistory);
        var rowsAffected = await context.SaveChangesAsync(ct);
        return rowsAffected > 0;
    }
}
