/*
 * Holds one OCR word with its box corners, confidence and text, built from an hOCR title
 * attribute, and orders words by top edge, then left edge.
 */
using System.Text.RegularExpressions;

namespace SelreTia.UI.Models.OCR;

public struct OcrDataEntity : IComparable<OcrDataEntity>
{
    public int X1 { get; set; }
    
    public int Y1 { get; set; }
    
    public int X2 { get; set; }
    
    public int Y2 { get; set; }
    
    public int Confidence { get; set; }

    public string Text { get; set; }
    
    public OcrDataEntity Clone()
    {
        return new OcrDataEntity
        {
            X1 = this.X1,
            Y1 = this.Y1,
            X2 = this.X2,
            Y2 = this.Y2,
            Confidence = this.Confidence
        };
    }
    
    /// <summary>
    /// Reading order: top edge first, ties broken by left edge; words on one line only tie when
    /// their Y1 values match exactly.
    /// </summary>
    public int CompareTo(OcrDataEntity other)
    {
        int yComparison = this.Y1.CompareTo(other.Y1);
        if (yComparison == 0)
        {
            return this.X1.CompareTo(other.X1);
        }
        return yComparison;
    }

    /// <summary>
    /// Regex.Match finds the pattern anywhere in the title, so "bbox 10 20 110 40; x_wconf 95"
    /// gives box (10, 20)-(110, 40) with confidence 95; a title without it throws FormatException.
    /// </summary>
    public static OcrDataEntity Parse(string input, string text)
    {
        string pattern = @"bbox (\d+) (\d+) (\d+) (\d+); x_wconf (\d+)";
        Match match = Regex.Match(input, pattern);
        if (match.Success)
        {
            return new OcrDataEntity
            {
                Text = text,
                X1 = int.Parse(match.Groups[1].Value),
                Y1 = int.Parse(match.Groups[2].Value),
                X2 = int.Parse(match.Groups[3].Value),
                Y2 = int.Parse(match.Groups[4].Value),
                Confidence = int.Parse(match.Groups[5].Value)
            };
        }
        throw new FormatException("Der String konnte nicht geparst werden.");
    }

    public override string ToString()
    {
        return $"BBox: ({X1}, {Y1}), ({X2}, {Y2}), Con: {Confidence}, {Text}";
    }
}
