/*
 * Takes a reduced snapshot of a Contract. The constructor reads six fields once, so later edits to
 * the source contract do not show up here, and the object raises no change notifications. A null
 * contract throws on the first field read.
 */
using System;

namespace SelreTia.Common.Models
{
    public class ContractQuick
    {
        public ContractType? ContractType { get; set; }

        public string? MobilNumberOrImei { get; set; }

        public DateOnly? StartDate { get; set; }

        public DateOnly? EndDate { get; set; }

        public string? Tariff { get; set; }

        public string? ContractName { get; set; }

        public ContractQuick(Contract contract)
        {
            ContractType = contract.ContractType;
            MobilNumberOrImei = contract.MobilNumberOrImei;
            StartDate = contract.StartDate;
            EndDate = contract.EndDate;
            Tariff = contract.Tariff;
            ContractName = contract.ContractName;
        }
    }
}
