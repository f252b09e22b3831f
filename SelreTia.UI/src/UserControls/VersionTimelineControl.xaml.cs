/*
 * Shows a fixed release history. The control is its own DataContext and exposes Versions, a
 * collection built in a property initializer, for the XAML to display. Entries are written newest
 * first by VersionDate, with equal dates next to each other, so they appear in that order unless
 * the XAML sorts them. Some entries set no VersionNumber and keep the default of VersionHistory.
 * Nothing in this class loads or changes the list at run time.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using SelreTia.Common.Models;

namespace SelreTia.UI.UserControls
{
    /// <summary>
    /// Interaction logic for VersionTimelineControl.xaml
    /// </summary>
    public partial class VersionTimelineControl : UserControl
    {
        /// <summary>
        /// The Versions initializer runs before this body, so the collection is already filled when
        /// the XAML is built.
        /// </summary>
        public VersionTimelineControl()
        {
            // InitializeComponent builds the XAML tree first, and its bindings resolve once
            // DataContext is set on the next line.
            InitializeComponent();
            // Binding to the control itself lets the XAML refer to Versions directly. A
            // DataContext set on this control from outside would replace it, and those bindings
            // would then look for Versions on the new object.
            this.DataContext = this;
        }

        /// <summary>
        /// Adding or removing items updates the view through ObservableCollection. Assigning a new
        /// collection does not, because the property is a plain auto-property and raises no change
        /// notification.
        /// </summary>
        public ObservableCollection<VersionHistory> Versions { get; set; } = new ObservableCollection<VersionHistory>
        {
            new VersionHistory
            {
                // Each entry holds a version label, a headline, a German description and a date.
                // Entries without a label leave VersionNumber unset. A new release goes at the top
                // to keep the newest-first order.
                VersionNumber = "v1.7.4",
                Headline = "Kundennamen & Layout-Korrekturen",
                Description = "Kundennamen (Vor-/Nachname) werden jetzt in der Provisions-Detailansicht korrekt angezeigt. Analyse-Charts nutzen die volle verfügbare Fensterhöhe. Tooltips für die Optionsgruppen Onlineschutz und O2TV in Vertragsdetails und Notiz-Dialog hinzugefügt. LLM-Prompt für das Feld 'durchgeführt von' präzisiert.",
                VersionDate = new System.DateTime(2026, 4, 7)
            },
            new VersionHistory
            {                
                Headline = "Optionen in Provisions-Charts",
                Description = "Onlineschutz und O2TV aus den Vertragsoptionen werden jetzt in den Provisions-Charts berücksichtigt. Tooltips für die Optionsgruppen Onlineschutz und O2TV in Vertragsdetails und Notiz-Dialog hinzugefügt. LLM-Prompt für das Feld 'durchgeführt von' präzisiert.",
                VersionDate = new System.DateTime(2026, 4, 4)
            },
            new VersionHistory
            {
                VersionNumber = "v1.7.3",
                Headline = "Provisionsklasse in Vertragsdetails",
                Description = "Die Provisionsklasse wird beim Öffnen der Vertragsdetails nun korrekt vorbelegt. Zuvor wurde der gespeicherte Wert durch ein Timing-Problem im WPF-Binding zurückgesetzt.",
                VersionDate = new System.DateTime(2026, 4, 4)
            },
new VersionHistory
            {
                VersionNumber = "v1.7.2",
                Headline = "PDF-Vorschau in Vertragsdetails",
                Description = "Import-PDF kann direkt aus den Vertragsdetails geöffnet werden. Klickbereich des PDF-Icons in der Vertragsliste verbessert.",
                VersionDate = new System.DateTime(2026, 3, 4)
            },
     
            new VersionHistory
            {
                VersionNumber = "v1.7.1",
                Headline = "Versicherung & Provisionsklassen",
                Description = "Provisionsklassen werden nach Vertragstyp gefiltert (VVL → VVL1-7, Versicherung → HV20/HV50). Verkäufer ist jetzt Pflichtfeld, Tarif kein Pflichtfeld mehr. Kundendetails können direkt aus der Kundenliste angezeigt werden.",
                VersionDate = new System.DateTime(2026, 3, 3)
            },
            new VersionHistory
            {
                VersionNumber = "v1.7.x",
                Headline = "Bonusziele & Targets",
                Description = "Zieldefinitionen pro Vertragsart und Zeitraum mit Soll/Ist-Auswertung als Pie-Charts.",
                VersionDate = new System.DateTime(2026, 3, 3)
            },
            new VersionHistory
            {               
                Headline = "Manuelle Update",
                Description = "Update kann nun manuell gestartet/überprüft werden",
                VersionDate = new System.DateTime(2026, 2, 4)
            },
            new VersionHistory
            {                
                Headline = "Neue Vertragsarten hinzugefügt",
                Description = "Neue Vertragsart Hardware, Versicherung, Onlineschutz und O2TV hinzugefügt.",
                VersionDate = new System.DateTime(2026, 1, 21)
            },
            new VersionHistory
            {
                Headline = "Verbesserungen bei der Vertragseingabe",
                Description = "Beim Vertragsimport wird die Auswahl des Bearbeiters nun automatisch mit den verfügbaren Verkäufern befüllt. Zusätzlich wurde die Eingabevalidierung für Benutzerfelder optimiert.",
                VersionDate = new System.DateTime(2025, 12, 5)
            },           
            new VersionHistory
            {
                Headline = "Rufnummern Validierung",
                Description = "SMS-Versand für Bestätigungscodes in Benutzerdetails integriert.",
                VersionDate = new System.DateTime(2025, 12, 5)
            },   
            new VersionHistory
            {
                VersionNumber = "v1.6.x",
                Headline = "SMS-Versand und PDF-Import",
                Description = "Der SMS-Versand wurde integriert und der PDF-Import verbessert. Migration auf .NET 10.",
                VersionDate = new System.DateTime(2025, 11, 30)
            },
        new VersionHistory
            {
                VersionNumber = "v1.5.x",
                Headline = "Neue Vertrags-Felder",
                Description = "Endgerät, Artikelnummer und Verkäufer Felder zu Vertragsdetails hinzugefügt",
                VersionDate = new System.DateTime(2025, 8, 9)
            },
            new VersionHistory
            {              
                Headline = "PDF-Speicherfehler behoben",
                Description = "Ein Problem beim Erzeugen der Kündigungs-PDF wurde behoben, das auftrat, wenn die Datei noch geöffnet oder durch das System blockiert war.",
                VersionDate = new System.DateTime(2025, 8, 8)
            },
            new VersionHistory
            {
                VersionNumber = "v1.4.x",
                Headline = "MyHandy PDF",
                Description = "Sind in der Vertragsliste nur MyHandy-Verträge ausgewählt, so wird eine spezielle MyHandy-PDF-Auswertung generiert.",
                VersionDate = new System.DateTime(2025, 7, 9)
            },
            new VersionHistory
            {                
                Headline = "Versionsverlauf",
                Description = "SelreTia Versionsverlauf in Konfiguration hinzugefügt",
                VersionDate = new System.DateTime(2025, 7, 9)
            },
            new VersionHistory
            {
                VersionNumber = "v1.3.x",
                Headline = "Telefonie-Historie",
                Description = "Über den neuen Menüpunkt 'Historie' kann nun eine Telefonie-Liste angezeigt werden",
                VersionDate = new System.DateTime(2025, 4, 11)
            },
            new VersionHistory
            {
                VersionNumber = "v1.2.x",
                Headline = "Fritz!Box Anbindung",
                Description = "Ein- und ausgehende Anrufe können nun mit Kundeninformationen in SelreTia angezeigt werden",
                VersionDate = new System.DateTime(2025, 3, 28)
            }
        };
    }
}
