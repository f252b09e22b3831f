/*
 * Parses hOCR markup and collects every word span inside an ocr_line span as an OcrDataEntity, in
 * document order. MergeOcrDataEntities then joins neighbouring words with close top edges into
 * phrases.
 */
using HtmlAgilityPack;

namespace SelreTia.UI.Models.OCR;

public class PaperDoc
{
    
    List<OcrDataEntity> ocrDataEntities = [];
    string _htmlText = "";
    HtmlDocument _htmlDoc = new HtmlDocument();
    
    public PaperDoc(string html)
    {
        _htmlText = html;
        
        _htmlDoc.LoadHtml(html);
        ImportEntities();
    }

    /// <summary>
    /// Compares consecutive words in stored order. The allowed gap comes from the running entity's
    /// width per letter: 100 wide with five letters gives 20, rounded up to a multiple of 10, then
    /// scaled by minXDistance percent, so the default 10 allows 2 units. The running entity is a
    /// struct copy, so stored words stay unchanged, and a merge keeps its Y1, Y2 and confidence.
    /// </summary>
    public List<OcrDataEntity> MergeOcrDataEntities(int minXDistance = 10, int maxYDistance = 3)
    {
        var mergedList = new List<OcrDataEntity>();

        if (ocrDataEntities == null || ocrDataEntities.Count == 0)
            return mergedList;

        var currentEntity = ocrDataEntities[0];

        for (int i = 1; i < ocrDataEntities.Count; i++)
        {
            var nextEntity = ocrDataEntities[i];

            // x distance exactly depends on text size 
            var maxGap = (double)(currentEntity.X2 - currentEntity.X1) / currentEntity.Text.Length;
            
            maxGap = Math.Ceiling(maxGap / 10) * 10;
            
            maxGap *= minXDistance / 100.0;
            
            if (nextEntity.X1 - currentEntity.X2 <= maxGap && 
                Math.Abs(nextEntity.Y1 - currentEntity.Y1) <= maxYDistance &&
                nextEntity.X1 >= currentEntity.X2)
            {
                currentEntity.Text = $"{currentEntity.Text} {nextEntity.Text}";
                currentEntity.X2 = nextEntity.X2;
            }
            else
            {
                mergedList.Add(currentEntity);
                currentEntity = nextEntity;
            }
        }

        mergedList.Add(currentEntity);
        return mergedList;
    }
    
    void ImportEntities()
    {
        var allLines = _htmlDoc.DocumentNode.SelectNodes("//span[@class='ocr_line']");
        if (allLines == null && _htmlDoc.Text != null)
            return;
        if (allLines != null)
            foreach (var node in allLines)
            {
                var words = node.SelectNodes(".//span[@class='ocrx_word']");
                if (words != null)
                {
                    List<string> lineWords = [];
                    foreach (var word in words)
                    {
                        // A word whose title lacks the bbox and x_wconf pattern makes Parse throw,
                        // which escapes the constructor.
                        OcrDataEntity entity = OcrDataEntity.Parse(word.GetAttributeValue("title", string.Empty), word.InnerText.Trim().Replace("&amp;", "&"));
                        ocrDataEntities.Add(entity);
                        lineWords.Add(word.InnerText.Trim());
                    }
                }
            }
    }
}
