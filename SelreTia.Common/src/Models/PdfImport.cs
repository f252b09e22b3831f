/*
 * Imported PDF record holding the file name, two dates and OCR text in plain and JSON form. It
 * implements INotifyPropertyChanged itself rather than deriving from BaseEntity. Each setter
 * compares the new value with the stored one and raises PropertyChanged only on a real change,
 * with CallerMemberName supplying the property name. UniqueIdentifier gets a new Guid per instance
 * and raises no notification.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace SelreTia.Common.Models;

public class PdfImport : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// When no argument is passed, [CallerMemberName] fills propertyName with the name of the
    /// calling property. The null-conditional Invoke does nothing when no handler is attached.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    private string _pdfName = "";
    public string PdfName
    {
        get => _pdfName;
        set
        {
            // String != compares by value, so assigning identical text raises nothing, but
            // switching between empty and null does raise an event.
            if (_pdfName != value)
            {
                _pdfName = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// DateTime is a value type, so an unset date reads as DateTime.MinValue.
    /// </summary>
    private DateTime _pdfDate;
    public DateTime PdfDate
    {
        get => _pdfDate;
        set
        {
            if (_pdfDate != value)
            {
                _pdfDate = value;
                OnPropertyChanged();
            }
        }
    }

    private DateTime _importedAt;
    public DateTime ImportedAt
    {
        get => _importedAt;
        set
        {
            if (_importedAt != value)
            {
                _importedAt = value;
                OnPropertyChanged();
            }
        }
    }
    
    private string _ocrText = "";
    public string OcrText
    {
        get => _ocrText;
        set
        {
            if (_ocrText != value)
            {
                _ocrText = value;
                OnPropertyChanged();
            }
        }
    }
    
    /// <summary>
    /// Unlike OcrText, this field starts as null rather than as an empty string.
    /// </summary>
    private string _ocrTextJson;
    public string OcrTextJson
    {
        get => _ocrTextJson;
        set
        {
            if (_ocrTextJson != value)
            {
                _ocrTextJson = value;
                OnPropertyChanged();
            }
        }
    }
    
    /// <summary>
    /// A new Guid is generated on construction, and a caller or deserializer that sets the property
    /// replaces it.
    /// </summary>
    public Guid UniqueIdentifier { get; set; } = Guid.NewGuid();
}
