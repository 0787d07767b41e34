/*
 * Maps server parameters to boxed values. Get returns a value only when it matches T under "is";
 * for example, an int Port read as long gives the default.
 */
using System.Collections.Generic;

namespace Warehouse.Server
{
  public class ServerParametersCollection : Dictionary<ServerParameters, object>
  {
    public T Get<T>(ServerParameters key, T defaultValue = default(T))
    {
      if (TryGetValue(key, out var value) && value is T casted)
        return casted;
      else
          return defaultValue;
    }
  }
}
