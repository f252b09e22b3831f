using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.ML.OnnxRuntimeGenAI;

namespace SelreTia.Common.LLM.Local
{
    /// <summary>
    /// Thin wrapper around onnxruntime-genai: loads a model directory (ONNX weights +
    /// genai_config.json) and runs generation with an optional JSON-schema guidance constraint.
    /// The chat template family comes from the constructor, the directory name or the
    /// genai_config.json model type.
    /// </summary>
    public sealed class OnnxGenAiEngine : IDisposable
    {
        /// <summary>
        /// One generation or load at a time across all engines in the process; shutdown and Dispose
        /// also take this gate before touching native objects.
        /// </summary>
        private static readonly SemaphoreSlim GenerationGate = new(1, 1);
        private static readonly object RuntimeLock = new();
        private static readonly HashSet<OnnxGenAiEngine> LoadedEngines = new();
        /// <summary>
        /// Linked into every load and generation token, so ShutdownRuntime can abort waits on the
        /// gate and the decode loop at once.
        /// </summary>
        private static readonly CancellationTokenSource ShutdownSource = new();

        // Extra KV-cache room so that following passes can extend the cached sequence.
        private const int CacheHeadroomTokens = 512;

        // Runtime lifetime owner; disposed explicitly by ShutdownRuntime() on ProcessExit.
        private static OgaHandle? _runtimeHandle;
        private static bool _runtimeShutDown;

        /// <summary>
        /// ProcessExit-time teardown: cancels pending loads and generations, waits for the
        /// generation gate, then disposes all loaded engines and the runtime handle. If the
        /// gate cannot be acquired in time, nothing native is torn down.
        /// </summary>
        public static void ShutdownRuntime()
        {
            lock (RuntimeLock)
            {
                // Set before cancelling so no new load can create a fresh runtime handle after
                // teardown has begun.
                _runtimeShutDown = true;
            }

            ShutdownSource.Cancel();
            // If a load or decode is still running after 30 s, native objects stay alive rather
            // than being freed under it.
            if (!GenerationGate.Wait(TimeSpan.FromSeconds(30)))
            {
                Trace.TraceWarning(
                    "OnnxGenAiEngine: Laufzeit nicht heruntergefahren, ein Modell lädt oder generiert noch");
                return;
            }

            try
            {
                IReadOnlyList<OnnxGenAiEngine> engines;
                lock (RuntimeLock)
                {
                    // Snapshot under the lock because DisposeCore removes each engine from the set
                    // while iterating.
                    engines = LoadedEngines.ToArray();
                }

                foreach (OnnxGenAiEngine engine in engines)
                {
                    engine.DisposeCore();
                }

                lock (RuntimeLock)
                {
                    // The runtime handle goes last, after every model and tokenizer that depends
                    // on it.
                    _runtimeHandle?.Dispose();
                    _runtimeHandle = null;
                }
            }
            finally
            {
                GenerationGate.Release();
            }
        }

        /// <summary>
        /// Creates the runtime handle once and registers the teardown on ProcessExit.
        /// </summary>
        private static void EnsureRuntime()
        {
            lock (RuntimeLock)
            {
                // Once shut down, the runtime is never recreated; later loads fail here.
                if (_runtimeShutDown)
                {
                    throw new InvalidOperationException(
                        "onnxruntime-genai wurde bereits heruntergefahren (Programmende).");
                }
                if (_runtimeHandle != null)
                {
                    return;
                }
                _runtimeHandle = new OgaHandle();
                // Registered only once, together with the single handle creation.
                AppDomain.CurrentDomain.ProcessExit += (_, _) => ShutdownRuntime();
            }
        }

        /// <summary>
        /// A cached generator is reused only when schema, fast-forward setting and temperature all
        /// match, since these are baked into its parameters.
        /// </summary>
        private readonly record struct GeneratorKey(
            string? JsonSchema,
            bool FastForwardTokens,
            double Temperature) : IEquatable<GeneratorKey>;

        /// <summary>
        /// Owns both the params and the generator; Dispose frees the generator first, then its
        /// params.
        /// </summary>
        private sealed class CachedGenerator(
            GeneratorParams generatorParams,
            Generator generator,
            GeneratorKey key,
            int maxLength,
            bool jsonSchemaEnforced) : IDisposable
        {
            public Generator Generator { get; } = generator;
            public GeneratorKey Key { get; } = key;
            public int MaxLength { get; } = maxLength;
            public bool JsonSchemaEnforced { get; } = jsonSchemaEnforced;

            public void Dispose()
            {
                Generator.Dispose();
                generatorParams.Dispose();
            }
        }

        private readonly string _templateFamily;
        private Model? _model;
        private Tokenizer? _tokenizer;
        private IChatTemplate? _template;
        private CachedGenerator? _cachedGenerator;
        private bool _disposed;

        public OnnxGenAiEngine(string modelDirectory, string? templateFamily = null)
        {
            ModelDirectory = modelDirectory;
            _templateFamily = string.IsNullOrWhiteSpace(templateFamily)
                ? DetectTemplateFamily(modelDirectory)
                : templateFamily;
        }

        public string ModelDirectory { get; }

        /// <summary>
        /// True when the model uses NuExtract's "### Template:/### Text:/### Output:" format —
        /// the prompt lowering must then isolate the text to extract instead of wrapping one big
        /// prompt in a single ChatML user turn.
        /// </summary>
        public bool UsesNuExtractFormat =>
            string.Equals(_templateFamily, "nuextract", StringComparison.OrdinalIgnoreCase);

        private static string? DetectTemplateFamily(string modelDirectory)
        {
            string folder = Path.GetFileName(modelDirectory.TrimEnd('\\', '/'));
            // Example: "C:\models\NuExtract-tiny\" gives folder "NuExtract-tiny", so the family is
            // "nuextract".
            return folder.Contains("nuextract", StringComparison.OrdinalIgnoreCase) ? "nuextract" : null;
        }

        /// <summary>True if the directory holds an onnxruntime-genai model (genai_config.json).</summary>
        public static bool IsModelDirectory(string directory) =>
            !string.IsNullOrWhiteSpace(directory)
            && File.Exists(Path.Combine(directory, "genai_config.json"));

        public bool IsLoaded => _model is not null;
        public string? ModelType { get; private set; }
        public string? TemplateId => _template?.Id;

        /// <summary>
        /// Loads the model + tokenizer (if not already loaded) and returns the elapsed load time.
        /// </summary>
        public Task<TimeSpan> LoadAsync(CancellationToken ct = default) => Task.Run(() =>
        {
            using CancellationTokenSource linked =
                CancellationTokenSource.CreateLinkedTokenSource(ct, ShutdownSource.Token);
            // Throws OperationCanceledException if the caller cancels or shutdown starts while
            // waiting for the gate.
            GenerationGate.Wait(linked.Token);
            try
            {
                return EnsureLoaded();
            }
            finally
            {
                GenerationGate.Release();
            }
        }, ct);

        /// <summary>
        /// Runs one generation pass: lowers the prompt through the model's chat template,
        /// applies the JSON-schema constraint via guidance, then decodes token by token
        /// until EOS / the model's end-of-turn token / MaxNewTokens, whichever comes first.
        /// </summary>
        public Task<GenerationResult> GenerateAsync(
            string? systemPrompt,
            string userText,
            GenerationOptions options,
            CancellationToken ct = default) => Task.Run(() =>
        {
            using CancellationTokenSource linked =
                CancellationTokenSource.CreateLinkedTokenSource(ct, ShutdownSource.Token);
            GenerationGate.Wait(linked.Token);
            try
            {
                TimeSpan loadDuration = EnsureLoaded();
                return GenerateCore(systemPrompt, userText, options, loadDuration, linked.Token);
            }
            finally
            {
                GenerationGate.Release();
            }
        }, ct);

        /// <remarks>Callers hold GenerationGate.</remarks>
        private TimeSpan EnsureLoaded()
        {
            // A disposed engine never reloads, even though _model is null again.
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_model is not null)
            {
                // Zero signals to the caller that this pass paid no load time.
                return TimeSpan.Zero;
            }
            if (!IsModelDirectory(ModelDirectory))
            {
                throw new InvalidOperationException(
                    $"Im Verzeichnis '{ModelDirectory}' liegt kein onnxruntime-genai-Modell (genai_config.json fehlt).");
            }

            var sw = Stopwatch.StartNew();
            Model model;
            try
            {
                EnsureRuntime();
                // ClearProviders(): the model always runs on the CPU.
                using Config appConfig = new(ModelDirectory);
                appConfig.ClearProviders();
                model = new Model(appConfig);
            }
            catch (Exception ex) when (ex is DllNotFoundException or BadImageFormatException
                or EntryPointNotFoundException or TypeInitializationException)
            {
                // Missing native binaries surface as one dedicated exception type instead of
                // several runtime errors.
                throw new LocalLlmUnavailableException(
                    "Die ONNX-Runtime für lokale KI-Modelle konnte nicht geladen werden (onnxruntime-genai.dll). "
                    + "Das ausführbare Projekt muss das Paket Microsoft.ML.OnnxRuntimeGenAI referenzieren.", ex);
            }

            Tokenizer? tokenizer = null;
            try
            {
                tokenizer = new Tokenizer(model);
                string modelType = model.GetModelType();
                IChatTemplate template = _templateFamily is not null
                    ? ChatTemplates.ForFamily(_templateFamily)
                    : ChatTemplates.ForModelType(modelType);
                // Fields are assigned only after tokenizer and template both succeeded, so
                // IsLoaded is never true for a half-loaded engine.
                _tokenizer = tokenizer;
                _template = template;
                ModelType = modelType;
                _model = model;
                lock (RuntimeLock)
                {
                    LoadedEngines.Add(this);
                }
            }
            catch
            {
                // Nothing was published yet, so this model and tokenizer are owned here and freed
                // on failure.
                tokenizer?.Dispose();
                _tokenizer = null;
                model.Dispose();
                throw;
            }
            Trace.WriteLine($"OnnxGenAiEngine: '{ModelType}' aus {ModelDirectory} in {sw.Elapsed.TotalSeconds:F1} s geladen");
            return sw.Elapsed;
        }

        /// <remarks>Callers hold GenerationGate.</remarks>
        private GenerationResult GenerateCore(
            string? systemPrompt,
            string userText,
            GenerationOptions options,
            TimeSpan loadDuration,
            CancellationToken ct)
        {
            Model model = _model!;
            Tokenizer tokenizer = _tokenizer!;
            IChatTemplate template = _template!;

            string templated = template.BuildPrompt(systemPrompt, userText);
            int[] promptTokens;
            using (Sequences encoded = tokenizer.Encode(templated))
            {
                // Batch of one: only the first sequence is used.
                promptTokens = encoded[0].ToArray();
            }

            // At least 16 new tokens are allowed even if MaxNewTokens is zero or negative.
            int newTokenBudget = Math.Max(16, options.MaxNewTokens);
            var (cached, promptCachedTokens, promptDuration) = PrepareGenerator(
                model, options, promptTokens, promptTokens.Length + newTokenBudget);
            Generator generator = cached.Generator;
            try
            {
                var genSw = Stopwatch.StartNew();

                using (TokenizerStream stream = tokenizer.CreateStream())
                {
                    var decoded = new StringBuilder();
                    string endOfTurn = template.EndOfTurnToken;
                    int sequenceLength = promptTokens.Length;
                    bool hitEndOfTurn = false;

                    while (!generator.IsDone())
                    {
                        ct.ThrowIfCancellationRequested();
                        generator.GenerateNextToken();

                        // The generated length comes from the generator's own sequence after
                        // each step. GetSequence(0) is batch_size 1 here.
                        ReadOnlySpan<int> sequence = generator.GetSequence(0);
                        // A step can add more than one token (fast-forward tokens under guidance),
                        // so every new position is decoded, not just the last.
                        for (int i = sequenceLength; i < sequence.Length; i++)
                        {
                            decoded.Append(stream.Decode(sequence[i]));
                        }
                        sequenceLength = sequence.Length;

                        // The end-of-turn marker is matched on decoded text because it may span
                        // several tokens.
                        if (decoded.ToString().Contains(endOfTurn, StringComparison.Ordinal))
                        {
                            hitEndOfTurn = true;
                            break;
                        }
                        // Example: 300 prompt tokens and budget 256 stop once the sequence reaches
                        // 556.
                        if (sequenceLength - promptTokens.Length >= newTokenBudget)
                        {
                            break;
                        }
                    }

                    int generatedTokens = sequenceLength - promptTokens.Length;
                    return new GenerationResult
                    {
                        Text = CleanOutput(decoded.ToString(), endOfTurn),
                        PromptTokens = promptTokens.Length,
                        CachedPromptTokens = promptCachedTokens,
                        GeneratedTokens = generatedTokens,
                        LoadDuration = loadDuration,
                        PromptDuration = promptDuration,
                        GenerationDuration = genSw.Elapsed,
                        JsonSchemaEnforced = cached.JsonSchemaEnforced,
                        HitTokenLimit = !hitEndOfTurn && generatedTokens >= newTokenBudget,
                    };
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // A generator that failed must not stay cached; the finally below disposes it.
                if (ReferenceEquals(cached, _cachedGenerator))
                {
                    _cachedGenerator = null;
                }
                throw;
            }
            finally
            {
                // Non-cached generators, and failed ones just uncached, are disposed here; the
                // live cache entry survives.
                if (!ReferenceEquals(cached, _cachedGenerator))
                {
                    cached.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a generator positioned after promptTokens. The most recent one is kept live
        /// across passes: when the tokenized prompt shares a prefix with the previous pass'
        /// sequence, RewindTo keeps that prefix and only the diverging suffix gets prefilled;
        /// otherwise a fresh generator is created. Tuple: (generator, tokens reused from the
        /// cache, prefill duration).
        /// </summary>
        /// <remarks>Callers hold GenerationGate.</remarks>
        private (CachedGenerator generator, int cachedTokens, TimeSpan promptDuration) PrepareGenerator(
            Model model,
            GenerationOptions options,
            int[] promptTokens,
            int requiredLength)
        {
            var key = new GeneratorKey(
                options.JsonSchema, options.FastForwardTokens, options.Temperature);

            // MaxLength is fixed at creation, so a cached generator too short for this prompt plus
            // budget cannot be reused.
            if (options.ReusePromptCache && _cachedGenerator is { } cached
                && cached.Key == key && cached.MaxLength >= requiredLength)
            {
                ReadOnlySpan<int> cachedSequence = cached.Generator.GetSequence(0);
                // Capped at prompt length minus one so at least one prompt token is appended;
                // example: identical 100-token prompts rewind to 99 and append the last token.
                int appendAt = Math.Min(
                    CommonPrefixLength(cachedSequence, promptTokens),
                    Math.Min(promptTokens.Length, cachedSequence.Length) - 1); // >= 1 token must be decoded
                // Zero shared tokens gives no benefit, so a fresh generator is built.
                if (appendAt > 0)
                {
                    try
                    {
                        var prefillSw = Stopwatch.StartNew();
                        cached.Generator.RewindTo((ulong)appendAt);
                        cached.Generator.AppendTokens(promptTokens.AsSpan(appendAt));
                        TimeSpan reused = prefillSw.Elapsed;
                        if (!cached.Generator.IsDone())
                        {
                            return (cached, appendAt, reused);
                        }
                        // A generator that is already done cannot decode anything; use a fresh one.
                        Trace.TraceWarning("OnnxGenAiEngine: Generator nach dem Zurückspulen schon fertig, Prompt-Cache verworfen");
                    }
                    catch (OnnxRuntimeGenAIException ex)
                    {
                        Trace.TraceWarning($"OnnxGenAiEngine: Prompt-Cache verworfen — {ex.Message}");
                    }
                }
            }

            // Also frees the cache when the key or length did not match, so at most one generator
            // stays alive.
            DropCachedGenerator();
            // When the generator is cached, leave headroom so later passes can extend its sequence.
            int maxLength = options.ReusePromptCache
                ? requiredLength + CacheHeadroomTokens
                : requiredLength;
            CachedGenerator fresh = CreateGenerator(model, options, key, maxLength);
            try
            {
                var prefillSw = Stopwatch.StartNew();
                fresh.Generator.AppendTokens(promptTokens);
                TimeSpan promptDuration = prefillSw.Elapsed;
                if (options.ReusePromptCache)
                {
                    // Cached only after prefill succeeded; a failed prefill disposes it below.
                    _cachedGenerator = fresh;
                }
                return (fresh, 0, promptDuration);
            }
            catch
            {
                fresh.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Returns 0 for an empty side; compares at most the shorter length.
        /// </summary>
        private static int CommonPrefixLength(ReadOnlySpan<int> cached, ReadOnlySpan<int> prompt)
        {
            int limit = Math.Min(cached.Length, prompt.Length);
            int i = 0;
            while (i < limit && cached[i] == prompt[i])
            {
                i++;
            }
            return i;
        }

        private void DropCachedGenerator()
        {
            _cachedGenerator?.Dispose();
            _cachedGenerator = null;
        }

        private static CachedGenerator CreateGenerator(
            Model model, GenerationOptions options, GeneratorKey key, int maxLength)
        {
            bool useJsonSchema = !string.IsNullOrWhiteSpace(options.JsonSchema);
            try
            {
                return CreateGenerator(model, options, key, maxLength, useJsonSchema);
            }
            catch (Exception ex) when (useJsonSchema && ex is not OutOfMemoryException)
            {
                // The JSON schema is optional: if the runtime rejects it, generate without it.
                Trace.TraceWarning($"OnnxGenAiEngine: JSON-Schema nicht aktiv — {ex.Message}");
                return CreateGenerator(model, options, key, maxLength, false);
            }
        }

        private static CachedGenerator CreateGenerator(
            Model model, GenerationOptions options, GeneratorKey key, int maxLength, bool useJsonSchema)
        {
            GeneratorParams generatorParams = new(model);
            try
            {
                generatorParams.SetSearchOption("max_length", maxLength);
                // Temperature 0 or below keeps the runtime's default search, which is greedy
                // decoding.
                if (options.Temperature > 0)
                {
                    generatorParams.SetSearchOption("do_sample", true);
                    generatorParams.SetSearchOption("temperature", options.Temperature);
                    generatorParams.SetSearchOption("top_p", 0.9);
                }

                // Guidance is set on the parameters before the Generator is created from them.
                if (useJsonSchema)
                {
                    generatorParams.SetGuidance("json_schema", options.JsonSchema!,
                        enableFFTokens: options.FastForwardTokens);
                }
                return new CachedGenerator(
                    generatorParams,
                    new Generator(model, generatorParams),
                    key,
                    maxLength,
                    useJsonSchema);
            }
            catch
            {
                generatorParams.Dispose();
                throw;
            }
        }

        private static string CleanOutput(string text, string endOfTurn)
        {
            int stop = text.IndexOf(endOfTurn, StringComparison.Ordinal);
            if (stop >= 0)
            {
                // Text after the first end-of-turn marker is dropped.
                text = text[..stop];
            }
            // Drop any <think>…</think> block so only the final answer reaches the caller.
            int thinkEnd = text.IndexOf("</think>", StringComparison.OrdinalIgnoreCase);
            if (thinkEnd >= 0)
            {
                text = text[(thinkEnd + "</think>".Length)..];
            }
            return text.Trim();
        }

        /// <remarks>Callers needn't hold GenerationGate — Dispose() acquires it itself.</remarks>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // Waits at most 30 s; on timeout the engine stays loaded and not marked disposed, so
            // Dispose can be called again.
            if (!GenerationGate.Wait(TimeSpan.FromSeconds(30)))
            {
                // Never let the generator/tokenizer go while the decode loop still reads them.
                Trace.TraceWarning("OnnxGenAiEngine: Dispose übersprungen, Generierung läuft noch");
                return;
            }
            try
            {
                DisposeCore();
            }
            finally
            {
                GenerationGate.Release();
            }
        }

        /// <remarks>Callers hold GenerationGate.</remarks>
        private void DisposeCore()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            // The generator goes before tokenizer and model because it was built from the model.
            DropCachedGenerator();
            _tokenizer?.Dispose();
            _model?.Dispose();
            _tokenizer = null;
            _model = null;
            lock (RuntimeLock)
            {
                LoadedEngines.Remove(this);
            }
        }
    }
}
