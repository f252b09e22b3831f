/*
 * Shows the contracts that have an extension date, earliest first, in a searchable, paged table
 * where each row can expand into a details card and offers a call button. On initialization the
 * page reads a JWT from browser local storage and checks it with the auth service. A failed check
 * redirects to /unauthorized; a passing one loads contracts from the contract service into _rows.
 * Rendering has three states: a spinner while _rows is null, a message when it is empty, and the
 * table otherwise. Each ContractRow keeps per-row UI state next to its contract: expanding,
 * calling and picking a contact status change that row, and the status sets the call button's
 * color through GetStatusColor.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Mobile.Services;

namespace SelreTia.Mobile.Pages;

/// <summary>
/// The route attribute makes this component reachable at /contracts.
/// </summary>
[Route("/contracts")]
public class Contracts : ComponentBase
{
    /// <summary>
    /// Stays null until OnInitializedAsync finishes loading. It also stays null when the token read
    /// throws or the user is redirected, so the spinner keeps showing in those cases.
    /// </summary>
    private List<ContractRow> _rows;
    /// <summary>
    /// Receives the row last selected in the table through the table's change callback.
    /// </summary>
    private ContractRow _selectedRow;
    /// <summary>
    /// Starts empty, so FilterFunc lets every row through until the user types in the search field.
    /// </summary>
    private string _searchString = "";

    /// <summary>
    /// Used only to validate the stored token in OnInitializedAsync.
    /// </summary>
    [Inject]
    private MobileAuthService AuthService
    {
        get; set;
    }

    /// <summary>
    /// Supplies the contracts that OnInitializedAsync turns into rows.
    /// </summary>
    [Inject]
    private IContractService ContractService
    {
        get; set;
    }

    /// <summary>
    /// Used both for the unauthorized redirect and for opening tel: links in Call.
    /// </summary>
    [Inject]
    private NavigationManager NavManager
    {
        get; set;
    }

    /// <summary>
    /// Used to read the token from browser local storage.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime
    {
        get; set;
    }

    /// <summary>
    /// Pairs a contract with UI state held only in memory. Rows are created fresh on each
    /// initialization, so ShowDetails starts false and ContactStatus starts at 0, and nothing here
    /// stores them.
    /// </summary>
    public class ContractRow
    {
        public Contract Contract
        {
            get; set;
        }

        /// <summary>
        /// When true, the child-row template renders the details card and the first cell shows the
        /// collapse button instead of the expand button.
        /// </summary>
        public bool ShowDetails
        {
            get; set;
        }

        /// <summary>
        /// The values 0, 1 and 2 match the three toggle items in the details card. The default of 0
        /// means a new row starts as "Ausstehend" and its call button is shown in Error color.
        /// </summary>
        public int ContactStatus
        {
            get; set;
        }
    }

    /// <summary>
    /// Emits the style block first, then exactly one of three branches chosen by the state of
    /// _rows.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Removes table-cell padding and defines the pl0/pr0 helpers used on the two icon buttons.
        // It also defines one background per ContractContactGroup status class: translucent
        // normally, solid when the toggle item is filled.
        __builder.AddMarkupContent(0, "<style>\r\n    .mud-table-cell {\r\n        padding: 0px !important;\r\n    }\r\n\r\n    .pl0 {\r\n        padding-left: 0px;\r\n    }\r\n\r\n    .pr0 {\r\n        padding-right: 0px;\r\n    }\r\n\r\n    .ContractContactGroup button {\r\n        color: white !important;\r\n        border-color: white !important;\r\n    }\r\n\r\n    .ContractContactGroup0 {\r\n        background-color: rgba(244, 67, 54, 0.4) !important;\r\n    }\r\n\r\n    .mud-button-filled.ContractContactGroup0 {\r\n        background-color: rgba(244, 67, 54, 1) !important;\r\n    }\r\n\r\n    .ContractContactGroup1 {\r\n        background-color: rgba(255, 152, 0, 0.4) !important;\r\n    }\r\n\r\n    .mud-button-filled.ContractContactGroup1 {\r\n        background-color: rgba(255, 152, 0, 1) !important;\r\n    }\r\n\r\n    .ContractContactGroup2 {\r\n        background-color: rgba(0, 200, 83, 0.4) !important;\r\n    }\r\n\r\n    .mud-button-filled.ContractContactGroup2 {\r\n        background-color: rgba(0, 200, 83, 1) !important;\r\n    }\r\n</style>");
        // Null means loading has not finished, or was abandoned, so a spinner is shown instead of
        // the table.
        if (_rows == null)
        {

            __builder.OpenComponent<MudProgressCircular>(1);
            __builder.AddComponentParameter(2, "Indeterminate", true);
            __builder.AddComponentParameter(3, "Class", "ma-4");
            __builder.CloseComponent();

            }
            else
            {
                // An empty list after loading shows a plain message that there are no upcoming
                // contract extensions.
                if (_rows.Count == 0)
                {
                    __builder.AddMarkupContent(4, "<p class=\"ma-4\">Keine anstehenden Vertragsverlängerungen.</p>");
                }
                else
                {

                    // Builds the table over _rows. FilterFunc decides which rows are shown, and
                    // the selected row is bound two-way to _selectedRow. The fragments that follow
                    // supply, in order, the title and search field, the column headers, each row's
                    // cells, the optional details row and the pager.
                    __Blazor.SelreTia.Mobile.Pages.Contracts.TypeInference.CreateMudTable_0(__builder, 5, 6, _rows, 7, true, 8, Breakpoint.None, 9, FilterFunc, 10, _selectedRow, 11, EventCallback.Factory.Create<ContractRow>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => _selectedRow = __value, _selectedRow)), 12, (RenderFragment)((__builder2) => {
                        __builder2.OpenComponent<MudText>(13);

                        __builder2.AddComponentParameter(14, "Typo", Typo.h6);

                        __builder2.AddAttribute(15, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            __builder3.AddMarkupContent(16, "Verträge");
                        }
                        ));

                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(17, "\r\n            ");
                        __builder2.OpenComponent<MudSpacer>(18);
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(19, "\r\n            ");

                        // The search field is bound to _searchString. Each change writes the new
                        // text back and re-renders, and FilterFunc then reads the new value for
                        // every row.
                        __Blazor.SelreTia.Mobile.Pages.Contracts.TypeInference.CreateMudTextField_1(__builder2, 20, 21, "Suche", 22, Adornment.Start, 23, "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>", 24, Size.Medium, 25, "mt-0", 26, _searchString, 27, EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => _searchString = __value, _searchString)));
                    }
                    ), 28, (RenderFragment)((__builder2) => {
                        // The first header cell is empty because its column holds the action
                        // buttons, not data.
                        __builder2.OpenComponent<MudTh>(29);
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(30, "\r\n            ");
                        __builder2.OpenComponent<MudTh>(31);

                        __builder2.AddAttribute(32, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            __builder3.AddContent(33, "Vorname");
                        }
                        ));

                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(34, "\r\n            ");
                        __builder2.OpenComponent<MudTh>(35);

                        __builder2.AddAttribute(36, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            __builder3.AddContent(37, "Nachname");
                        }
                        ));

                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(38, "\r\n            ");
                        __builder2.OpenComponent<MudTh>(39);

                        __builder2.AddAttribute(40, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            __builder3.AddContent(41, "VVL");
                        }
                        ));

                        __builder2.CloseComponent();
                    }
                    ), 42, (RenderFragment<ContractRow>)((context) => (__builder2) => {
                        // The first cell holds two buttons side by side: expand or collapse on the
                        // left, call on the right.
                        __builder2.OpenComponent<MudTd>(43);

                        __builder2.AddComponentParameter(44, "DataLabel", "P");

                        __builder2.AddAttribute(45, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            // Which toggle button renders depends on ShowDetails. Both buttons
                            // call ToggleDetails, so a click flips the flag and the next render
                            // swaps the icon, title and color.
                            if (!context.ShowDetails)
                            {
                                __builder3.OpenComponent<MudIconButton>(46);

                                __builder3.AddComponentParameter(47, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7.41 8.59 12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/>");

                                __builder3.AddComponentParameter(48, "Title", "Aufklappen");

                                __builder3.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleDetails(context)));

                                __builder3.AddComponentParameter(50, "Class", "pr0");

                                __builder3.CloseComponent();
                            }
                            else
                            {
                                __builder3.OpenComponent<MudIconButton>(51);

                                __builder3.AddComponentParameter(52, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7.41 15.41 12 10.83l4.59 4.58L18 14l-6-6-6 6z\"/>");

                                __builder3.AddComponentParameter(53, "Title", "Zuklappen");

                                __builder3.AddComponentParameter(54, "Color", Color.Success);

                                __builder3.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleDetails(context)));

                                __builder3.AddComponentParameter(56, "Class", "pr0");

                                __builder3.CloseComponent();
                            }

                            // The call button renders in every row, whether or not the row is
                            // expanded.
                            __builder3.OpenComponent<MudIconButton>(57);

                            __builder3.AddComponentParameter(58, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 11l5-5-5-5v3h-4v4h4v3zm2 4.5c-1.25 0-2.45-.2-3.57-.57-.35-.11-.74-.03-1.02.24l-2.2 2.2c-2.83-1.44-5.15-3.75-6.59-6.59l2.2-2.21c.28-.26.36-.65.25-1C8.7 6.45 8.5 5.25 8.5 4c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1 0 9.39 7.61 17 17 17 .55 0 1-.45 1-1v-3.5c0-.55-.45-1-1-1z\"/>");

                            // The color follows the row's current ContactStatus. For example,
                            // choosing "Nicht erreicht" (1) in the details card turns this button
                            // to Warning on the next render.
                            __builder3.AddComponentParameter(59, "Color", GetStatusColor(context.ContactStatus));

                            __builder3.AddComponentParameter(60, "aria-label", "Anrufen");

                            // Call also expands the row, so the details card is open whether or
                            // not a number can be dialed.
                            __builder3.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Call(context)));

                            __builder3.AddComponentParameter(62, "Class", "pl0");

                            __builder3.CloseComponent();
                        }
                        ));

                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(63, "\r\n            ");
                        __builder2.OpenComponent<MudTd>(64);

                        __builder2.AddComponentParameter(65, "DataLabel", "Vorname");

                        __builder2.AddAttribute(66, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            __builder3.AddContent(67, context.Contract.FirstName);
                        }
                        ));

                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(68, "\r\n            ");
                        __builder2.OpenComponent<MudTd>(69);

                        __builder2.AddComponentParameter(70, "DataLabel", "Nachname");

                        __builder2.AddAttribute(71, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            __builder3.AddContent(72, context.Contract.LastName);
                        }
                        ));

                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(73, "\r\n            ");
                        __builder2.OpenComponent<MudTd>(74);

                        __builder2.AddComponentParameter(75, "DataLabel", "VVL");

                        __builder2.AddAttribute(76, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            // Formats the extension date as two-digit day, two-digit month and
                            // four-digit year separated by dots. A missing date renders nothing,
                            // although OnInitializedAsync already drops rows without one.
                            __builder3.AddContent(77, context.Contract.ExtensionDate.HasValue ? context.Contract.ExtensionDate.Value.ToString("dd.MM.yyyy") : null);
                        }
                        ));

                        __builder2.CloseComponent();
                    }
                    ), 78, (RenderFragment<ContractRow>)((context) => (__builder2) => {
                        // The child row renders only for expanded rows; its single cell spans all
                        // four columns through colspan 4.
                        if (context.ShowDetails)
                        {

                            __builder2.OpenComponent<MudTr>(79);

                            __builder2.AddAttribute(80, "ChildContent", (RenderFragment)((__builder3) =>
                            {
                                __builder3.OpenElement(81, "td");
                                __builder3.AddAttribute(82, "colspan", "4");

                                __builder3.OpenComponent<MudCard>(83);

                                __builder3.AddComponentParameter(84, "Elevation", 0);

                                __builder3.AddAttribute(85, "ChildContent", (RenderFragment)((__builder4) =>
                                {
                                    __builder4.OpenComponent<MudCardHeader>(86);

                                    __builder4.AddAttribute(87, "CardHeaderContent", (RenderFragment)((__builder5) =>
                                    {
                                        // A single-selection toggle group bound to
                                        // context.ContactStatus. Its callback writes the picked
                                        // value back into the row object, so the choice survives
                                        // re-renders, paging and filtering as long as that row
                                        // lives.
                                        __builder5.OpenComponent<MudToggleGroup<int>>(88);

                                        __builder5.AddComponentParameter(89, "SelectionMode", SelectionMode.SingleSelection);

                                        __builder5.AddComponentParameter(90, "Color", Color.Primary);

                                        __builder5.AddComponentParameter(91, "CheckMark", true);

                                        __builder5.AddComponentParameter(92, "FixedContent", true);

                                        __builder5.AddComponentParameter(93, "Class", "ContractContactGroup");

                                        // The group reads the row's current value, so an unchanged
                                        // row opens with item 0 selected.
                                        __builder5.AddComponentParameter(94, "Value", context.ContactStatus);

                                        __builder5.AddComponentParameter(95, "ValueChanged", EventCallback.Factory.Create<int>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => context.ContactStatus = __value, context.ContactStatus)));

                                        __builder5.AddAttribute(96, "ChildContent", (RenderFragment)((__builder6) =>
                                        {

                                            // The items carry the values 0, 1 and 2, each with the
                                            // matching CSS class from the style block. These line
                                            // up with GetStatusColor's cases for 0, 1 and
                                            // everything else.
                                            __Blazor.SelreTia.Mobile.Pages.Contracts.TypeInference.CreateMudToggleItem_2(__builder6, 97, 98, 0, 99, "Ausstehend", 100, "ContractContactGroup0");

                                            __builder6.AddMarkupContent(101, "\r\n                                        ");

                                            __Blazor.SelreTia.Mobile.Pages.Contracts.TypeInference.CreateMudToggleItem_3(__builder6, 102, 103, 1, 104, "Nicht erreicht", 105, "ContractContactGroup1");

                                            __builder6.AddMarkupContent(106, "\r\n                                        ");

                                            __Blazor.SelreTia.Mobile.Pages.Contracts.TypeInference.CreateMudToggleItem_4(__builder6, 107, 108, 2, 109, "Kontaktiert", 110, "ContractContactGroup2");

                                        }
                                        ));

                                        __builder5.CloseComponent();
                                    }
                                    ));

                                    __builder4.CloseComponent();
                                    __builder4.AddMarkupContent(111, "\r\n                            ");
                                    __builder4.OpenComponent<MudCardContent>(112);

                                    __builder4.AddComponentParameter(113, "Class", "pa-0");

                                    __builder4.AddAttribute(114, "ChildContent", (RenderFragment)((__builder5) =>
                                    {
                                        __builder5.OpenComponent<MudList<string>>(115);

                                        __builder5.AddAttribute(116, "ChildContent", (RenderFragment)((__builder6) =>
                                        {

                                            // Shows the same MobilNumberOrImei value that Call
                                            // normalizes and dials.
                                            __Blazor.SelreTia.Mobile.Pages.Contracts.TypeInference.CreateMudListItem_5(__builder6, 117, string.Empty, 118, "Nummer", 119, "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 1h-8C6.12 1 5 2.12 5 3.5v17C5 21.88 6.12 23 7.5 23h8c1.38 0 2.5-1.12 2.5-2.5v-17C18 2.12 16.88 1 15.5 1zm-4 21c-.83 0-1.5-.67-1.5-1.5s.67-1.5 1.5-1.5 1.5.67 1.5 1.5-.67 1.5-1.5 1.5zm4.5-4H7V4h9v14z\"/>", 120, context.Contract.MobilNumberOrImei, 121, Color.Info);

                                            __builder6.AddMarkupContent(122, "\r\n                                    ");

                                            __Blazor.SelreTia.Mobile.Pages.Contracts.TypeInference.CreateMudListItem_6(__builder6, 123, string.Empty, 124, "Tarif", 125, "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M20.41,8.41l-4.83-4.83C15.21,3.21,14.7,3,14.17,3H5C3.9,3,3,3.9,3,5v14c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2V9.83 C21,9.3,20.79,8.79,20.41,8.41z M7,7h7v2H7V7z M17,17H7v-2h10V17z M17,13H7v-2h10V13z\"/></g>", 126, context.Contract.Tariff);

                                            __builder6.AddMarkupContent(127, "\r\n                                    ");

                                            // The start and end dates use the same day.month.year
                                            // format as the extension date; a null date passes
                                            // null to the list item.
                                            __Blazor.SelreTia.Mobile.Pages.Contracts.TypeInference.CreateMudListItem_7(__builder6, 128, string.Empty, 129, "Start", 130, "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M14.59,7.41L18.17,11H6v2h12.17l-3.59,3.59L16,18l6-6l-6-6L14.59,7.41z M2,6v12h2V6H2z\"/>", 131, true, 132, context.Contract.StartDate.HasValue ? context.Contract.StartDate.Value.ToString("dd.MM.yyyy") : null);

                                            __builder6.AddMarkupContent(133, "\r\n                                    ");

                                            __Blazor.SelreTia.Mobile.Pages.Contracts.TypeInference.CreateMudListItem_8(__builder6, 134, string.Empty, 135, "Ende", 136, "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>", 137, true, 138, context.Contract.EndDate.HasValue ? context.Contract.EndDate.Value.ToString("dd.MM.yyyy") : null);

                                            __builder6.AddMarkupContent(139, "\r\n                                    ");

                                            // Repeats the extension date inside the card with the
                                            // same formatting as the table column.
                                            __Blazor.SelreTia.Mobile.Pages.Contracts.TypeInference.CreateMudListItem_9(__builder6, 140, string.Empty, 141, "VVL", 142, "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 3h-1V1h-2v2H7V1H5v2H4c-1.1 0-2 .9-2 2v16c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 18H4V8h16v13z\"/>", 143, context.Contract.ExtensionDate.HasValue ? context.Contract.ExtensionDate.Value.ToString("dd.MM.yyyy") : null);
                                        }
                                        ));

                                        __builder5.CloseComponent();
                                    }
                                    ));

                                    __builder4.CloseComponent();
                                }
                                ));

                                __builder3.CloseComponent();
                                __builder3.CloseElement();
                            }
                            ));

                            __builder2.CloseComponent();
                        }
                    }
                    ), 144, (RenderFragment)((__builder2) => {
                        // The pager at the bottom pages through the rows that remain after
                        // filtering.
                        __builder2.OpenComponent<MudTablePager>(145);
                        __builder2.CloseComponent();
                    }
                    ));
                }

            }
        }

        /// <summary>
        /// The token check comes before loading, so GetAllContractsAsync never runs for a missing
        /// or rejected token.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            string token;
            try
            {
                // JS interop throws InvalidOperationException when it is not available yet, as
                // during prerendering. Returning then leaves _rows null and the spinner visible.
                token = await JSRuntime.InvokeAsync<string>("localStorage.getItem", "jwtToken");
            }
            catch (InvalidOperationException)
            {
                return;
            }

            // A null or empty token short-circuits, so ValidateJwtToken is only called with a
            // non-empty string.
            if (string.IsNullOrEmpty(token) || !AuthService.ValidateJwtToken(token))
            {
                // replace: true replaces the current history entry, so the browser's back button
                // does not return to this page.
                NavManager.NavigateTo("/unauthorized", forceLoad: false, replace: true);
                return;
            }

            // The configured value from KeyValueHelper.Instance.ContractExtensionMonthTime is
            // passed straight to the service, which decides how it limits the result.
            var contracts = await ContractService.GetAllContractsAsync(KeyValueHelper.Instance.ContractExtensionMonthTime);

            // Drops contracts without an extension date and sorts the rest ascending so the
            // nearest date comes first. OrderBy is stable, so equal dates keep the service's
            // order. Each remaining contract is wrapped in a new ContractRow with default UI
            // state.
            _rows = contracts
                .Where(c => c.ExtensionDate != null)
                .OrderBy(c => c.ExtensionDate)
                .Select(c => new ContractRow { Contract = c })
                .ToList();
        }

        /// <summary>
        /// Returns true for empty or whitespace search text. Otherwise it matches
        /// case-insensitively against the first name, then the last name, then number, tariff and
        /// note joined with spaces. Because they are joined, a search can span a gap: number "0151"
        /// and tariff "Basic" make "0151 Basic …", so "1 ba" matches. The search text itself is not
        /// trimmed.
        /// </summary>
        private bool FilterFunc(ContractRow row)
        {
            if (string.IsNullOrWhiteSpace(_searchString))
                return true;

            var c = row.Contract;
            if (c.FirstName.Contains(_searchString, StringComparison.OrdinalIgnoreCase))
                return true;
            if (c.LastName.Contains(_searchString, StringComparison.OrdinalIgnoreCase))
                return true;
            if ($"{c.MobilNumberOrImei} {c.Tariff} {c.Note}".Contains(_searchString, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Only flips the flag. The re-render that shows or hides the details row follows from the
        /// event callback that invoked this method.
        /// </summary>
        private void ToggleDetails(ContractRow row)
        {
            row.ShowDetails = !row.ShowDetails;
        }

        /// <summary>
        /// Expands the details before anything else. A blank or whitespace number therefore only
        /// expands the row and navigates nowhere.
        /// </summary>
        private void Call(ContractRow row)
        {
            row.ShowDetails = true;
            var phoneNumber = row.Contract.MobilNumberOrImei;
            if (!string.IsNullOrWhiteSpace(phoneNumber))
            {
                // forceLoad: true sends the tel: link to the browser instead of the app's router,
                // which would not handle that scheme.
                NavManager.NavigateTo($"tel:{NormalizePhoneNumberForTelUri(phoneNumber)}", forceLoad: true);
            }
        }

        /// <summary>
        /// Keeps only digits and restores a plus sign if the trimmed input starts with one. For
        /// example, " +49 (151) 123-45" becomes "+4915112345" and "0151/123 45" becomes
        /// "015112345". A plus anywhere else is dropped.
        /// </summary>
        private static string NormalizePhoneNumberForTelUri(string number)
        {
            var digitsOnly = new string(number.Where(char.IsDigit).ToArray());
            var hasLeadingPlus = number.TrimStart().StartsWith('+');

            return hasLeadingPlus ? $"+{digitsOnly}" : digitsOnly;
        }

        /// <summary>
        /// Maps 0 to Error and 1 to Warning. Every other value, including 2 and any negative
        /// number, maps to Success.
        /// </summary>
        private static Color GetStatusColor(int status)
        {
            return status switch
            {
                0 => Color.Error,
                1 => Color.Warning,
                _ => Color.Success
            };
        }
    }
