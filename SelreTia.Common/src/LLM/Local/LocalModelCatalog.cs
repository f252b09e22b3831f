/*
 * Describes the ONNX models that can be downloaded and decides where each one is stored on disk.
 * Each LocalModelInfo pairs a repository with a pinned revision and a subfolder, along with size,
 * license and note text for display. LocalModelCatalog holds the fixed list of models. It derives
 * each model's local directory from ModelsRoot and the model's Id.
 */
using System.IO;

namespace SelreTia.Common.LLM.Local;

/// <summary>
/// Ein herunterladbares ONNX-Modell für ONNX Runtime GenAI. Die Revision ist angeheftet,
/// damit der Download reproduzierbar bleibt.
/// </summary>
public sealed record LocalModelInfo(
    string Id,
    string DisplayName,
    string Repository,
    string Revision,
    string Folder,
    string ApproxSize,
    string License,
    string Note)
{
    /// <summary>
    /// Returning DisplayName means any list or combo box that shows items through ToString displays
    /// the readable name instead of the record's generated dump.
    /// </summary>
    public override string ToString() => DisplayName;
}

/// <summary>
/// Modelle, die zum Herunterladen angeboten werden, jeweils als int4-Export für die CPU.
/// </summary>
public static class LocalModelCatalog
{
    /// <summary>
    /// Built once from a collection expression, and the entries keep this order. Every entry is a
    /// CPU int4 export whose Revision is a fixed commit hash. Two entries leave Folder empty.
    /// </summary>
    public static IReadOnlyList<LocalModelInfo> Models { get; } =
    [
        new LocalModelInfo(
            Id: "NuExtract-1.5-tiny-cpu-int4",
            DisplayName: "NuExtract-1.5-tiny (NuMind, 0,5 Mrd.)",
            Repository: "Fenrotec/NuExtract-1.5-tiny-onnx-cpu-int4",
            Revision: "4ac07502c40320744163ba7f3caf9c68b19b7793",
            Folder: "",
            ApproxSize: "ca. 0,3 GB",
            License: "MIT (Basis Qwen2.5-0.5B: Apache 2.0)",
            Note: "Auf Extraktion trainiert und sehr schnell (2–4 s je Dokument auf der CPU). CPU-Export von Fenrotec, da NuMind keinen anbietet."),
        new LocalModelInfo(
            Id: "Phi-4-mini-instruct-cpu-int4",
            DisplayName: "Phi-4-mini-instruct (Microsoft, 3,8 Mrd.)",
            Repository: "microsoft/Phi-4-mini-instruct-onnx",
            Revision: "fc04c8f93df696602fd9f300a30d1bf2e3081347",
            Folder: "cpu_and_mobile",
            ApproxSize: "ca. 2,5–3 GB",
            License: "MIT",
            Note: "Fertiger CPU-Export von Microsoft, mehrsprachig. Bester Kandidat ohne eigene Konvertierung."),
        new LocalModelInfo(
            Id: "Phi-3.5-mini-instruct-cpu-int4",
            DisplayName: "Phi-3.5-mini-instruct (Microsoft, 3,8 Mrd.)",
            Repository: "microsoft/Phi-3.5-mini-instruct-onnx",
            Revision: "7230dcd6c1dd28aab70f263ecc8734ec9d9bcb70",
            Folder: "cpu_and_mobile",
            ApproxSize: "ca. 2,5 GB",
            License: "MIT",
            Note: "Vorgänger von Phi-4-mini, als Vergleich."),
        new LocalModelInfo(
            Id: "Qwen2.5-0.5B-Instruct-cpu-int4",
            DisplayName: "Qwen2.5-0.5B-Instruct (AMD-Export, 0,5 Mrd.)",
            Repository: "amd/Qwen2.5-0.5B-Instruct-quantized_int4-float16-cpu-onnx",
            Revision: "7d826c831528165f5289bbb0975894b078f1da7b",
            Folder: "",
            ApproxSize: "ca. 0,8 GB",
            License: "Basismodell Apache 2.0 (Export ohne Lizenzangabe)",
            Note: "Sehr klein und schnell, nur als Funktionstest geeignet — dasselbe Modell wie in QuickStart."),
    ];

    /// <summary>
    /// Evaluated once at type initialization. It sits next to the Logs folder that
    /// LocalExtractionLog uses under the same SelreTia directory.
    /// </summary>
    public static string ModelsRoot { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelreTia", "Models");

    /// <summary>
    /// Only Id goes into the path, for example ModelsRoot\Phi-4-mini-instruct-cpu-int4, and Folder
    /// is ignored. Ids must therefore stay distinct and valid as directory names.
    /// </summary>
    public static string GetTargetDirectory(LocalModelInfo model) => Path.Combine(ModelsRoot, model.Id);
}
