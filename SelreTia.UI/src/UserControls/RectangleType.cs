/*
 * Two kinds of marked rectangle: OCR entity or ignored section.
 */
using System.Windows;
using System.Windows.Controls;    
using SelreTia.Common.Services;

namespace SelreTia.UI.UserControls;

public enum RectangleType
{
    OcrEntity = 0,
    IgnoreSection = 1
}
