using Microsoft.EntityFrameworkCore;
using SelreTia.Data.Interfaces;
using SelreTia.Common.Models;

namespace SelreTia.Data.Repositories
{
    /// <summary>
    /// Each method creates and disposes its own context from the factory, so no tracked state
    /// survives between calls and instances can be shared across concurrent requests.
    /// </summary>
    public class PdfImportRepository : IPdfImportRepository
    {
        private readonly IDbContextFactory<AppDbContext> _factory;

        public PdfImportRepository(IDbContextFactory<AppDbContext> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Voegt PDF-import toe aan database
        /// </summary>
        /// <param name="pdfImport"></param>
        /// <param name="ct"></param>
        /// <returns>PDF-import</returns>
        public async Task<PdfImport> AddAsync(PdfImport pdfImport, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            var entry = await context.PdfImport.AddAsync(pdfImport, ct);
            await context.SaveChangesAsync(ct);
            return entry.Entity;
        }

        /// <summary>
        /// Haalt alle PDF-imports op uit database
        /// </summary>
        /// <param name="ct"></param>
        /// <returns>Lijst met alle PDF-imports</returns>
        public async Task<List<PdfImport>> GetAllAsync(CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            return await context.PdfImport
                .AsNoTracking()
                .ToListAsync(ct);
        }

        /// <summary>
        /// Haalt PDF-import op basis van ID uit database
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ct"></param>
        /// <returns>PDF-import</returns>
        public async Task<PdfImport?> GetByIdAsync(Guid id, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            return await context.PdfImport.FindAsync(new object[] { id }, ct);
        }

        /// <summary>
        /// Werkt PDF-import in database bij
        /// </summary>
        /// <param name="pdfImport"></param>
        /// <param name="ct"></param>
        /// <returns>True als bijwerken gelukt, anders false</returns>
        public async Task<bool> UpdateAsync(PdfImport pdfImport, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);

            // Looked up by the key of the passed object, which itself stays untracked; only the
            // four copied fields below reach the database.
            var existing = await context.PdfImport.FirstOrDefaultAsync(p => p.UniqueIdentifier == pdfImport.UniqueIdentifier, ct);
            if (existing == null)
            {
                return false;
            }

            existing.PdfName = pdfImport.PdfName;
            existing.PdfDate = pdfImport.PdfDate;
            existing.ImportedAt = pdfImport.ImportedAt;
            existing.OcrText = pdfImport.OcrText;

            // The loaded entity is already tracked, so this marks every column modified rather
            // than only the changed ones.
            context.PdfImport.Update(existing);
            var changedRows = await context.SaveChangesAsync(ct);
            // False means either no row with that key or a save that affected no rows; the caller
            // cannot tell which.
            return changedRows > 0;
        }

        /// <summary>
        /// Verwijdert PDF-import uit database
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ct"></param>
        /// <returns>True als verwijdering gelukt, anders false</returns>
        public async Task<bool> DeleteAsync(Guid id, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            var existing = await context.PdfImport.FindAsync(new object[] { id }, ct);
            if (existing != null)
            {
                context.PdfImport.Remove(existing);
                var changedRows = await context.SaveChangesAsync(ct);
                return changedRows > 0;
            }

            return false;
        }

        /// <summary>
        /// Verwijdert alle data uit de database
        /// </summary>
        /// <param name="ct"></param>
        /// <returns>True als verwijdering gelukt, anders false</returns>
        public async Task<bool> DeleteAllDataAsync(CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // Loads every row into the context before deleting them one by one, so cost grows with
            // the table size.
            context.PdfImport.RemoveRange(context.PdfImport);
            var changedRows = await context.SaveChangesAsync(ct);
            // On an empty table nothing is saved and the result is false, even though the table is
            // then empty as asked.
            return changedRows > 0;
        }
    }
}
