// Stand-in for MaterialDesignThemes.Wpf's DialogHost: shows one dialog over its content and hands back the close parameter.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace MaterialDesignThemes.Wpf;

public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

/// <summary>
/// Carries only the close parameter: unlike the library's closing arguments, it has no Cancel or
/// Session, so a handler passed to Show cannot keep the dialog open.
/// </summary>
public class DialogClosingEventArgs(object? parameter) : EventArgs
{
    public object? Parameter { get; } = parameter;
}

/// <summary>
/// Overlays its content with <see cref="DialogContent"/> while a dialog is open. Show and Close find the
/// loaded host by its Identifier; CloseDialogCommand closes the host it is routed to.
/// </summary>
public class DialogHost : ContentControl
{
    private static readonly List<DialogHost> LoadedHosts = [];

    public static readonly DependencyProperty IdentifierProperty =
        DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost));

    public static readonly DependencyProperty DialogContentProperty =
        DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost));

    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost));

    public static RoutedCommand CloseDialogCommand { get; } = new(nameof(CloseDialogCommand), typeof(DialogHost));

    private TaskCompletionSource<object?>? _result;
    private DialogClosingEventHandler? _closingHandler;

    static DialogHost()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
    }

    public DialogHost()
    {
        CommandBindings.Add(new CommandBinding(CloseDialogCommand, (_, e) => CloseDialog(e.Parameter)));
        Loaded += (_, _) => LoadedHosts.Add(this);
        Unloaded += (_, _) => LoadedHosts.Remove(this);
    }

    public object? Identifier
    {
        get => GetValue(IdentifierProperty);
        set => SetValue(IdentifierProperty, value);
    }

    public object? DialogContent
    {
        get => GetValue(DialogContentProperty);
        set => SetValue(DialogContentProperty, value);
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public static Task<object?> Show(object content, object identifier) => Show(content, identifier, null);

    /// <summary>Completes with the close parameter once the dialog is closed.</summary>
    public static async Task<object?> Show(object content, object identifier, DialogClosingEventHandler? closingEventHandler)
    {
        var host = Find(identifier);
        if (host.IsOpen)
            throw new InvalidOperationException("Der DialogHost zeigt bereits einen Dialog.");

        host._result = new TaskCompletionSource<object?>();
        host._closingHandler = closingEventHandler;
        host.DialogContent = content;
        host.IsOpen = true;
        // Focus goes into the dialog, so CloseDialogCommand executed without a target is routed from there to the host.
        if (content is UIElement element)
            _ = host.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                () => element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First)));
        return await host._result.Task;
    }

    public static void Close(object identifier, object? parameter = null) => Find(identifier).CloseDialog(parameter);

    /// <summary>
    /// Takes the first loaded host whose Identifier matches, whereas the library throws
    /// InvalidOperationException when more than one loaded host matches the identifier.
    /// </summary>
    private static DialogHost Find(object identifier) =>
        LoadedHosts.FirstOrDefault(h => Equals(h.Identifier, identifier))
        ?? throw new InvalidOperationException($"Kein geladener DialogHost mit dem Identifier '{identifier}'.");

    private void CloseDialog(object? parameter)
    {
        if (!IsOpen)
            return;

        _closingHandler?.Invoke(this, new DialogClosingEventArgs(parameter));
        IsOpen = false;
        DialogContent = null;
        var result = _result;
        _result = null;
        _closingHandler = null;
        result?.SetResult(parameter);
    }
}
