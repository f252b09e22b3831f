/*
 * Plain data holder with no behavior of its own. It pairs a contract key with candidate values for
 * type, note, tariff, details, device and options, two raw text fields and facts about a PDF file.
 * It also carries two flags that tell a consumer whether the device pair, or the options and
 * provision-class pair, changed.
 */
using System;

namespace SelreTia.Common.Models
{
    public class ContractPdfConsolidationResult
    {
        /// <summary>
        /// FK / PK
        /// </summary>
        public Guid UniqueIdentifier { get; set; }

        public ContractType? ContractType { get; set; }

        public string? Note { get; set; }

        public string? RemainingNote { get; set; }

        public string? Tariff { get; set; }

        public string? ContractDetails { get; set; }

        public bool DeviceDescriptionNumberChanged { get; set; }

        public string? DeviceDescription { get; set; }

        public string? DeviceNumber { get; set; }

        public bool ContractOptionsProvisionClassChanged { get; set; }

        public string? ContractOptions { get; set; }

        public int ProvisionClass { get; set; }

        public string? OcrText { get; set; }
        public string? OcrTextCalculated { get; set; }

        public bool PdfFileExists { get; set; }

        public string? PdfFileName { get; set; }



    }
}
