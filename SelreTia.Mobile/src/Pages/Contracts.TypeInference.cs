// Helpers the Razor compiler generates for the generic MudBlazor components in Contracts (the
// compiled page output in Contracts.cs calls them); written in the compiler's form.
namespace __Blazor.SelreTia.Mobile.Pages.Contracts
{
    #line hidden
    /// <summary>
    /// Each method opens one generic MudBlazor component, sets its parameters and closes it, with
    /// the component's T taken from the types of the arguments passed in, so the calling render
    /// code never has to name the item type. The int arguments are render-tree sequence numbers:
    /// seq marks the component frame and each __seqN marks the parameter after it. The diff matches
    /// frames across renders by these numbers, so they must stay the same for the same markup
    /// position.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// T is inferred from Items, Filter, SelectedItem, SelectedItemChanged and the two
        /// RenderFragment&lt;T&gt; arguments together, so all of them must agree on one item type;
        /// a List&lt;X&gt; passed as Items makes T = X, and Filter must then be a Func&lt;X,
        /// bool&gt;.
        /// </summary>
        public static void CreateMudTable_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<T>? __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::MudBlazor.Breakpoint __arg2, int __seq3, global::System.Func<T, global::System.Boolean>? __arg3, int __seq4, T __arg4, int __seq5, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg5, int __seq6, global::Microsoft.AspNetCore.Components.RenderFragment? __arg6, int __seq7, global::Microsoft.AspNetCore.Components.RenderFragment? __arg7, int __seq8, global::Microsoft.AspNetCore.Components.RenderFragment<T>? __arg8, int __seq9, global::Microsoft.AspNetCore.Components.RenderFragment<T>? __arg9, int __seq10, global::Microsoft.AspNetCore.Components.RenderFragment? __arg10)
        {
        // The open frame must come first and every parameter must follow it directly, because the
        // builder only accepts component parameters right after the frame is opened and before any
        // child content or the close.
        __builder.OpenComponent<global::MudBlazor.MudTable<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudTable<T>.Items), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudTable<T>.Hover), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudTable<T>.Breakpoint), __arg2);
        __builder.AddComponentParameter(__seq3, nameof(global::MudBlazor.MudTable<T>.Filter), __arg3);
        // SelectedItem and SelectedItemChanged follow the X/XChanged pairing that Blazor's binding
        // uses: the callback reports a new selection, and the caller passes it back in as
        // SelectedItem on the next render.
        __builder.AddComponentParameter(__seq4, nameof(global::MudBlazor.MudTable<T>.SelectedItem), __arg4);
        __builder.AddComponentParameter(__seq5, nameof(global::MudBlazor.MudTable<T>.SelectedItemChanged), __arg5);
        __builder.AddComponentParameter(__seq6, nameof(global::MudBlazor.MudTable<T>.ToolBarContent), __arg6);
        __builder.AddComponentParameter(__seq7, nameof(global::MudBlazor.MudTable<T>.HeaderContent), __arg7);
        // RowTemplate and ChildRowContent receive the row's item, which is why they are
        // RenderFragment<T>, while the toolbar, header and pager fragments take no argument.
        __builder.AddComponentParameter(__seq8, nameof(global::MudBlazor.MudTable<T>.RowTemplate), __arg8);
        __builder.AddComponentParameter(__seq9, nameof(global::MudBlazor.MudTable<T>.ChildRowContent), __arg9);
        __builder.AddComponentParameter(__seq10, nameof(global::MudBlazor.MudTable<T>.PagerContent), __arg10);
        // Each helper closes the frame it opened, so the caller can keep adding sibling frames at
        // its own level afterwards.
        __builder.CloseComponent();
        }

        /// <summary>
        /// T comes from Value and ValueChanged, the bound value and its change callback; for a
        /// string field T is string, and typed input reaches the caller through ValueChanged.
        /// </summary>
        public static void CreateMudTextField_1<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String? __arg0, int __seq1, global::MudBlazor.Adornment __arg1, int __seq2, global::System.String? __arg2, int __seq3, global::MudBlazor.Size __arg3, int __seq4, global::System.String? __arg4, int __seq5, T __arg5, int __seq6, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg6)
        {
        __builder.OpenComponent<global::MudBlazor.MudTextField<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudTextField<T>.Label), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudTextField<T>.Adornment), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudTextField<T>.AdornmentIcon), __arg2);
        __builder.AddComponentParameter(__seq3, nameof(global::MudBlazor.MudTextField<T>.IconSize), __arg3);
        __builder.AddComponentParameter(__seq4, nameof(global::MudBlazor.MudTextField<T>.Class), __arg4);
        __builder.AddComponentParameter(__seq5, nameof(global::MudBlazor.MudTextField<T>.Value), __arg5);
        __builder.AddComponentParameter(__seq6, nameof(global::MudBlazor.MudTextField<T>.ValueChanged), __arg6);
        __builder.CloseComponent();
        }

        /// <summary>
        /// Value is the only argument of type T, so it alone fixes T; Text is the shown label and
        /// Class carries CSS classes.
        /// </summary>
        public static void CreateMudToggleItem_2<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.String? __arg1, int __seq2, global::System.String? __arg2)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudToggleItem<T>.Class), __arg2);
        __builder.CloseComponent();
        }

        /// <summary>
        /// Same body as CreateMudToggleItem_2; T is inferred separately at this method's own call.
        /// </summary>
        public static void CreateMudToggleItem_3<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.String? __arg1, int __seq2, global::System.String? __arg2)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudToggleItem<T>.Class), __arg2);
        __builder.CloseComponent();
        }

        /// <summary>
        /// Same body as CreateMudToggleItem_2 and CreateMudToggleItem_3.
        /// </summary>
        public static void CreateMudToggleItem_4<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.String? __arg1, int __seq2, global::System.String? __arg2)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudToggleItem<T>.Class), __arg2);
        __builder.CloseComponent();
        }

        /// <summary>
        /// __syntheticArg0 is never added as a parameter. It exists only so the caller can pass a
        /// value of the item type and let C# infer T, because no other argument here mentions T.
        /// </summary>
        public static void CreateMudListItem_5<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, T __syntheticArg0, int __seq0, global::System.String? __arg0, int __seq1, global::System.String? __arg1, int __seq2, global::System.String? __arg2, int __seq3, global::MudBlazor.Color __arg3)
        {
        __builder.OpenComponent<global::MudBlazor.MudListItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudListItem<T>.Text), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudListItem<T>.Icon), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudListItem<T>.SecondaryText), __arg2);
        // IconColor is set only in this variant; the other list-item helpers leave it at the
        // component's default.
        __builder.AddComponentParameter(__seq3, nameof(global::MudBlazor.MudListItem<T>.IconColor), __arg3);
        __builder.CloseComponent();
        }

        /// <summary>
        /// Like CreateMudListItem_5 without IconColor.
        /// </summary>
        public static void CreateMudListItem_6<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, T __syntheticArg0, int __seq0, global::System.String? __arg0, int __seq1, global::System.String? __arg1, int __seq2, global::System.String? __arg2)
        {
        __builder.OpenComponent<global::MudBlazor.MudListItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudListItem<T>.Text), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudListItem<T>.Icon), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudListItem<T>.SecondaryText), __arg2);
        __builder.CloseComponent();
        }

        /// <summary>
        /// Dense is set only by this variant and CreateMudListItem_8; it is passed as a nullable
        /// bool.
        /// </summary>
        public static void CreateMudListItem_7<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, T __syntheticArg0, int __seq0, global::System.String? __arg0, int __seq1, global::System.String? __arg1, int __seq2, global::System.Boolean? __arg2, int __seq3, global::System.String? __arg3)
        {
        __builder.OpenComponent<global::MudBlazor.MudListItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudListItem<T>.Text), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudListItem<T>.Icon), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudListItem<T>.Dense), __arg2);
        __builder.AddComponentParameter(__seq3, nameof(global::MudBlazor.MudListItem<T>.SecondaryText), __arg3);
        __builder.CloseComponent();
        }

        /// <summary>
        /// Same parameters as CreateMudListItem_7.
        /// </summary>
        public static void CreateMudListItem_8<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, T __syntheticArg0, int __seq0, global::System.String? __arg0, int __seq1, global::System.String? __arg1, int __seq2, global::System.Boolean? __arg2, int __seq3, global::System.String? __arg3)
        {
        __builder.OpenComponent<global::MudBlazor.MudListItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudListItem<T>.Text), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudListItem<T>.Icon), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudListItem<T>.Dense), __arg2);
        __builder.AddComponentParameter(__seq3, nameof(global::MudBlazor.MudListItem<T>.SecondaryText), __arg3);
        __builder.CloseComponent();
        }

        /// <summary>
        /// Same parameters as CreateMudListItem_6.
        /// </summary>
        public static void CreateMudListItem_9<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, T __syntheticArg0, int __seq0, global::System.String? __arg0, int __seq1, global::System.String? __arg1, int __seq2, global::System.String? __arg2)
        {
        __builder.OpenComponent<global::MudBlazor.MudListItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudListItem<T>.Text), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudListItem<T>.Icon), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudListItem<T>.SecondaryText), __arg2);
        __builder.CloseComponent();
        }
    }
}
