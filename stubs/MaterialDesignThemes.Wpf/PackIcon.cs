// Stand-in for MaterialDesignThemes.Wpf's PackIcon and {PackIcon} markup extension: draws the icon as a Segoe MDL2 Assets glyph.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MaterialDesignThemes.Wpf;

public enum PackIconKind
{
    AccountPlus,
    FilePdfBox,
    Pencil,
    PencilOutline,
    Reload,
    RemoveCircle,
    TextRecognition
}

public class PackIcon : Control
{
    /// <summary>
    /// Pencil and PencilOutline share one glyph here, whereas the library draws them as different
    /// icons; a Kind value missing from this table throws KeyNotFoundException when set.
    /// </summary>
    private static readonly Dictionary<PackIconKind, string> Glyphs = new()
    {
        [PackIconKind.AccountPlus] = "\uE8FA",
        [PackIconKind.FilePdfBox] = "\uEA90",
        [PackIconKind.Pencil] = "\uE70F",
        [PackIconKind.PencilOutline] = "\uE70F",
        [PackIconKind.Reload] = "\uE72C",
        [PackIconKind.RemoveCircle] = "\uE738",
        [PackIconKind.TextRecognition] = "\uE8A5"
    };

    public static readonly DependencyProperty KindProperty =
        DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(PackIconKind.AccountPlus, (d, e) => d.SetValue(GlyphPropertyKey, Glyphs[(PackIconKind)e.NewValue])));

    private static readonly DependencyPropertyKey GlyphPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(Glyph), typeof(string), typeof(PackIcon), new PropertyMetadata(Glyphs[PackIconKind.AccountPlus]));

    public static readonly DependencyProperty GlyphProperty = GlyphPropertyKey.DependencyProperty;

    static PackIcon()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
    }

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public string Glyph => (string)GetValue(GlyphProperty);
}

[MarkupExtensionReturnType(typeof(PackIcon))]
public class PackIconExtension : MarkupExtension
{
    public PackIconKind Kind { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider) => new PackIcon { Kind = Kind };
}
