using SelreTia.Common.Services;

namespace SelreTia.Common.Interfaces;

/// <summary>
/// Contract for storing imported commission PDFs. Only the add call reports errors through
/// ServiceResult; the other calls signal failure by false or a null result.
/// </summary>
public interface IPdfImportService
{
    /// <summary>
    /// Adds a new PdfImport to the database
    /// </summary>
    /// <param name="pdfImport">The PdfImport object to add.</param>
    /// <returns>ServiceResult with PDF import data (Data) or error message (Message)</returns>
    Task<ServiceResult<Models.PdfImport>> AddPdfImportAsync(Models.PdfImport pdfImport);

    /// <summary>
    /// Gets all PdfImports from the database
    /// </summary>
    /// <returns>All PdfImports as List</returns>
    Task<List<Models.PdfImport>> GetAllPdfImportsAsync();

    /// <summary>
    /// Gets a PdfImport by its ID
    /// </summary>
    /// <param name="id">ID of the PdfImport</param>
    /// <returns>PdfImport with specified ID or null</returns>
    Task<Models.PdfImport> GetPdfImportByIdAsync(Guid id);

    /// <summary>
    /// Updates a PdfImport in the database
    /// </summary>
    /// <param name="pdfImport">The PdfImport object to update</param>
    /// <returns>True if successful, otherwise false</returns>
    Task<bool> UpdatePdfImportAsync(Models.PdfImport pdfImport);

    /// <summary>
    /// Deletes a PdfImport from the database
    /// </summary>
    /// <param name="id">ID of the PdfImport to delete</param>
    /// <returns>True if successful, otherwise false</returns>
    Task<bool> DeletePdfImportAsync(Guid id);

    /// <summary>
    /// Deletes all PdfImports and their data from the database
    /// </summary>
    /// <returns>True if successful, otherwise false</returns>
    Task<bool> DeleteAllDataAsync();
}
