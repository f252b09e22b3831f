/*
 * Declares asynchronous storage operations for PDF import records, keyed by Guid, with each call
 * taking an optional cancellation token.
 */
using SelreTia.Common.Models;

namespace SelreTia.Data.Interfaces;

public interface IPdfImportRepository
{
  Task<PdfImport> AddAsync(PdfImport pdfImport, CancellationToken ct = default);
  Task<List<PdfImport>> GetAllAsync(CancellationToken ct = default);
  Task<PdfImport> GetByIdAsync(Guid id, CancellationToken ct = default);
  /// <summary>
  /// Update reports its outcome as a bool, whereas AddAsync hands back a PdfImport.
  /// </summary>
  Task<bool> UpdateAsync(PdfImport pdfImport, CancellationToken ct = default);
  Task<bool> DeleteAsync(Guid id, CancellationToken ct = default);
  Task<bool> DeleteAllDataAsync(CancellationToken ct = default);
}
