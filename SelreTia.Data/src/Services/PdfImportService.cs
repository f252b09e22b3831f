/*
 * Passes PDF import records to IPdfImportService's repository, IPdfImportRepository. Only the add
 * path catches exceptions and wraps its result in a ServiceResult. Every other method forwards its
 * argument and returns the repository's value or exception unchanged. No duplicate check runs
 * before adding.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.Services;
using SelreTia.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelreTia.Data.Services
{
    /// <summary>
    /// Business logic service implementation for PDF import operations
    /// </summary>
    public class PdfImportService : IPdfImportService
    {
        /// <summary>
        /// This is the only dependency, and the service holds no state.
        /// </summary>
        private readonly IPdfImportRepository _repository;

        public PdfImportService(IPdfImportRepository repository)
        {
            _repository = repository;
        }

        public async Task<ServiceResult<PdfImport>> AddPdfImportAsync(PdfImport pdfImport)
        {
            try
            {
                // The import record goes to the repository as received, with nothing set or
                // checked here.
                var addedPdfImport = await _repository.AddAsync(pdfImport);
                return ServiceResult<PdfImport>.CreateSuccess(addedPdfImport, "PDF Import added successfully.");
            }
            catch (Exception ex)
            {
                // Only ex.Message is kept in the error result.
                return ServiceResult<PdfImport>.CreateError("Error adding PDF Import: " + ex.Message);
            }
        }

        public async Task<List<PdfImport>> GetAllPdfImportsAsync()
        {
            return await _repository.GetAllAsync();
        }

        /// <summary>
        /// Looks the import up by Guid, and null comes back when the repository finds nothing.
        /// </summary>
        public async Task<PdfImport?> GetPdfImportByIdAsync(Guid id)
        {
            return await _repository.GetByIdAsync(id);
        }
        
        /// <summary>
        /// Aktualisiert einen vorhandenen PDF-Import-Eintrag.
        /// </summary>
        public async Task<bool> UpdatePdfImportAsync(PdfImport pdfImport)
        {
            // The bool result is taken as is from the repository.
            return await _repository.UpdateAsync(pdfImport);
        }

        public async Task<bool> DeletePdfImportAsync(Guid id)
        {
            return await _repository.DeleteAsync(id);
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
