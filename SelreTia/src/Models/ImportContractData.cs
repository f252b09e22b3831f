/*
 * Holds contract data extracted from an imported document as JSON, with date and time fields read
 * through custom converters. Import deserializes the cleaned JSON text and normalizes the
 * salutation. The contract type is not part of the JSON: UpdateContractType derives it from OCR
 * text. GetCustomerControl then uses that type to decide whether the mobile number goes into the
 * customer it shows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SelreTia.Common.Extensions;
using SelreTia.Common.Models;
using SelreTia.UserControls;

namespace SelreTia.Models
{
    public class ImportContractData
    {
        [JsonConverter(typeof(Converter.DateOnlyJsonConverter))]
        public DateOnly? Dokumentdatum { get; set; }
        [JsonConverter(typeof(Converter.TimeOnlyJsonConverter))]
        public TimeOnly? Dokumentuhrzeit { get; set; }

        /// <summary>
        /// Excluded from the JSON, so it stays null until UpdateContractType finds a matching
        /// keyword.
        /// </summary>
        [JsonIgnore]
        public ContractType? ContractType { get; set; }


        public string? Title { get; set; }
        public string? Anrede { get; set; }

        public string? Vorname { get; set; }
        public string? Nachname { get; set; }
        public string? Strasse { get; set; }
        public string? Hausnummer { get; set; }
        public string? PLZ { get; set; }
        public string? Ort { get; set; }

        public string? Mobil { get; set; }
        public string? Provisionskategorie { get; set; }
        public string? DurchgefuehrtVon { get; set; }

        public string? SubscriptionID { get; set; }
        public string? Provisionsklasse { get; set; }
        public string? Tarif { get; set; }
        public string? Vertragsdetails { get; set; }

        /// <summary>
        /// Festnetznummer für DSL Anschluss
        /// </summary>
        public string? Festnetznummer { get; set; }
        /// <summary>
        /// Artikelnummer
        /// </summary>
        public string? Artikelnummer { get; set; }

        public string? Endgerät { get; set; }

        [JsonConverter(typeof(Converter.DateOnlyJsonConverter))]
        public DateOnly? Vertragsbeginn { get; set; }
        [JsonConverter(typeof(Converter.DateOnlyJsonConverter))]
        public DateOnly? Bestaetigungsdatum { get; set; }


        public string? Vertragslaufzeit { get; set; }
        [JsonConverter(typeof(Converter.DateOnlyJsonConverter))]
        public DateOnly? Vertragsverlaengerungsdatum { get; set; }

        public static ImportContractData? Import(string json)
        {
            try
            {
                // Errors from cleaning or deserializing propagate to the caller. A JSON literal
                // null yields a null result, which is returned without normalization.
                var importData = JsonConvert.DeserializeObject<ImportContractData>(json.CleanJson());

                if (importData is not null)
                {
                    // Anrede immer normalisieren (wenn vorhanden)
                    importData.Anrede = Common.Helper.SalutationHelper.Normalize(importData.Anrede);
                }

                return importData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public CustomerDetailsControl GetCustomerControl()
        {
            // The Anrede value goes into the customer's Title; the separate Title property of this
            // class is not used here.
            Customer customer = new Customer()
            {
                Title = this.Anrede,
                FirstName = this.Vorname,
                LastName = this.Nachname,
                Street = this.Strasse,
                StreetNo = this.Hausnummer,
                Zip = this.PLZ,
                City = this.Ort
            };

            // The mobile number is copied for every other type, including when ContractType is
            // still null.
            if (ContractType != Common.Models.ContractType.MyHandy &&
                ContractType != Common.Models.ContractType.DSL)
                customer.MobilNumber = this.Mobil;

            return new CustomerDetailsControl()
            {
                DataContext = customer,
                Customer = customer
            };
        }

        public void UpdateContractType(string ocrResult)
        {
            // Checks run in order and the first match wins, so a text containing both
            // Mobilfunkauftrag and DSL-Auftrag becomes Mobilfunk. The My Handy branch also matches
            // when My and Handy appear anywhere, apart from each other. If no keyword is found,
            // the current ContractType is left as it was.
            if (ocrResult.Contains("Mobilfunkauftrag", StringComparison.InvariantCultureIgnoreCase))
                this.ContractType = Common.Models.ContractType.Mobilfunk;
            else if (ocrResult.Contains("My Handy", StringComparison.InvariantCultureIgnoreCase)
                || (ocrResult.Contains("My", StringComparison.InvariantCultureIgnoreCase) && ocrResult.Contains("Handy", StringComparison.InvariantCultureIgnoreCase)))
                this.ContractType = Common.Models.ContractType.MyHandy;
            else if (ocrResult.Contains("DSL-Auftrag", StringComparison.InvariantCultureIgnoreCase))
                this.ContractType = Common.Models.ContractType.DSL;
            else if (ocrResult.Contains("Vertragsverlängerung", StringComparison.InvariantCultureIgnoreCase))
                this.ContractType = Common.Models.ContractType.VVL;
        }
    }
}
