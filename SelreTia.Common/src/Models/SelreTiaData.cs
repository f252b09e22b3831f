/*
 * Container that groups the lists of customers, contracts, PDF imports, conversation histories,
 * bonus targets, provisions and users into one object.
 */
using System.Collections.Generic;

namespace SelreTia.Common.Models;

public class SelreTiaData
{
    public List<Customer> Customers { get; set; }
    public List<Contract> Contracts { get; set; }
    public List<PdfImport> PdfImports { get; set; }
    public List<ConversationHistory> ConversationHistories { get; set; }
    public List<BonusTarget> BonusTargets { get; set; }
    public List<Provision> Provisions { get; set; }
    public List<User>? Users { get; set; }
    
    /// <summary>
    /// Leaves every list null, although only Users is annotated as nullable.
    /// </summary>
    public SelreTiaData()
    {
    }

    /// <summary>
    /// Stores the given list references without copying them, so later changes to those lists are
    /// visible through this object.
    /// </summary>
    public SelreTiaData(List<Customer> customers, List<Contract> contracts, List<PdfImport> pdfImports, List<ConversationHistory> conversationHistories, List<BonusTarget> bonusTargets, List<Provision> provisions, List<User> users)
    {
        Customers = customers;
        Contracts = contracts;
        PdfImports = pdfImports;
        ConversationHistories = conversationHistories;
        BonusTargets = bonusTargets;
        Provisions = provisions;
        Users = users;
    }
}
