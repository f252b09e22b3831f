namespace SelreTia.Common.LLM.Local;

/// <summary>
/// Fortschritt eines Modell-Downloads: Bytes aller Dateien bisher, Bytes insgesamt und die Datei,
/// die gerade geladen oder geprüft wird.
/// </summary>
public sealed record ModelDownloadProgress(long BytesDone, long BytesTotal, string CurrentFile);
