/*
 * Exposes a row's contract, which may be null.
 */
using SelreTia.Common.Models;

namespace SelreTia.Models;

public interface IContractRow
{
    Contract? Contract { get; }
}
