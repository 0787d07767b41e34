using Newtonsoft.Json;

/// <summary>
/// JSON wrapper with an "error" code next to a typed "result".
/// </summary>
internal sealed class JsonResponse<T>
{
  /// <summary>
  /// Error
  /// </summary>
  [JsonProperty("error")]
  public int Error { get; set; }

  /// <summary>
  /// Result
  /// </summary>
  [JsonProperty("result")]
  public T Result { get; set; }
}
