using SelreTia.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreTia.Common.Helper
{
    /// <summary>
    /// Erkennt zusätzliche, erwünschte Produktoptionen innerhalb des Freitext-Vertragsdetails
    /// eines Auftrags und übersetzt sie in die zugehörigen Bereitstellungsklassen-Codes.
    /// </summary>
    public static class ContractOptionsHelper
    {
        /// <summary>
        /// Returns provision codes as integers joined by ";", e.g. "12;34", or an empty string if
        /// nothing matched or the input is blank.
        /// </summary>
        public static string ExtractContractOptions(string contractDetails)
        {
            if (string.IsNullOrWhiteSpace(contractDetails))
                return string.Empty;

            var provisionClasses = new List<ProvisionType>();

            // 75 % Ähnlichkeit, damit auch Tippfehler wie "Onlineshutz" noch erkannt werden.
            if (StringSimilarityHelper.ContainsSimilar(contractDetails, "Onlineschutz", 0.75))
            {
                // Nutzung der Enum-Werte anstelle von Zeichenketten als Schlüssel zu solche
                // nicht sichtbaren Fehler wie Trennzeichnen durch unterschiedliches Amerikanisches
                // oder Deutsches Encoding zu vermeiden (0x2010 versus -)
                var onlineschutzService = ProvisionClassHelper.GetProvisionTypesForContractType(
                    ContractType.Onlineschutz);
                // Only the first provision type for the contract type is used; an empty result
                // adds nothing.
                if (onlineschutzService.Length > 0)
                    provisionClasses.Add(onlineschutzService[0]);
            }

            // Three spellings are tried because fuzzy matching on the spaceless and hyphenated
            // forms can miss each other at 75 %.
            if (StringSimilarityHelper.ContainsSimilar(contractDetails, "o2 TV", 0.75) ||
                StringSimilarityHelper.ContainsSimilar(contractDetails, "o2TV", 0.75) ||
                StringSimilarityHelper.ContainsSimilar(contractDetails, "o2-TV", 0.75))
            {
                // Nutzung der Enum-Werte anstelle von Zeichenketten als Schlüssel zu solche
                // nicht sichtbaren Fehler wie Trennzeichnen durch unterschiedliches Amerikanisches
                // oder Deutsches Encoding zu vermeiden (0x2010 versus -)
                var o2tvService = ProvisionClassHelper.GetProvisionTypesForContractType(
                    ContractType.O2TV);
                if (o2tvService.Length > 0)
                    provisionClasses.Add(o2tvService[0]);
            }

            // The enum's numeric value is the code; order follows the checks above, Onlineschutz
            // first.
            return string.Join(";", provisionClasses.Select(o => ((int)o).ToString()));
        }
    }
}
