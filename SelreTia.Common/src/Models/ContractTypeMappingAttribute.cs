using System;

namespace SelreTia.Common.Models
{
    /// <summary>
    /// Attribute to mark enum values that should be mapped to multiple ContractTypes
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ContractTypeMappingAttribute : Attribute
    {
        /// <summary>
        /// The list of target types for one enum field; it may be empty if the attribute is given
        /// no arguments.
        /// </summary>
        public ContractType[] ContractTypes { get; }

        /// <summary>
        /// The params array is stored as given, so a caller passing its own array shares it with
        /// the attribute.
        /// </summary>
        public ContractTypeMappingAttribute(params ContractType[] contractTypes)
        {
            ContractTypes = contractTypes;
        }
    }
}
