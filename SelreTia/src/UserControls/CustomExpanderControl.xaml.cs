/*
 * A header button toggles a collapsible section: each click flips IsExpanded, but only while
 * IsExpandable is true, and IsExpandable defaults to false. A change of IsExpanded, whether from a
 * click or from a binding, goes through OnIsExpandedChanged to UpdateExpandState. That method
 * rotates the arrow and shows or collapses the content border.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SelreTia.UserControls;

public partial class CustomExpanderControl : UserControl
{
    #region DEPENDENCY PROPERTIES

    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register("Header", typeof(object), typeof(CustomExpanderControl),
            new PropertyMetadata(null));
    public object Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }



    public static readonly DependencyProperty ContentProperty =
        DependencyProperty.Register("Content", typeof(object), typeof(CustomExpanderControl),
            new PropertyMetadata(null));
    public object Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }


    public static readonly DependencyProperty IsExpandedProperty =
        DependencyProperty.Register("IsExpanded", typeof(bool), typeof(CustomExpanderControl),
            new PropertyMetadata(false, OnIsExpandedChanged));
    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }



    public static readonly DependencyProperty IsExpandableProperty =
        DependencyProperty.Register("IsExpandable", typeof(bool), typeof(CustomExpanderControl),
            new PropertyMetadata(false));
    public bool IsExpandable
    {
        get => (bool)GetValue(IsExpandableProperty);
        set => SetValue(IsExpandableProperty, value);
    }

    #endregion
    #region CONSTUCTOR

    public CustomExpanderControl()
    {
        InitializeComponent();
    }

    #endregion
    #region EVENT HANDLES

    private void HeaderButton_Click(object sender, RoutedEventArgs e)
    {
        if (IsExpandable)
        {
            IsExpanded = !IsExpanded;
        }
    }

    private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CustomExpanderControl)d;
        control.UpdateExpandState();
    }

    #endregion
    #region PRIVATE METHODS

    private void UpdateExpandState()
    {
        // No From is set, so the rotation starts at the arrow's current angle; toggling
        // mid-animation turns back smoothly, for example from 90 to 0.
        DoubleAnimation rotateAnimation = new()
        {
            To = IsExpanded ? 180 : 0,
            Duration = TimeSpan.FromMilliseconds(200)
        };
        ArrowRotation.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, rotateAnimation);

        // Visibility switches at once, while the arrow is still turning.
        ContentBorder.Visibility = IsExpanded ? Visibility.Visible : Visibility.Collapsed;
    }

    #endregion
}
