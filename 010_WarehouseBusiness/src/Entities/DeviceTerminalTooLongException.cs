using System;

namespace Warehouse.Business.Entities;

/// <summary>
/// Thrown when an operation is handed a terminal identity longer than the
/// column that carries it.
/// </summary>
public class DeviceTerminalTooLongException(string operation, string profile, int maxLength)
    : Exception("La petición a " + operation + " trae el terminal '" + profile + "', que ya no cabe en el perfil de sincronización (máximo "
        + maxLength + " caracteres). La pila de versiones del despliegue está desalineada y hay que actualizarlos todos a la vez.")
{
    /// <summary>
    /// These values are kept as properties so a handler can report or log them without parsing the
    /// message. MaxLength is the limit the message quotes to the operator.
    /// </summary>
    public string Operation { get; } = operation;
    public string Profile { get; } = profile;
    public int MaxLength { get; } = maxLength;
}
